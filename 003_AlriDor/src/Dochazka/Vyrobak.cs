/*
 * Reads, deletes and writes rows of the vyrobak table: hours per employee and period, split by
 * wage code, cost centre, project and activity. PrenosDoVyrobaku drives the transfer for a few
 * named customers. It first deletes the earlier rows, then SumaceProVyrobak adds up the month's
 * attendance rows into minutes per wage code, project and activity. ZapisDoVyrobaku then turns
 * each sum into hours and hands it to Insert as a StrVyrobak. Insert chooses one of three column
 * layouts from a setting or customer. The overloads of Delete and DeleteSlObdobi differ only in
 * which columns they filter on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Ciselniky;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Zápis hod do měsíční sumace
    /// </summary>
    public class Vyrobak
    {
        /// <summary>
        /// Vrací uložené hodiny
        /// </summary>
        /// <param name="os_cislo">OS číslo</param>
        /// <param name="cislo_pom">Číslo PP</param>
        /// <param name="obdobi">Měsíc</param>
        /// <returns>Vrací uložené hodiny</returns>
        public static DataTable Retrieve(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // The result columns are filled by name, not by position, so their order need not
            // match the select list.
            DataTable dtVyrobaky = new DataTable();
            dtVyrobaky.Columns.Add("os_cislo", typeof(decimal));
            dtVyrobaky.Columns.Add("cislo_pom", typeof(int));
            dtVyrobaky.Columns.Add("kod", typeof(int));
            dtVyrobaky.Columns.Add("nazev", typeof(string));
            dtVyrobaky.Columns.Add("str", typeof(string));
            dtVyrobaky.Columns.Add("id_vazby", typeof(int));
            dtVyrobaky.Columns.Add("hodiny", typeof(decimal));

            // The reader reads columns by index, so positions 0 to 4 (kod, str, id_vazby, hodiny,
            // vyznam) must keep this order. Only rows whose kod has a match in ciselnik are
            // returned.
            string sql = "select V.kod, V.str, V.id_vazby, V.hodiny," +
                "C.vyznam " +
                " from vyrobak V, ciselnik C " +
                " where V.os_cislo=@os_cislo " +
                " and V.cislo_pom=@cislo_pom " +
                " and V.datum=@datum " +
                " and V.kod=C.kod";

            // The names given here must match the @ placeholders in the SQL text. obdobi is bound
            // to @datum, so it filters the datum column.
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", os_cislo),
                new VelmeZo("cislo_pom", cislo_pom),
                new VelmeZo("datum", obdobi)
            };

            using (IDataReader drVyrobaky = SqlPrikaz.ExecuteReader(sql, pp))
            {
                while (drVyrobaky.Read())
                {
                    // Rows.Add() with no arguments appends an empty row, which is then filled
                    // field by field.
                    DataRow dr = dtVyrobaky.Rows.Add();
                    // os_cislo and cislo_pom are not selected from the database; they are copied
                    // from the arguments, because the where clause fixes them.
                    dr["os_cislo"] = os_cislo;
                    dr["cislo_pom"] = cislo_pom;
                    // kod is read as a 16-bit value and stored in the int column.
                    dr["kod"] = GetNullOrData.GetDbInt16(drVyrobaky, 0);
                    dr["str"] = GetNullOrData.GetDbString(drVyrobaky, 1);
                    dr["id_vazby"] = GetNullOrData.GetDbInt32(drVyrobaky, 2);
                    dr["hodiny"] = GetNullOrData.GetDbDecimal(drVyrobaky, 3);
                    // nazev comes from ciselnik.vyznam at index 4, read through the translating
                    // string getter.
                    dr["nazev"] = GetNullOrData.GetDbStringPreklad(drVyrobaky, 4);
                }
                // The using block disposes the reader anyway; this only closes it earlier if it is
                // still open.
                if (!drVyrobaky.IsClosed)
                {
                    drVyrobaky.Close();
                }
            }
            // The table is empty, with all seven columns, when no rows match.
            return dtVyrobaky;
        }

        /// <summary>
        /// Vygeneruje hodiny do výrobků
        /// </summary>
        /// <param name="zam"></param>
        /// <param name="obd"></param>
        public static void PrenosDoVyrobaku(StrZam zam, DateTime obd)
        {
            // Only the customers named here are transferred; for any other customer this method
            // does nothing.
            if (Zakaznik.IsCurrent("KOMTERM"))
            {
                // For KOMTERM every row of the employee for that date is deleted, whatever its
                // employment number or creator, filtered on the datum column.
                Delete(zam.Os_cislo, obd);
                DataTable table = SumaceProVyrobak(zam, obd);
                ZapisDoVyrobaku(ref table, zam, obd);
            }

            else if (Zakaznik.IsCurrent("PSG_CONSTRUCTION") || Zakaznik.IsCurrent("BLANKYT_VZOR") || Zakaznik.IsCurrent("UNICAPITAL_AS"))
            {
                // For these customers only the rows of this employment whose creator is "Doch.
                // systém" are deleted, filtered on obdobi. ZapisDoVyrobaku passes the same label,
                // so a repeated transfer replaces its own rows and leaves rows from other creators
                // in place.
                DeletePodleVytvoril(zam.Os_cislo, zam.PracPom.Cislo_pom, obd, "Doch. systém");
                DataTable table = SumaceProVyrobak(zam, obd);
                ZapisDoVyrobaku(ref table, zam, obd);
            }
        }

        /// <summary>
        /// Smaže pouze záznamy daného tvůrce
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obd"></param>
        /// <param name="vytvoril"></param>
        private static void DeletePodleVytvoril(decimal os_cislo, short cislo_pom, DateTime obd, string vytvoril)
        {
            // The order of the parameters does not matter; they are matched by name.
            ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("vytvoril", DbType.String, vytvoril),
                    new VelmeZo("obd", DbType.Date, obd),
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
            };

            SqlPrikaz.ExecuteNonQuery("delete from vyrobak where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@obd and vytvoril=@vytvoril", true, pp);
        }

        /// <summary>
        /// Zapíše do výrobků
        /// </summary>
        /// <param name="table"></param>
        /// <param name="zam"></param>
        /// <param name="obd"></param>
        public static void ZapisDoVyrobaku(ref DataTable table, StrZam zam, DateTime obd)
        {
            // The loop reads the column names built by SumaceProVyrobak: kod, prac_str, projekt,
            // cinnost, delka, id_podniku.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Rows without a summed length are skipped, so no zero or empty record is
                // inserted.
                if (table.Rows[i]["delka"] != DBNull.Value)
                {
                    StrVyrobak newRow = new StrVyrobak();
                    newRow.os_cislo = zam.Os_cislo;
                    newRow.datum = obd;
                    newRow.kod = Convert.ToInt32(table.Rows[i]["kod"]);                    
                    newRow.stred = Convert.ToString(table.Rows[i]["prac_str"]);
                    newRow.projekt = Convert.ToString(table.Rows[i]["projekt"]);
                    newRow.cinnost = Convert.ToString(table.Rows[i]["cinnost"]);
                    // delka holds minutes. Dividing by 60f gives a single-precision value, and
                    // Convert.ToDecimal(float) keeps at most seven significant digits. For
                    // example, 90 minutes gives 1.5, and 100 minutes gives 1.666667.
                    int min = Convert.ToInt32(table.Rows[i]["delka"]);
                    newRow.hodiny = Convert.ToDecimal(min / 60f);
                    newRow.id_podniku = Convert.ToInt32(table.Rows[i]["id_podniku"]);
                    // The creator label passed here is stored only by the Insert layout that has a
                    // vytvoril column.
                    Insert(newRow, "Doch. systém");                    
                }
            }
        }

        /// <summary>
        /// Sesumuje pro výrobek
        /// </summary>
        /// <param name="zam"></param>
        /// <param name="obd"></param>
        /// <returns></returns>
        public static DataTable SumaceProVyrobak(StrZam zam, DateTime obd)
        {
            // Only these customers get a summary; any other customer gets the empty table at the
            // end.
            if (Zakaznik.IsCurrent("KOMTERM") || Zakaznik.IsCurrent("PSG_CONSTRUCTION") || Zakaznik.IsCurrent("BLANKYT_VZOR") || Zakaznik.IsCurrent("UNICAPITAL_AS"))
            {
                // The company id is looked up once per employee and written on every result row.
                int idPodniku = ViceIco.GetIdPodnikuZamestnance(zam.Os_cislo);

                // The rows are grouped by kod, projekt and cinnost. prac_str is not part of the
                // group, so a group keeps the cost centre of the first source row that created it.
                DataTable table = new DataTable();
                table.Columns.Add("kod", typeof(short));
                table.Columns.Add("prac_str", typeof(string));
                table.Columns.Add("projekt", typeof(string));
                table.Columns.Add("cinnost", typeof(string));
                table.Columns.Add("delka", typeof(int));
                table.Columns.Add("id_podniku", typeof(int));

                SesumujMesic sesumuj = new SesumujMesic();
                // Gets the month's attendance summary rows for this employee and employment. Each
                // row has a code, a cost centre, two free text fields and a length in minutes.
                DataTable tableSesumace = sesumuj.Retrieve(zam.Os_cislo, zam.PracPom.Cislo_pom, obd, "c");
                for (int i = 0; i < tableSesumace.Rows.Count; i++)
                {
                    // A database null stays null; any other value is trimmed before it is compared
                    // or stored.
                    string sPole1 = null;
                    string sPole2 = null;
                    if (tableSesumace.Rows[i]["c_pole1"] != DBNull.Value)
                    {
                        sPole1 = Convert.ToString(tableSesumace.Rows[i]["c_pole1"]).Trim();
                    }
                    if (tableSesumace.Rows[i]["c_pole2"] != DBNull.Value)
                    {
                        sPole2 = Convert.ToString(tableSesumace.Rows[i]["c_pole2"]).Trim();
                    }
                    // Every customer except KOMTERM passes this test. KOMTERM passes only with
                    // both text fields and a length set, unless SUBLIMA_CZ is also current. For
                    // example, under KOMTERM a row with a project but no activity is dropped;
                    // under another customer it goes on.
                    if (!Zakaznik.IsCurrent("KOMTERM") || Zakaznik.IsCurrent("SUBLIMA_CZ")
                        || (sPole1 != null && sPole2 != null && tableSesumace.Rows[i]["delka"] != DBNull.Value))
                    {
                        // At least one of the two text fields must be set. Rows with neither field
                        // are not transferred for any customer.
                        if (sPole1 != null || sPole2 != null)
                        {
                            // Rows with no length add nothing, so they are skipped before any
                            // group is created.
                            if (tableSesumace.Rows[i]["delka"] != DBNull.Value)
                            {
                                int delka = Convert.ToInt32(tableSesumace.Rows[i]["delka"]);
                                int kodDoch = Convert.ToInt32(tableSesumace.Rows[i]["kod"]);
                                string pracStr = Convert.ToString(tableSesumace.Rows[i]["prac_str"]).Trim();
                                // One attendance code can map to several wage codes. The full
                                // length is added under each of them: 480 minutes with two wage
                                // codes adds 480 to each of two groups.
                                List<int> mKody = CisDchKody.GetMzdoveKody(kodDoch);
                                for (int j = 0; j < mKody.Count; j++)
                                {
                                    // Apostrophes are doubled so that a quote in a project or
                                    // activity value does not end the filter literal. A null field
                                    // is written as an empty literal.
                                    DataRow[] drs = table.Select("kod=" + mKody[j].ToString() + " and projekt='" + (sPole1 ?? "").Replace("'", "''") + "' and cinnost='" + (sPole2 ?? "").Replace("'", "''") + "'");
                                    // No group yet for this wage code, project and activity, so a
                                    // new row starts with this row's length.
                                    if (drs.Length == 0)
                                    {
                                        DataRow dr = table.Rows.Add();
                                        dr["kod"] = mKody[j];
                                        dr["prac_str"] = pracStr;
                                        dr["projekt"] = sPole1;
                                        dr["cinnost"] = sPole2;
                                        dr["delka"] = delka;
                                        dr["id_podniku"] = idPodniku;
                                    }
                                    else
                                    {
                                        // An existing group gets this length added. For example,
                                        // 240 minutes already stored plus 180 new gives 420.
                                        int d = 0;
                                        if (drs[0]["delka"] != DBNull.Value)
                                        {
                                            d = Convert.ToInt32(drs[0]["delka"]);
                                        }
                                        drs[0]["delka"] = d + delka;
                                    }
                                }
                            }
                        }
                    }
                }

                return table;
            }

            // This table has no columns. ZapisDoVyrobaku loops zero times over it.
            return new DataTable();
        }

        /// <summary>
        /// Vloží do výrobků
        /// </summary>
        /// <param name="str"></param>
        /// <param name="vytvoril">Vytvroil - Skladny</param>
        public static void Insert(StrVyrobak str, string vytvoril=null)
        {
            // The first layout is used when the RA setting is active or the customer is
            // CONDUCO_GROUP. It stores str, id_vazby and typ_vazby and has no project, activity or
            // creator column, so vytvoril is not written.
            if (Globals.RAActive("ROZKONTACE PODLE TRIVI") || Zakaznik.IsCurrent("CONDUCO_GROUP"))
            {
                // The datum column gets str.datum; this is the column that Retrieve and most
                // Delete overloads filter on.
                string sql = "insert into vyrobak (os_cislo, cislo_pom, kod, str, id_vazby, typ_vazby, hodiny, datum)"
                    + " values(@os_cislo, @cislo_pom, @kod, @str, @id_vazby, @typ_vazby, @hodiny, @datum)";

                ParametryPrikazu pp = new ParametryPrikazu();
                pp.Add(new VelmeZo("os_cislo", DbType.Decimal, str.os_cislo));
                pp.Add(new VelmeZo("cislo_pom", DbType.Int16, str.cislo_pom));
                pp.Add(new VelmeZo("kod", DbType.Int32, str.kod));
                pp.Add(new VelmeZo("str", DbType.String, str.stred));
                pp.Add(new VelmeZo("id_vazby", DbType.Int32, str.id_vazby));
                pp.Add(new VelmeZo("typ_vazby", DbType.String, str.typ_vazby));
                pp.Add(new VelmeZo("hodiny", DbType.Decimal, str.hodiny));
                pp.Add(new VelmeZo("datum", DbType.Date, str.datum));
                SqlPrikaz.ExecuteNonQuery(sql, true, pp);
            }
            else if (ParametryDochazky.ZAPIS_DOCHAZKY == ZPUSOB_PRENOSU_DOCHAZKY.ZapisDchSumaceVyrobak)
            {
                // The second layout is used when attendance is set to be written through the
                // summary into vyrobak. projekt goes to zakazka, the date to obdobi, and the
                // creator label is stored. This is what DeletePodleVytvoril and DeleteSlObdobi
                // match on.
                string sql = "insert into vyrobak (os_cislo, cislo_pom, zakazka, cinnost, stred, kod, dny, hodiny, obdobi, vytvoril)"
                    + " values(@os_cislo, @cislo_pom, @zakazka, @cinnost, @stred, @kod, @dny, @hodiny, @datum, @vytvoril)";

                ParametryPrikazu pp = new ParametryPrikazu();
                pp.Add(new VelmeZo("os_cislo", DbType.Decimal, str.os_cislo));
                pp.Add(new VelmeZo("cislo_pom", DbType.Int16, str.cislo_pom));
                pp.Add(new VelmeZo("zakazka", DbType.String, str.projekt));
                pp.Add(new VelmeZo("cinnost", DbType.String, str.cinnost));
                pp.Add(new VelmeZo("stred", DbType.String, str.stred));
                pp.Add(new VelmeZo("kod", DbType.Int32, str.kod));
                // dny is nullable and is passed as it is.
                pp.Add(new VelmeZo("dny", DbType.Decimal, str.dny));
                pp.Add(new VelmeZo("hodiny", DbType.Decimal, str.hodiny));
                pp.Add(new VelmeZo("datum", DbType.Date, str.datum));
                pp.Add(new VelmeZo("vytvoril", DbType.String, vytvoril));
                SqlPrikaz.ExecuteNonQuery(sql, true, pp);
            }
            else
            {
                // The third layout, used in every other case, stores projekt and id_podniku with
                // the date in datum. It has no employment number and no creator column.
                string sql = "insert into vyrobak (os_cislo, projekt, cinnost, stred, kod, dny, hodiny, datum, id_podniku)"
                    + " values(@os_cislo, @projekt, @cinnost, @stred, @kod, @dny, @hodiny, @datum, @id_podniku)";

                ParametryPrikazu pp = new ParametryPrikazu();
                pp.Add(new VelmeZo("os_cislo", DbType.Decimal, str.os_cislo));
                pp.Add(new VelmeZo("projekt", DbType.String, str.projekt));
                pp.Add(new VelmeZo("cinnost", DbType.String, str.cinnost));
                pp.Add(new VelmeZo("stred", DbType.String, str.stred));
                pp.Add(new VelmeZo("kod", DbType.Int32, str.kod));
                pp.Add(new VelmeZo("dny", DbType.Decimal, str.dny));
                pp.Add(new VelmeZo("hodiny", DbType.Decimal, str.hodiny));
                pp.Add(new VelmeZo("datum", DbType.Date, str.datum));
                pp.Add(new VelmeZo("id_podniku", DbType.Int32, str.id_podniku));
                SqlPrikaz.ExecuteNonQuery(sql, true, pp);
            }
        }

        /// <summary>
        /// Smaže z výrobků
        /// </summary>
        /// <param name="datum">Datum</param>
        public static void Delete(DateTime datum)
        {
            // Removes the rows of every employee for that date, with no other filter.
            string sql = "delete from vyrobak where datum=@datum";
            ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("datum", DbType.Date, datum)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, pp);
        }

        /// <summary>
        /// Smaže z výrobků
        /// </summary>
        /// <param name="datum">Datum</param>
        /// <param name="id_podniku">Id podniku</param>
        public static void Delete(DateTime datum, int? id_podniku)
        {
            // The company filter and its parameter are added only together. A null id_podniku
            // gives the same delete as Delete(datum).
            string sql = "delete from vyrobak where datum=@datum" + (id_podniku.HasValue ? " and id_podniku=@id_podniku" : "");
            ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("datum", DbType.Date, datum)
            };
            if (id_podniku.HasValue)
            {
                pp.Add(new VelmeZo("id_podniku", DbType.Int32, id_podniku.Value));
            }
            SqlPrikaz.ExecuteNonQuery(sql, true, pp);
        }

        /// <summary>
        /// Smaže z výrobků
        /// </summary>
        /// <param name="os_cislo">OS číslo</param>
        /// <param name="cislo_pom">Číslo PP</param>
        /// <param name="datum">Datum</param>
        public static void Delete(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            // Removes one employment's rows for one date, matched on the datum column.
            string sql = "delete from vyrobak where os_cislo=@os_cislo"
                + " and cislo_pom=@cislo_pom and datum=@datum";
            ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                    new VelmeZo("datum", DbType.Date, datum)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, pp);
        }

        /// <summary>
        /// Smaže z výrobků pro danoiu slušku
        /// </summary>
        /// <param name="os_cislo">OS číslo</param>
        /// <param name="cislo_pom">Číslo PP</param>
        /// <param name="datum">Datum</param>
        /// <param name="vytvoril">Vytovril</param>
        public static void DeleteSlObdobi(decimal os_cislo, short cislo_pom, DateTime datum, string vytvoril)
        {
            // Matches on obdobi, not datum, and only rows carrying the given creator label, so
            // rows from other creators stay.
            string sql = "delete from vyrobak where os_cislo=@os_cislo"
                + " and cislo_pom=@cislo_pom" +
                " and vytvoril=@vytvoril" +
                " and obdobi=@obdobi";
            ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                    new VelmeZo("vytvoril", DbType.String, vytvoril),
                    new VelmeZo("obdobi", DbType.Date, datum)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, pp);
        }

        /// <summary>
        /// Smaže z výrobků
        /// </summary>
        /// <param name="os_cislo">OS číslo</param>
        /// <param name="datum">Datum</param>
        public static void Delete(decimal os_cislo, DateTime datum)
        {
            // Removes the rows of every employment of the employee for that date; PrenosDoVyrobaku
            // uses this for KOMTERM.
            string sql = "delete from vyrobak where os_cislo=@os_cislo" 
                + " and datum=@datum";
            ParametryPrikazu pp = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("datum", DbType.Date, datum)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, pp);
        }

        /// <summary>
        /// Uloží do tabulky vyrobak
        /// </summary>
        /// <param name="s">StrDchSumace</param>
        /// <param name="vytvoril">Vytvroil - Skladny</param>
        internal static void Insert(StrDchSumace s, string vytvoril)
        {
            // The time part of the from and to dates is cut off, so only the day is written to
            // datum_od and datum_do; null stays null.
            if (s.Dat_od.HasValue)
            {
                s.Dat_od = s.Dat_od.Value.Date;
            }
            if (s.Dat_do.HasValue)
            {
                s.Dat_do = s.Dat_do.Value.Date;
            }

            // The period s.Datum is bound to @datum but stored in the obdobi column, together with
            // the creator label. DeleteSlObdobi removes these rows by the same two columns.
            string sql = "insert into vyrobak (os_cislo, cislo_pom, zakazka, cinnost, stred, kod, dny, hodiny, datum_od, datum_do, obdobi, vytvoril)"
                + " values(@os_cislo, @cislo_pom, @zakazka, @cinnost, @stred, @kod, @dny, @hodiny,@datum_od, @datum_do, @datum, @vytvoril)";

            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("os_cislo", DbType.Decimal, s.Os_cislo));
            pp.Add(new VelmeZo("cislo_pom", DbType.Int16, s.Cislo_pom));
            pp.Add(new VelmeZo("zakazka", DbType.String, s.C_pole1));
            pp.Add(new VelmeZo("cinnost", DbType.String, s.C_pole2));
            pp.Add(new VelmeZo("stred", DbType.String, s.Prac_str));
            pp.Add(new VelmeZo("kod", DbType.Int32, s.Kod));
            pp.Add(new VelmeZo("dny", DbType.Decimal, s.Dny));
            pp.Add(new VelmeZo("hodiny", DbType.Decimal, s.Hodiny));
            pp.Add(new VelmeZo("datum_od", DbType.Date, s.Dat_od));
            pp.Add(new VelmeZo("datum_do", DbType.Date, s.Dat_do));
            pp.Add(new VelmeZo("datum", DbType.Date, s.Datum));
            pp.Add(new VelmeZo("vytvoril", DbType.String, vytvoril));
            SqlPrikaz.ExecuteNonQuery(sql, true, pp);
        }
    }

    /// <summary>
    /// Údaje o záznamu do tabulky vyrobak
    /// </summary>
    public class StrVyrobak
    {
        /// <summary>
        /// OS číslo
        /// </summary>
        public decimal os_cislo { get; set; }

        /// <summary>
        /// Pracovní poměr
        /// </summary>
        public short cislo_pom { get; set; }

        /// <summary>
        /// Zakázka
        /// </summary>
        public string projekt { get; set; }

        /// <summary>
        /// Činnost
        /// </summary>
        public string cinnost { get; set; }

        /// <summary>
        /// Středisko
        /// </summary>
        public string stred { get; set; }

        /// <summary>
        /// Kód docházky, nosný kód mzdy
        /// </summary>
        public int kod { get; set; }

        /// <summary>
        /// Dny
        /// </summary>
        public decimal? dny { get; set; }

        /// <summary>
        /// Hodiny
        /// </summary>
        public decimal hodiny { get; set; }

        /// <summary>
        /// Datum
        /// </summary>
        public DateTime datum { get; set; }

        /// <summary>
        /// Id vazby
        /// </summary>
        public int? id_vazby { get; set; }

        /// <summary>
        /// Typ vazby
        /// </summary>
        public string typ_vazby { get; set; }

        /// <summary>
        /// Id podniku
        /// </summary>
        public int id_podniku { get; set; }
    }
}
