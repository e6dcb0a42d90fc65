/*
 * Builds a language-knowledge report for one language. Employees active at keDni in the chosen
 * kmen_str groups who have a knowledge record for that language are counted per knowledge level,
 * split into men and women, with each level's share of the total. Retrieve stores the language in
 * OAS0 and the date in DatumDo. DataBind checks the language text and runs one grouped query that
 * joins levels to their univ_cisel names. It applies the OAB1 and OAB2 filters per person,
 * accumulates per-level counts in the inherited Table, and finally turns them into percentages.
 */
using System;
using System.Data;

using AlriDor;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class DefSestavy_SI011 : SestavaParent
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(string kmen_str, string jazyk, DateTime keDni, bool hlavniPP, bool mimoEvid)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.KmenStr = kmen_str;
            args.OAS0 = jazyk;
            args.DatumDo = keDni;
            args.OAB1 = hlavniPP;
            args.OAB2 = mimoEvid;
            return this.Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            String Text1 = "";

            // KmenStr is later inserted verbatim into an IN list. The language from OAS0 is passed
            // through InputChecker.Text with a limit of 10 before it is quoted into the SQL.
            string kmenString = args.KmenStr;

            //jazyk
            string jazyk = InputChecker.Text(args.OAS0, 10, "args.OAS0");

            if (!string.IsNullOrEmpty(args.KmenStr))
                Text1 = " AND kmen_str in(" + kmenString + ")";

            // Level names come from univ_cisel rows with id 43 whose cislo equals stupen, and only
            // records for exactly this language match. Because vyznam is part of the grouping, a
            // person appears once per distinct level name found for the language.
            string query = "SELECT pracovnici.os_cislo, rodne_cislo, max(stupen) as stupen, vyznam FROM " +
                " pracovnici, jaz_znal, univ_cisel WHERE (datum_vystupu is null or datum_vystupu >= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ") " +
                "AND (datum_nastupu IS NULL OR datum_nastupu <= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ") " +
                "AND " +
                "pracovnici.os_cislo = jaz_znal.os_cislo " +
                "AND " +
                "cislo = stupen AND univ_cisel.id = 43 AND (jaz_znal.jazyk = '" + jazyk + "')" + Text1 + " GROUP BY pracovnici.os_cislo, rodne_cislo, vyznam ORDER BY stupen";

            IDataReader reader = null;

            try
            {
                reader = SqlPrikaz.ExecuteReader(query);
                int pocetCelkem = 0;
                while (reader.Read())
                {
                    decimal osCislo = Convert.ToDecimal(reader["os_cislo"]);
                    // The OAB1 prac_pom count and the OAB2 Dny_Mimo check run before the
                    // birth-number null check below, so they are issued for every returned row.
                    // Each is skipped when its flag is clear.
                    if ((!args.OAB1 || (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_pom WHERE os_cislo = " + Convert.ToString(osCislo) + " AND druh_pom = '1'  AND (datum_ukonc IS NULL OR datum_ukonc >= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ") AND (datum_nastupu IS NULL OR datum_nastupu <= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ")", 0) != 0)))
                    {
                        if ((!args.OAB2 || Dny_Mimo.Get(osCislo, 0, args.DatumDo, args.DatumDo) <= 0))
                        {
                            // A null birth number drops the row after the filters, so that person
                            // is left out of both the level counts and pocetCelkem.
                            if (!reader.IsDBNull(1))
                            {
                                string rodnecislo = reader.GetString(1);
                                string stupen = reader.GetString(2);
                                string nazev = reader.GetString(3);
                                // The level name passes through Slovnik.GetPreklad before it
                                // becomes part of the label.
                                nazev = Slovnik.GetPreklad(nazev);

                                bool zena = F_RodneCislo.Zena(rodnecislo);

                                // stupen is placed into the filter expression as read. Rows are
                                // added only when none matches, so this code keeps one row per
                                // level.
                                DataRow[] nalezeneRadky = Table.Select("stupen = '" + stupen + "'");
                                if (nalezeneRadky.Length > 0)
                                {
                                    //nalezl jsem v tabulce stejny stupen, musim updatovat jen to poctu
                                    if (zena)
                                    {
                                        nalezeneRadky[0]["zeny"] = (int)nalezeneRadky[0]["zeny"] + 1;
                                    }
                                    else
                                    {
                                        nalezeneRadky[0]["muzi"] = (int)nalezeneRadky[0]["muzi"] + 1;
                                    }
                                    nalezeneRadky[0]["celkem"] = (int)nalezeneRadky[0]["celkem"] + 1;
                                }
                                else
                                {
                                    //pridam nový řádek
                                    DataRow row = Table.NewRow();
                                    row["stupen"] = stupen;
                                    // The label joins code and name, so level 2 named X becomes "2
                                    // - X".
                                    row["stup_znal"] = stupen + " - " + nazev;
                                    if (zena)
                                    {
                                        row["muzi"] = 0;
                                        row["zeny"] = 1;
                                        row["celkem"] = 1;
                                    }
                                    else
                                    {
                                        row["muzi"] = 1;
                                        row["zeny"] = 0;
                                        row["celkem"] = 1;
                                    }
                                    this.Table.Rows.Add(row);
                                }
                                // pocetCelkem grows only for rows that reached a level bucket and
                                // is the denominator for every share below.
                                pocetCelkem = pocetCelkem + 1; //odecitam interne mimo evidenci
                            }
                        }
                    }
                }
                //kalkulace podilu
                foreach (DataRow row in this.Table.Rows)
                {
                    int muzi = (int)row["muzi"];
                    int zeny = (int)row["zeny"];
                    int celkem = muzi + zeny;
                    row["celkem"] = celkem;
                    // Example: a level with 4 men and 4 women out of 32 counted gives 8 / 32 * 100
                    // = 25. A level with 2 of 3 gives 66.666..., rounded to 66.67 with a percent
                    // sign appended.
                    decimal podil = ((decimal)celkem / (decimal)pocetCelkem) * 100;
                    row["podil"] = Math.Round(podil, 2).ToString() + "%";
                }
            }
            finally
            {
                // The finally block releases the reader even when a lookup or a cast throws
                // partway through.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }

            return this.Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
        {
            new SestavaSloupec {Nazev = "stup_znal", Hlavicka = "Stupeň znalosti", Typ = typeof(string), GrafColumnType=GrafColumn.Label},
            new SestavaSloupec {Nazev = "muzi", Hlavicka = "Muži", Typ = typeof(int), GrafColumnType=GrafColumn.Hodnota},
            new SestavaSloupec {Nazev = "zeny", Hlavicka = "Ženy", Typ = typeof(int), GrafColumnType=GrafColumn.Hodnota},
            new SestavaSloupec {Nazev = "stupen", Hlavicka = "Stupeň", Typ = typeof(string)},
            new SestavaSloupec {Nazev = "celkem", Hlavicka = "Celkem", Typ = typeof(int)},
            new SestavaSloupec {Nazev = "podil", Hlavicka = "Podíl", Typ = typeof(string)}
        };
        }
    }
}
