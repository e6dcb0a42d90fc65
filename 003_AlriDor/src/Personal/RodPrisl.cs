/*
 * Reads and writes the family members of a person identified by os_cislo in the rod_prisl table,
 * and their discount records in rod_prisl_slevy. Every method is static and shares no state: each
 * one builds a parameter list, runs one SQL statement through Data.SqlPrikaz and copies reader
 * columns into StrRodPrisl or StrRodPrislSleva. The three lookup methods differ only in the extra
 * relation condition they pass to NajdiInternal. Update first calls Nacti to get the stored row
 * and writes only the columns whose values differ, and SlevaUpdate does the same by comparing an
 * old and a new discount record that the caller supplies.
 */
using System;
using AlriDor.Extensions;

namespace AlriDor.Personal
{
    public class RodPrisl
    {
        /// <summary>
        /// Returns true only when the row with this id exists and its stored os_cislo equals the
        /// given one, so the caller can check that a family member belongs to that person before
        /// using the id.
        /// </summary>
        public static bool Exist(int id_rod_prisl, decimal os_cislo)
        {
            const string sql = @"select os_cislo from rod_prisl where id_rod_prisl=@id";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("id", id_rod_prisl)
            };
            return Data.SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref pars) == os_cislo;
        }

        /// <summary>
        /// Loads one row by id. When no row is found, the fresh StrRodPrisl is returned with every
        /// field left at its default, including id_rod_prisl. Update relies on this method for its
        /// before-image.
        /// </summary>
        public static StrRodPrisl Nacti(int id_rod_prisl)
        {
            StrRodPrisl str = new StrRodPrisl();
            const string sql = @"select os_cislo, vztah, jmeno, prijmeni, rodne_jmeno, rodne_cislo, datum_narozeni, ulice_trv, misto_trv, psc_trv  from rod_prisl where id_rod_prisl=@id";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("id", id_rod_prisl)
            };

            using (System.Data.IDataReader dr = Data.SqlPrikaz.ExecuteReader(sql, ref pars))
            {
                if (dr.Read())
                {
                    str.id_rod_prisl = id_rod_prisl;
                    // os_cislo is read without the null-tolerant helper that the other columns
                    // use, so this column must hold a value.
                    str.os_cislo = dr.GetDecimal(0);
                    str.vztah = Data.GetNullOrData.GetString(dr, 1);
                    str.jmeno = Data.GetNullOrData.GetString(dr, 2);
                    str.prijmeni = Data.GetNullOrData.GetString(dr, 3);
                    str.rodne_jmeno = Data.GetNullOrData.GetString(dr, 4);
                    str.rodne_cislo = Data.GetNullOrData.GetString(dr, 5);
                    str.datum_narozeni = Data.GetNullOrData.GetDateTime(dr, 6);
                    str.ulice_trv = Data.GetNullOrData.GetString(dr, 7);
                    str.misto_trv = Data.GetNullOrData.GetString(dr, 8);
                    str.psc_trv = Data.GetNullOrData.GetString(dr, 9);
                }
            }
            return str;
        }

        /// <summary>
        /// Shared search for a family member of one person. podminka is appended as raw SQL right
        /// after the os_cislo condition, so callers pass only fixed text. The birth number and
        /// birth date filters are added only when they are given. The name is not filtered in SQL;
        /// it is compared in the loop below.
        /// </summary>
        private static int? NajdiInternal(decimal os_cislo, string rodne_cislo, DateTime? datum_narozeni, string jmeno, string podminka)
        {
            string sql = @"SELECT id_rod_prisl, jmeno FROM rod_prisl WHERE os_cislo=@osc " + podminka;
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu() { new Data.VelmeZo("osc", os_cislo) };
            if (!String.IsNullOrEmpty(rodne_cislo))
            {
                sql += " AND rodne_cislo=@rc";
                pars.Add(new Data.VelmeZo("rc", System.Data.DbType.String, rodne_cislo));
            }
            if (datum_narozeni.HasValue)
            {
                sql += " AND datum_narozeni=@dn";
                pars.Add(new Data.VelmeZo("dn", System.Data.DbType.DateTime, datum_narozeni));
            }
            // A count of 1 means only the osc parameter is present. With no birth number, no birth
            // date and no name, the method returns null rather than picking an arbitrary member of
            // the person's family.
            if (pars.Count == 1 && String.IsNullOrEmpty(jmeno))
            {
                return null;
            }
            int? retval = null;
            using (System.Data.IDataReader dr = Data.SqlPrikaz.ExecuteReader(sql, ref pars))
            {
                // Each match overwrites retval, so the id of the last matching row read wins. The
                // query has no ORDER BY. Example: with jmeno "Jan " and rows named "Petr" and
                // "Jan", both sides are trimmed, only the second row matches, and its id is
                // returned.
                while (dr.Read())
                {
                    if (!String.IsNullOrEmpty(jmeno))
                    {
                        // A NULL name in the database is read as an empty string, so it never
                        // equals a non-empty jmeno.
                        if (jmeno.Trim() == Data.GetNullOrData.GetString(dr, 1, String.Empty).Trim())
                        {
                            retval = dr.GetInt32(0);
                        }
                    }
                    else
                    {
                        retval = dr.GetInt32(0);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Najdi ID rodinného příslušníka
        /// </summary>
        public static int? Najdi(decimal os_cislo, string rodne_cislo, DateTime? datum_narozeni, string jmeno)
        {
            // Searches across every relation type, because no extra condition is passed.
            return NajdiInternal(os_cislo, rodne_cislo, datum_narozeni, jmeno, String.Empty);
        }

        /// <summary>
        /// Najdi ID rodinného příslušníka - vztah dítěte SYN, DCERA, DÍTĚ, VNUK, VNUČKA, V PÉČI
        /// </summary>
        public static int? NajdiDite(decimal os_cislo, string rodne_cislo, DateTime? datum_narozeni, string jmeno)
        {
            // Limits the search to rows whose vztah is one of the listed child relations. The
            // matching otherwise works as in NajdiInternal.
            return NajdiInternal(os_cislo, rodne_cislo, datum_narozeni, jmeno, " AND rod_prisl.vztah IN ('syn','dcera','dcéra','dítě','dieťa','vnuk','vnučka','v péči') ");
        }

        /// <summary>
        /// Najdi ID rodinného příslušníka - vztah manžel/manželka, v nemnoha případech také druh/družka
        /// </summary>
        public static int? NajdiManzelaManzelku(decimal os_cislo, string rodne_cislo, DateTime? datum_narozeni, string jmeno)
        {
            // Limits the search to rows whose vztah is one of the listed spouse or partner
            // relations.
            return NajdiInternal(os_cislo, rodne_cislo, datum_narozeni, jmeno, " AND vztah IN ('manžel','manželka','druh','družka','partner','partnerka') ");
        }

        /// <summary>
        /// Adds a new family member. The id value slot is left as {0} in the statement text, and
        /// the table and key column names are passed to InsertWithSerial, whose int result is
        /// returned. rodne_jmeno is not among the columns written.
        /// </summary>
        public static int Insert(StrRodPrisl str)
        {
            const string sql = @"INSERT INTO rod_prisl (id_rod_prisl, os_cislo, jmeno, prijmeni, rodne_cislo, datum_narozeni, vztah, ulice_trv, misto_trv, psc_trv) " +
 " VALUES ({0}, @osc, @jm, @pr, @rc, @dn, @vztah, @ul, @obec, @psc)";

            Data.ParametryPrikazu pars = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("osc", System.Data.DbType.Decimal, str.os_cislo),
                new Data.VelmeZo("jm", System.Data.DbType.String, str.jmeno),
                new Data.VelmeZo("pr", System.Data.DbType.String, str.prijmeni),
                new Data.VelmeZo("rc", System.Data.DbType.String, str.rodne_cislo),
                new Data.VelmeZo("dn", System.Data.DbType.DateTime, str.datum_narozeni),
                new Data.VelmeZo("vztah", System.Data.DbType.String, str.vztah),
                new Data.VelmeZo("ul", System.Data.DbType.String, str.ulice_trv),
                new Data.VelmeZo("obec", System.Data.DbType.String, str.misto_trv),
                new Data.VelmeZo("psc", System.Data.DbType.String, str.psc_trv)
            };

            return Data.SqlPrikaz.InsertWithSerial(sql, "rod_prisl", "id_rod_prisl", true, pars);
        }

        public static void Update(StrRodPrisl str)
        {
            // Loads the stored row so that each column can be compared through ValueToString on
            // both sides. Only columns whose text form differs go into the SET list, so an
            // unchanged value is never rewritten.
            StrRodPrisl strOld = Nacti(str.id_rod_prisl);

            Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
            string sql = @"UPDATE rod_prisl  SET ";

            //1)
            if (Data.SqlPrikaz.ValueToString(str.jmeno) != Data.SqlPrikaz.ValueToString(strOld.jmeno))
            {
                // At this point pars holds only SET parameters, so its count equals the number of
                // clauses already written. A comma is therefore needed exactly when the count is
                // above zero.
                if (pars.Count > 0) sql += ", ";
                sql += "jmeno=@jmeno";
                pars.Add(new Data.VelmeZo("jmeno", System.Data.DbType.String, str.jmeno));
            }

            // 2)
            if (Data.SqlPrikaz.ValueToString(str.prijmeni) != Data.SqlPrikaz.ValueToString(strOld.prijmeni))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "prijmeni=@prijmeni";
                pars.Add(new Data.VelmeZo("prijmeni", System.Data.DbType.String, str.prijmeni));
            }

            // 3)
            if (Data.SqlPrikaz.ValueToString(str.rodne_cislo) != Data.SqlPrikaz.ValueToString(strOld.rodne_cislo))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "rodne_cislo=@rodne_cislo";
                pars.Add(new Data.VelmeZo("rodne_cislo", System.Data.DbType.String, str.rodne_cislo));
            }

            // 4)
            if (Data.SqlPrikaz.ValueToString(str.datum_narozeni) != Data.SqlPrikaz.ValueToString(strOld.datum_narozeni))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "datum_narozeni=@datum_narozeni";
                pars.Add(new Data.VelmeZo("datum_narozeni", System.Data.DbType.DateTime, str.datum_narozeni));
            }

            // 5)
            if (Data.SqlPrikaz.ValueToString(str.vztah) != Data.SqlPrikaz.ValueToString(strOld.vztah))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "vztah=@vztah";
                pars.Add(new Data.VelmeZo("vztah", System.Data.DbType.String, str.vztah));
            }

            //6)
            if (Data.SqlPrikaz.ValueToString(str.ulice_trv) != Data.SqlPrikaz.ValueToString(strOld.ulice_trv))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "ulice_trv=@ulice_trv";
                pars.Add(new Data.VelmeZo("ulice_trv", System.Data.DbType.String, str.ulice_trv));
            }

            //7)
            if (Data.SqlPrikaz.ValueToString(str.misto_trv) != Data.SqlPrikaz.ValueToString(strOld.misto_trv))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "misto_trv=@misto_trv";
                pars.Add(new Data.VelmeZo("misto_trv", System.Data.DbType.String, str.misto_trv));
            }

            // 8)
            if (Data.SqlPrikaz.ValueToString(str.psc_trv) != Data.SqlPrikaz.ValueToString(strOld.psc_trv))
            {
                if (pars.Count > 0) sql += ", ";
                sql += "psc_trv=@psc_trv";
                pars.Add(new Data.VelmeZo("psc_trv", System.Data.DbType.String, str.psc_trv));
            }

            // With nothing changed, the method returns here, which avoids running an UPDATE with
            // an empty SET list.
            if (pars.Count == 0)
            {
                return;
            }

            // The key parameters are added only after the comma checks and the empty check, so
            // they do not affect the count. Matching on os_cislo as well means a wrong id for
            // another person updates no row.
            sql += " WHERE os_cislo = @osc AND id_rod_prisl=@id";
            pars.Add(new Data.VelmeZo("osc", System.Data.DbType.Decimal, str.os_cislo));
            pars.Add(new Data.VelmeZo("id", System.Data.DbType.Int32, str.id_rod_prisl));

            Data.SqlPrikaz.ExecuteNonQuery(sql, true, pars);
        }

        /// <summary>
        /// Returns the discount that is valid on keDni, or today when no date is given. A NULL
        /// sleva_od or sleva_do counts as an open end. Example: a row with sleva_od NULL and
        /// sleva_do later than keDni matches. Only the first row read is used, and the query sets
        /// no order. When nothing matches, an empty record is returned with id_rod_prisl unset.
        /// </summary>
        public static StrRodPrislSleva SlevaNacti(int id_rod_prisl, DateTime? keDni = null)
        {
            if (!keDni.HasValue)
            {
                keDni = DateTime.Today;
            }
            StrRodPrislSleva str = new StrRodPrislSleva();
            string sql = @" SELECT sleva, poradi, sleva_od, sleva_do " +
                " FROM rod_prisl_slevy " +
                " WHERE id_rod_prisl = @id " +
                "  AND ((sleva_od IS NULL OR sleva_od <= @dat1) AND (sleva_do IS NULL OR sleva_do >= @dat2))";
            // The same date is bound twice under the names dat1 and dat2, one for each placeholder
            // in the statement.
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu() { 
                new Data.VelmeZo("id", id_rod_prisl),
                new Data.VelmeZo("dat1", keDni),
                new Data.VelmeZo("dat2", keDni)
            };
            using (System.Data.IDataReader dr = Data.SqlPrikaz.ExecuteReader(sql, ref pars))
            {
                if (dr.Read())
                {
                    str.id_rod_prisl = id_rod_prisl;
                    str.sleva = Data.GetNullOrData.GetString(dr, 0);
                    str.poradi = Data.GetNullOrData.GetInt16(dr, 1);
                    str.sleva_od = Data.GetNullOrData.GetDateTime(dr, 2);
                    str.sleva_do = Data.GetNullOrData.GetDateTime(dr, 3);
                }
            }
            return str;
        }

        /// <summary>
        /// Inserts one discount row with all six columns taken from the given record, including
        /// popis.
        /// </summary>
        public static void SlevaInsert(StrRodPrislSleva sleva)
        {
            string sql = @"INSERT INTO rod_prisl_slevy (id_rod_prisl, sleva, poradi, sleva_od, sleva_do, popis) " +
                " VALUES (@id, @sleva, @poradi, @slod, @sldo, @popis )";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu() { 
                new Data.VelmeZo("id", sleva.id_rod_prisl),
                new Data.VelmeZo("sleva", System.Data.DbType.String, sleva.sleva),
                new Data.VelmeZo("poradi", System.Data.DbType.Int16, sleva.poradi),
                new Data.VelmeZo("slod", System.Data.DbType.DateTime, sleva.sleva_od),
                new Data.VelmeZo("sldo", System.Data.DbType.DateTime, sleva.sleva_do),
                new Data.VelmeZo("popis", System.Data.DbType.String, sleva.popis)
            };
            Data.SqlPrikaz.ExecuteNonQuery(sql, true, pars);
        }

        /// <summary>
        /// Updates the one discount row identified by the old record's values. New values are set
        /// only for fields that differ between the two records. The nullable dates are compared
        /// with the lifted != operator, so NULL against a value counts as a change.
        /// </summary>
        public static void SlevaUpdate(StrRodPrislSleva slevaOld, StrRodPrislSleva sleva)
        {
            string sql = "UPDATE rod_prisl_slevy SET ";
            string setSql = "";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu();

            if (slevaOld.sleva != sleva.sleva)
            {
                // This is the first possible clause, so it never needs a leading comma.
                setSql += " sleva=@newsleva";
                pars.Add(new Data.VelmeZo("newsleva", System.Data.DbType.String, sleva.sleva));
            }

            if (slevaOld.poradi != sleva.poradi)
            {
                if (setSql.Length > 0)
                    setSql += ", ";
                setSql += "poradi=@newporadi";
                pars.Add(new Data.VelmeZo("newporadi", System.Data.DbType.Int16, sleva.poradi));
            }

            if (slevaOld.sleva_od != sleva.sleva_od)
            {
                if (setSql.Length > 0)
                    setSql += ", ";
                setSql += "sleva_od=@newod";
                pars.Add(new Data.VelmeZo("newod", System.Data.DbType.DateTime, sleva.sleva_od));
            }

            if (slevaOld.sleva_do != sleva.sleva_do)
            {
                if (setSql.Length > 0)
                    setSql += ", ";
                setSql += "sleva_do=@newdo";
                pars.Add(new Data.VelmeZo("newdo", System.Data.DbType.DateTime, sleva.sleva_do));
            }

            // The method exits when none of sleva, poradi, sleva_od or sleva_do has changed. So a
            // change to popis alone is not written.
            if (setSql.Length == 0)
            {
                return;
            }

            // popis is set only when the new value is non-empty and differs from the old one, so
            // an empty new popis leaves the stored text as it is.
            if (!String.IsNullOrEmpty(sleva.popis) && slevaOld.popis != sleva.popis)
            {
                if (setSql.Length > 0)
                    setSql += ", ";
                setSql += " popis=@newpopis";
                pars.Add(new Data.VelmeZo("newpopis", System.Data.DbType.String, sleva.popis));
            }

            sql += setSql;
            // The row is located by the old key values: id plus the old sleva, poradi, sleva_od
            // and sleva_do. This is why those values are bound separately from the new ones.
            sql += " WHERE id_rod_prisl=@id and sleva=@oldsleva and poradi=@oldporadi and sleva_od=@oldod and sleva_do=@olddo";
            pars.Add(new Data.VelmeZo("id", System.Data.DbType.Int32, slevaOld.id_rod_prisl));
            pars.Add(new Data.VelmeZo("oldsleva", System.Data.DbType.String, slevaOld.sleva));
            pars.Add(new Data.VelmeZo("oldporadi", System.Data.DbType.Int16, slevaOld.poradi));
            pars.Add(new Data.VelmeZo("oldod", System.Data.DbType.DateTime, slevaOld.sleva_od));
            pars.Add(new Data.VelmeZo("olddo", System.Data.DbType.DateTime, slevaOld.sleva_do));
            Data.SqlPrikaz.ExecuteNonQuery(sql, true, pars);
        }

        /// <summary>
        /// Lists all family members of a person as a DataTable, ordered by birth date descending
        /// and then by id descending. When prazdny_radek is true, a blank record is placed first,
        /// ahead of every database row.
        /// </summary>
        public static System.Data.DataTable Seznam(decimal os_cislo, bool prazdny_radek)
        {
            System.Collections.Generic.List<StrRodPrisl> list = new System.Collections.Generic.List<StrRodPrisl>();
            if (prazdny_radek)
            {
                list.Add(new StrRodPrisl());
            }
            const string sql = @"SELECT id_rod_prisl, vztah, jmeno, prijmeni, rodne_jmeno, rodne_cislo, datum_narozeni, ulice_trv, misto_trv, psc_trv " +
                " FROM rod_prisl " +
                " WHERE os_cislo=@os_cislo " +
                " ORDER BY datum_narozeni desc, id_rod_prisl desc";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu() { new Data.VelmeZo("os_cislo", os_cislo) };
            using (System.Data.IDataReader dr = Data.SqlPrikaz.ExecuteReader(sql, ref pars))
            {
                while (dr.Read())
                {
                    StrRodPrisl str = new StrRodPrisl();
                    str.id_rod_prisl = dr.GetInt32(0);
                    // os_cislo is taken from the argument rather than from the reader, since the
                    // query filters on it.
                    str.os_cislo = os_cislo;
                    str.vztah = Data.GetNullOrData.GetString(dr, 1);
                    str.jmeno = Data.GetNullOrData.GetString(dr, 2);
                    str.prijmeni = Data.GetNullOrData.GetString(dr, 3);
                    str.rodne_jmeno = Data.GetNullOrData.GetString(dr, 4);
                    str.rodne_cislo = Data.GetNullOrData.GetString(dr, 5);
                    str.datum_narozeni = Data.GetNullOrData.GetDateTime(dr, 6);
                    str.ulice_trv = Data.GetNullOrData.GetString(dr, 7);
                    str.misto_trv = Data.GetNullOrData.GetString(dr, 8);
                    str.psc_trv = Data.GetNullOrData.GetString(dr, 9);
                    // Builds the display text from the name and the short date produced by the
                    // AlriDor.Extensions helper. When the birth date is NULL, the text is the name
                    // followed by a trailing space, for example "Jan ".
                    str.jmeno_datum_narozeni = str.jmeno + " " + str.datum_narozeni?.ToShortDateStringCZ();
                    list.Add(str);
                }
            }
            // The records are turned into table rows only after the reader is closed, through the
            // ToDataTableStruct extension.
            System.Data.DataTable dt = list.ToDataTableStruct<StrRodPrisl>();
            return dt;
        }
    }
}
