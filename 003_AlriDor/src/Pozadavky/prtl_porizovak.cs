/*
 * Stores, reads and passes on the reward rows (employee, code, days, hours, rate, amount) entered
 * in the portal for a request. Insert writes the items of one employee to prtl_porizovak. The
 * GetPorizZam overloads return the stored rows, or rows still being entered that are kept in
 * session, in tables that share column names. GetPorizZamOprava prefers the session rows over the
 * stored ones. Kody and VyhovujeVyrazu choose the codes offered by the variant, and _zapis copies
 * finished rows into odmeny. The variant string passed to the constructor is the only state, and
 * every query and write that depends on the variant reads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Řádky odměn pořízené v portálu k požadavku (tabulka prtl_porizovak): zaměstnanec, kód a
    /// dny, hodiny, sazba, částka. Prizn je označení varianty portálu ("prtl", "p1rtl", ...),
    /// podle kterého se vybírají kódy z poriz_kody (poriz_kody.vyraz ho obsahuje).
    /// </summary>
    public class prtl_porizovak
    {
        /// <summary>
        /// Name of the session variable read by GetPorizZam(); if it is missing or holds anything
        /// other than a Str_porizovak_zam, that method returns an empty table.
        /// </summary>
        private const string SessionKey = "porizovak_data";
        /// <summary>
        /// Column list shared by both stored-row overloads through _select; prijmeni and jmeno come
        /// from the left-joined pracovnici table, so they are null for an os_cislo with no employee
        /// row.
        /// </summary>
        private const string Sloupce = "P.id_poz, P.os_cislo, P.cislo_pom, A.prijmeni, A.jmeno, P.prac_str, P.kod, P.dny, P.hodiny, P.sazba, P.castka, " +
            "P.id_vazby, P.typ_vazby, P.c_pole1, P.c_pole2, P.poznamka, P.id_budgetu, P.guid";
        private readonly string _prizn;

        public prtl_porizovak(string prizn)
        {
            // Used as a LIKE substring in Kody and as typ_vazby in _zapis, so odmeny rows written
            // under one variant are replaced only by a write under the same variant.
            _prizn = prizn;
        }

        public static void Delete(long id_poz)
        {
            // Removes every portal row of the request; odmeny rows already written from it by
            // _zapis are not touched here.
            var pars = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, (int)id_poz) };
            SqlPrikaz.ExecuteNonQuery("delete from prtl_porizovak where id_poz=@id_poz", ref pars, true);
        }

        /// <summary>
        /// Zapíše položky zaměstnance k požadavku; položka bez střediska dostane středisko zaměstnance.
        /// </summary>
        public void Insert(int id_poz, Str_porizovak zam)
        {
            // Null Items writes nothing. Rows are only appended and existing rows of the request
            // stay, so replacing a request's rows needs Delete before Insert.
            foreach (Str_porizovak_polozky p in zam.Items ?? new List<Str_porizovak_polozky>())
            {
                var pars = new ParametryPrikazu
                {
                    new VelmeZo("id_poz", DbType.Int32, id_poz),
                    new VelmeZo("os_cislo", DbType.Decimal, zam.Os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, zam.Cislo_pom),
                    new VelmeZo("prac_str", DbType.String, string.IsNullOrEmpty(p.Prac_str) ? zam.Prac_str : p.Prac_str),
                    new VelmeZo("kod", DbType.Int32, p.Kod),
                    new VelmeZo("dny", DbType.Decimal, p.Dny),
                    new VelmeZo("hodiny", DbType.Decimal, p.Hodiny),
                    new VelmeZo("sazba", DbType.Decimal, p.Sazba),
                    new VelmeZo("castka", DbType.Decimal, p.Castka),
                    new VelmeZo("id_vazby", DbType.Int32, p.IdVazby ?? zam.Id_vazby),
                    new VelmeZo("typ_vazby", DbType.String, p.TypVazby),
                    new VelmeZo("c_pole1", DbType.String, p.C_pole1),
                    new VelmeZo("c_pole2", DbType.String, p.C_pole2),
                    new VelmeZo("poznamka", DbType.String, p.Poznamka),
                    new VelmeZo("id_budgetu", DbType.Int32, p.IdBudgetu),
                    new VelmeZo("guid", DbType.String, p.Guid)
                };
                SqlPrikaz.ExecuteNonQuery("insert into prtl_porizovak (id_poz, os_cislo, cislo_pom, prac_str, kod, dny, hodiny, sazba, castka, id_vazby, typ_vazby, c_pole1, c_pole2, poznamka, id_budgetu, guid)" +
                    " values (@id_poz, @os_cislo, @cislo_pom, @prac_str, @kod, @dny, @hodiny, @sazba, @castka, @id_vazby, @typ_vazby, @c_pole1, @c_pole2, @poznamka, @id_budgetu, @guid)", ref pars, true);
            }
        }

        /// <summary>Řádky požadavku.</summary>
        public DataTable GetPorizZam(int id_poz)
        {
            // All employments of the request, in the order set by _select.
            return _select(id_poz, null, null);
        }

        /// <summary>Řádky požadavku pro jeden pracovní poměr.</summary>
        public DataTable GetPorizZam(int id_poz, decimal os_cislo, short cislo_pom)
        {
            return _select(id_poz, os_cislo, cislo_pom);
        }

        /// <summary>
        /// Řádky rozpracované v session (pořizovací stránka), ještě bez požadavku.
        /// </summary>
        public DataTable GetPorizZam()
        {
            // Same columns as the stored rows except the link and extra columns (id_vazby,
            // typ_vazby, c_pole1, c_pole2, id_budgetu, guid), which callers of this overload will
            // not find.
            DataTable dt = _novaTabulka();
            if (SessionInfo.GetVariable(SessionKey) is Str_porizovak_zam data && data.Zamci != null)
            {
                foreach (Str_porizovak z in data.Zamci)
                {
                    foreach (Str_porizovak_polozky p in z.Items ?? new List<Str_porizovak_polozky>())
                    {
                        DataRow r = dt.Rows.Add();
                        // The rows belong to no stored request yet, so they carry 0; _zapis would
                        // treat 0 like any other request id.
                        r["id_poz"] = 0;
                        r["os_cislo"] = z.Os_cislo;
                        r["cislo_pom"] = z.Cislo_pom;
                        r["prijmeni"] = z.Prijmeni;
                        r["jmeno"] = z.Jmeno;
                        r["prac_str"] = string.IsNullOrEmpty(p.Prac_str) ? z.Prac_str : p.Prac_str;
                        r["kod"] = p.Kod;
                        // The amounts are nullable, and the typed decimal columns take DBNull for
                        // a missing value.
                        r["dny"] = (object)p.Dny ?? DBNull.Value;
                        r["hodiny"] = (object)p.Hodiny ?? DBNull.Value;
                        r["sazba"] = (object)p.Sazba ?? DBNull.Value;
                        r["castka"] = (object)p.Castka ?? DBNull.Value;
                        r["poznamka"] = p.Poznamka;
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Řádky pro opravu požadavku: rozpracované v session, jinak uložené u požadavku.
        /// </summary>
        public DataTable GetPorizZamOprava(int id_poz)
        {
            DataTable rozpracovane = GetPorizZam();
            // Any session row at all takes precedence. The session rows are not checked against
            // id_poz, so whatever is in session is returned for whichever request is asked for.
            return rozpracovane.Rows.Count > 0 ? rozpracovane : GetPorizZam(id_poz);
        }

        public DataTable GetPorizZamOprava(int id_poz, decimal os_cislo, short cislo_pom)
        {
            DataTable dt = GetPorizZamOprava(id_poz);
            // Clone copies only the schema, so the result has the columns of whichever source was
            // chosen, even when no row matches.
            DataTable result = dt.Clone();
            foreach (DataRow r in dt.Rows)
            {
                // The filter runs in memory because session rows are not in the database; Convert
                // handles both column types (decimal and short from session, database types
                // otherwise).
                if (Convert.ToDecimal(r["os_cislo"]) == os_cislo && Convert.ToInt16(r["cislo_pom"]) == cislo_pom) result.ImportRow(r);
            }
            return result;
        }

        /// <summary>
        /// Kódy nabízené variantou (poriz_kody, jejichž výraz obsahuje prizn): kod, vyraz, budget;
        /// s jenPouzite jen kódy, které požadavek už obsahuje.
        /// </summary>
        public DataTable Kody(int id_poz, bool jenPouzite)
        {
            // The table is built by hand so budget can be a bool column instead of the stored
            // text.
            DataTable dt = new DataTable();
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("vyraz", typeof(string));
            dt.Columns.Add("budget", typeof(bool));
            // Wrapped in % for a substring match on vyraz; a % or _ inside the variant string
            // itself also acts as a LIKE wildcard. id_poz is added even when the subquery is not
            // used.
            var pars = new ParametryPrikazu { new VelmeZo("prizn", DbType.String, "%" + _prizn + "%"), new VelmeZo("id_poz", DbType.Int32, id_poz) };
            string sql = "select kod, vyraz, budget from poriz_kody where vyraz like @prizn" +
                (jenPouzite ? " and kod in (select kod from prtl_porizovak where id_poz=@id_poz)" : "") + " order by kod";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref pars))
            {
                while (dr.Read())
                {
                    // budget is true only when the stored text equals "a"; null and any other text
                    // give false.
                    dt.Rows.Add(GetNullOrData.GetInt32(dr, 0, 0), GetNullOrData.GetString(dr, 1, "", true), GetNullOrData.GetString(dr, 2, "", true) == "a");
                }
            }
            return dt;
        }

        /// <summary>
        /// Splňuje pracovní poměr podmínky výrazu kódu? Podmínky jsou v hranatých závorkách ve tvaru
        /// [druh_pom_j=HPP,DPP], [prac_str=10*], [prac_kateg=...], [vykaz=...] (hvězdička na konci =
        /// začátek hodnoty); výraz bez podmínek platí pro všechny. Ostatní text (prizn) se nevyhodnocuje.
        /// </summary>
        public bool VyhovujeVyrazu(short kod, string vyraz, string druh_pom_j, string prac_str, int prac_kateg, string vykaz)
        {
            var hodnoty = new Dictionary<string, string>
            {
                { "druh_pom_j", druh_pom_j }, { "prac_str", prac_str }, { "prac_kateg", prac_kateg.ToString() }, { "vykaz", vykaz }
            };
            // Conditions are the text between each '[' and the next ']'; text before the first '['
            // is skipped. Example: "prtl[druh_pom_j=HPP,DPP][prac_str=10*]" yields
            // "druh_pom_j=HPP,DPP" and "prac_str=10*". A null or bracket-free expression yields
            // none, so the method returns true.
            foreach (string podminka in (vyraz ?? "").Split('[').Skip(1).Select(x => x.Split(']')[0]))
            {
                string[] cast = podminka.Split('=');
                // A condition with no '=' or more than one, or with a key that is not one of the
                // four, is ignored rather than treated as failing. The key is trimmed, so "[ vykaz
                // =X]" is recognised.
                if (cast.Length != 2 || !hodnoty.TryGetValue(cast[0].Trim(), out string hodnota)) continue;
                hodnota = (hodnota ?? "").Trim();
                // The condition holds if any listed value matches. A value ending in * is a prefix
                // test, so "10*" accepts prac_str "1045" but not "2045", and a lone "*" accepts
                // anything. Other values must equal the trimmed employment value exactly, case
                // included.
                bool splneno = cast[1].Split(',').Select(x => x.Trim()).Any(v => v.EndsWith("*") ? hodnota.StartsWith(v.TrimEnd('*')) : hodnota == v);
                // Every bracketed condition must hold: values inside one bracket are alternatives,
                // and separate brackets must all be met.
                if (!splneno) return false;
            }
            return true;
        }

        /// <summary>
        /// Zapíše řádky do mzdových odměn (tabulka odmeny) za období; dříve zapsané řádky téhož
        /// požadavku se nahradí. Vazba: typ_vazby = prizn, id_vazby = id_poz.
        /// </summary>
        public int ZapisDoRucni2(DataTable radky, DateTime obdobi, string popis)
        {
            return _zapis(radky, obdobi, false);
        }

        /// <summary>
        /// Jako ZapisDoRucni2, ale hodnocení (Phoenix) nese hodnota v hodinách: do mezd jdou hodiny a
        /// sazba, částka se dopočte (hodiny × sazba), když chybí.
        /// </summary>
        public int ZapisDoRucni2PhoenixHodn(DataTable radky, DateTime obdobi)
        {
            return _zapis(radky, obdobi, true);
        }

        private int _zapis(DataTable radky, DateTime obdobi, bool hodiny)
        {
            int pocet = 0;
            // All old odmeny rows of every request in the table are deleted before any insert. If
            // the deletes and inserts alternated, a later delete would remove rows just inserted
            // for the same request.
            foreach (int id_poz in radky.AsEnumerable().Select(r => Convert.ToInt32(r["id_poz"])).Distinct())
            {
                var pd = new ParametryPrikazu { new VelmeZo("typ_vazby", DbType.String, _prizn), new VelmeZo("id_vazby", DbType.Int32, id_poz) };
                // Only rows linked with this variant's typ_vazby are removed; session rows carry
                // id_poz 0 and so replace whatever is linked to 0.
                SqlPrikaz.ExecuteNonQuery("delete from odmeny where typ_vazby=@typ_vazby and id_vazby=@id_vazby", ref pd, true);
            }
            foreach (DataRow r in radky.Rows)
            {
                decimal? castka = GetNullOrData.GetDecimal(r["castka"]);
                decimal? hod = GetNullOrData.GetDecimal(r["hodiny"]);
                decimal? sazba = GetNullOrData.GetDecimal(r["sazba"]);
                // Amount is derived only in hours mode and only when it is missing: hodiny 7.5 and
                // sazba 200 give castka 1500. An amount that is present is kept even if it differs
                // from hodiny × sazba.
                if (hodiny && castka == null && hod != null && sazba != null) castka = hod * sazba;
                var pars = new ParametryPrikazu
                {
                    new VelmeZo("os_cislo", DbType.Decimal, Convert.ToDecimal(r["os_cislo"])),
                    new VelmeZo("cislo_pom", DbType.Int16, Convert.ToInt16(r["cislo_pom"])),
                    new VelmeZo("prac_str", DbType.String, r["prac_str"].GetString(true) ?? ""),
                    new VelmeZo("kod", DbType.Int16, Convert.ToInt16(r["kod"])),
                    new VelmeZo("tarif", DbType.Decimal, sazba ?? 0m),
                    new VelmeZo("odprac_hod", DbType.Decimal, hod),
                    new VelmeZo("dny", DbType.Decimal, GetNullOrData.GetDecimal(r["dny"])),
                    new VelmeZo("castka", DbType.Decimal, castka ?? 0m),
                    new VelmeZo("datum", DbType.Date, obdobi.PrvniDen()),
                    new VelmeZo("typ_vazby", DbType.String, _prizn),
                    new VelmeZo("id_vazby", DbType.Int32, Convert.ToInt32(r["id_poz"])),
                    new VelmeZo("vytvoril", DbType.Decimal, Globals.OsCisloAktUser)
                };
                // c_dokladu is not a parameter: InsertWithSerial receives the table and column
                // names for the {0} slot.
                SqlPrikaz.InsertWithSerial("insert into odmeny (c_dokladu, os_cislo, cislo_pom, prac_str, kod, tarif, odprac_hod, dny, castka, datum, typ_vazby, id_vazby, vytvoril)" +
                    " values ({0}, @os_cislo, @cislo_pom, @prac_str, @kod, @tarif, @odprac_hod, @dny, @castka, @datum, @typ_vazby, @id_vazby, @vytvoril)", "odmeny", "c_dokladu", ref pars, true);
                // Counts inserted rows only; the rows removed by the deletes above are not
                // reflected in the result.
                pocet++;
            }
            // An empty table deletes nothing and returns 0.
            return pocet;
        }

        private DataTable _select(int id_poz, decimal? os_cislo, short? cislo_pom)
        {
            var pars = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz) };
            // A left join, so portal rows whose os_cislo has no employee row are still returned,
            // with null names.
            string sql = "select " + Sloupce + " from prtl_porizovak P left outer join pracovnici A on A.os_cislo=P.os_cislo where P.id_poz=@id_poz";
            if (os_cislo.HasValue)
            {
                sql += " and P.os_cislo=@os_cislo and P.cislo_pom=@cislo_pom";
                pars.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo.Value));
                // With os_cislo given but no cislo_pom, employment 0 is searched.
                pars.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom ?? 0));
            }
            // Ordered by surname and first name, then by the numbers and code, so the rows of one
            // employment stay together.
            return SqlPrikaz.ExecuteCommand(sql + " order by A.prijmeni, A.jmeno, P.os_cislo, P.cislo_pom, P.kod", ref pars);
        }

        private static DataTable _novaTabulka()
        {
            DataTable dt = new DataTable();
            // Column types must match the values GetPorizZam() assigns; kod is int here although
            // _zapis sends it to odmeny as Int16.
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("dny", typeof(decimal));
            dt.Columns.Add("hodiny", typeof(decimal));
            dt.Columns.Add("sazba", typeof(decimal));
            dt.Columns.Add("castka", typeof(decimal));
            dt.Columns.Add("poznamka", typeof(string));
            return dt;
        }
    }
}
