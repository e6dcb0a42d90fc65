/*
 * Builds a per-employee report of amounts summed for two pichacky codes over a date range.
 * Separately, it checks through organizer records whether every employee the user may see has a
 * 'Výpočet mezd' entry for the end of the period. DataBind runs one grouped query, filters the
 * rows through Globals.RadkovePrava and merges them into Table by os_cislo, under the columns from
 * GetSloupce. JeProvedenoVyuctovani reports the employees still lacking that entry through an out
 * string.
 */
using System;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Prava;
using AlriDor.Data;
using AlriDor.Ciselniky;

namespace AlriDor.Sestavy
{
    public class DefSestavy_PrehledOdmen_dravalio : SestavaParent
    {
        /// <summary>
        /// Declares the seven report columns with their captions and types; DataBind writes to them
        /// by these names.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce ss = new SestavaSloupce();

            ss.Add("os_cislo", "Os. číslo", typeof(decimal));
            ss.Add("zamestnanec", "Zaměstnanec", typeof(string));
            ss.Add("kmen_str", "Kmenové středislo", typeof(string));
            ss.Add("skup_nazev", "Skupina středisek", typeof(string));
            ss.Add("cislo_pom", "Č.P.", typeof(Int16));
            ss.Add("odmena", "Odměna", typeof(decimal));
            ss.Add("jubileum", "Jubileum", typeof(decimal));

            return ss;
        }

        /// <summary>
        /// Rows come back grouped per employee, employment number, code and centre group. The
        /// between bounds are inclusive and are used exactly as passed in.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            string sqlPrikaz = "";
            DateTime datumOd = args.DatumOd;
            DateTime datumDo = args.DatumDo;

            // Only codes 345 and 383 are summed. An employee whose kmen_str has no match in stred
            // or skup_stred produces no row.
            sqlPrikaz =
                "select z.os_cislo, z.prijmeni, z.jmeno, z.titul, z.kmen_str, p.cislo_pom, p.kod, sum(castka), k.skup_nazev from pracovnici z, pichacky p, stred s, skup_stred k where z.os_cislo = p.os_cislo and z.kmen_str = s.str and s.skup_str = k.skup_str " +
                    "and p.kod in(345,383) and p.datum between " + SqlPrikaz.DateTimeToString(datumOd) + " and " + SqlPrikaz.DateTimeToString(datumDo) + " group by " +
                    "z.os_cislo, z.prijmeni, z.jmeno, z.titul, z.kmen_str, p.cislo_pom, p.kod, k.skup_nazev order by z.os_cislo";

            IDataReader dr = null;
            try
            {
                RadkovePrava radkovePrava = Globals.RadkovePrava;

                dr = SqlPrikaz.ExecuteReader(sqlPrikaz);
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);
                    Int16 cislo_pom = GetNullOrData.GetInt16(dr, "cislo_pom").Value;

                    // Row rights are checked per employee and employment number before the
                    // remaining columns are read.
                    if (radkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        string jmeno = GetNullOrData.GetString(dr, "jmeno");
                        string prijmeni = GetNullOrData.GetString(dr, "prijmeni");
                        string titul = GetNullOrData.GetString(dr, "titul");
                        int kod = GetNullOrData.GetInt32(dr, "kod").Value;
                        string kmen_str = GetNullOrData.GetString(dr, "kmen_str");
                        string skup_nazev = GetNullOrData.GetString(dr, "skup_nazev");
                        // The sum has no alias, so it is read by position: index 7 is the eighth
                        // select item, counting os_cislo as 0.
                        decimal castka = GetNullOrData.GetCastka(dr, 7, 0M);

                        // Gives surname, a space and first name, plus ", title" only when a title
                        // exists, e.g. "X Y, Z".
                        string jmenoAtitul = prijmeni.Trim() + " " + jmeno.Trim();
                        if (!String.IsNullOrEmpty(titul))
                            jmenoAtitul += ", " + titul;

                        decimal odmena = 0;
                        decimal jub = 0;
                        odmena = kod == 345 ? castka : 0;
                        jub = kod == 383 ? castka : 0;
                        // Merging is by os_cislo only. A later grouped row for the same employee,
                        // whether for the other code or another cislo_pom, adds its amount to the
                        // existing row, and that row keeps the first cislo_pom, name and centre.
                        var rows = Table.Select("os_cislo = " + os_cislo);
                        if (rows.Length > 0)
                        {
                            rows[0]["odmena"] = (decimal)rows[0]["odmena"] + jub;
                            rows[0]["jubileum"] = (decimal)rows[0]["jubileum"] + odmena;
                        }
                        else
                        {
                            DataRow dr_table = Table.Rows.Add();
                            dr_table["os_cislo"] = os_cislo;
                            dr_table["cislo_pom"] = cislo_pom;
                            dr_table["zamestnanec"] = jmenoAtitul;
                            dr_table["kmen_str"] = kmen_str;
                            dr_table["skup_nazev"] = skup_nazev;
                            dr_table["odmena"] = jub;
                            dr_table["jubileum"] = odmena;
                        }
                    }
                }
            }
            finally
            {
                // Closing and disposing sit in finally, so the reader is released even when a row
                // throws.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();

                }
            }

            return Table;
        }

     /// <summary>
     /// Passes the dates unchanged, unlike the reports here that stretch the end date with
     /// PosledniDen.
     /// </summary>
     [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(DateTime DatOd, DateTime DatDo)
        {
            RetrieveArgs args;
                args = new RetrieveArgs();
                args.DatumOd = DatOd;
                args.DatumDo = DatDo;
                return Retrieve(args);
        }


        /// <summary>
        /// <para>
        /// Metoda pro zjištění,zda je pro daný měsíc proveden výpočet mezd.Středisko,kde se ruší vyúčtování se uvádí v
        /// parameru nepoc_vypl_str
        /// </para>
        /// </summary>
        /// <param name="osCisla">
        /// <para>
        /// Pokud není pro daný měsíc provedeno vyúčtování mezd je uživatelem ošetřováno výstupním parametrem osCisla
        /// </para>
        /// </param>
        public bool JeProvedenoVyuctovani(DateTime aDatOd, DateTime aDatDo, out string osCisla)
        {
            // Starts as true and turns false at the first visible employee found; the loop keeps
            // going so that every such number is collected.
            bool ret = true;
            string nepoc_vypl_str = Parametr_cti.Get("nepoc_vypl_str");
            osCisla = "";

            // Selects employees employed on aDatDo, meaning they joined on or before it and had
            // not left before it, who lack an organizer row for period aDatDo with agenda 'Výpočet
            // mezd', operation 'v' and an empty cislo_pom. It leaves out those whose vypl_str
            // equals the nepoc_vypl_str parameter, which is placed into the SQL text as read.
            string sqlPrikaz = "SELECT os_cislo FROM pracovnici WHERE os_cislo not IN " +
                " (SELECT os_cislo FROM organizer WHERE obdobi = " + SqlPrikaz.ValueToString(aDatDo) + " AND cislo_pom IS NULL AND agenda = 'Výpočet mezd' AND operace = 'v') " +
                " AND datum_nastupu <= " + SqlPrikaz.ValueToString(aDatDo) + " AND (datum_vystupu >= " + SqlPrikaz.ValueToString(aDatDo) +
                " OR datum_vystupu IS NULL) AND (vypl_str <> " + nepoc_vypl_str + " OR vypl_str IS NULL)";

            IDataReader dr = null;

            try
            {
                RadkovePrava radkovePrava = Globals.RadkovePrava;

                dr = SqlPrikaz.ExecuteReader(sqlPrikaz);
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);


                    // Uses the employee-only overload of the row-rights check, so employees the
                    // user cannot see never make the result false.
                    if (radkovePrava.OsCislo(os_cislo))
                    {
                        ret = false;
                        // Each hit is prefixed with a comma, so hits 12 and 34 give ",12,34"; the
                        // string stays empty when the method returns true.
                        osCisla = osCisla + "," + os_cislo.ToString();
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();

                }
            }

            return ret;
        }

    }
}
