/*
 * Builds an age-distribution report. Employees in the chosen kmen_str groups who are employed at
 * DatumDo are counted per age, split into men and women, and each age row gets its share of
 * everyone counted. Retrieve packs the caller's arguments into RetrieveArgs. DataBind reads one
 * SQL result and applies the optional OAB1 and OAB2 filters per person through extra lookups. It
 * accumulates counts in the inherited Table and finally turns each row's count into a percentage.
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
    public class DefSestavy_SI009 : SestavaParent
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(string kmen_str, System.DateTime datDo, bool hlavniPP, bool mimoEvid)
        {
            var args = new RetrieveArgs();
            args.DatumDo = datDo;
            args.KmenStr = kmen_str;
            args.OAB1 = hlavniPP;
            args.OAB2 = mimoEvid;
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            string text1 = "";

            // KmenStr is inserted verbatim into an IN list, so it must already be valid SQL list
            // content such as 1,2,5. An empty or null value means no kmen_str filter.
            if (!string.IsNullOrEmpty(args.KmenStr))
                text1 = " AND kmen_str in(" + args.KmenStr + ")";


            // A person is active when their entry date is null or on or before DatumDo, and their
            // exit date is null or on or after it. Grouping by os_cislo and rodne_cislo returns
            // each such pair once.
            string query = "SELECT pracovnici.os_cislo, rodne_cislo " +
                "FROM pracovnici " +
                "WHERE (datum_vystupu is null OR datum_vystupu >= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ") " +
                "AND (datum_nastupu is null OR datum_nastupu <= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ")" + text1 + " " +
                "GROUP BY pracovnici.os_cislo, rodne_cislo ORDER BY rodne_cislo DESC";


            IDataReader reader = null;

            try
            {
                reader = SqlPrikaz.ExecuteReader(query);
                int pocetCelkem = 0;
                while (reader.Read())
                {
                    string rodnecislo = GetNullOrData.GetString(reader, 1, "").Trim();
                    // A blank or null birth number skips the person. They add nothing to any age
                    // bucket or to pocetCelkem.
                    if (!string.IsNullOrEmpty(rodnecislo) && !reader.IsDBNull(1))
                    {
                        decimal osCislo = Convert.ToDecimal(reader["os_cislo"]);
                        // With OAB1 set, a person is kept only when prac_pom has at least one row
                        // with druh_pom '1' running at DatumDo. With OAB1 clear, short-circuit
                        // evaluation means the count query is never sent.
                        if ((!args.OAB1 || (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_pom WHERE os_cislo = " + Convert.ToString(osCislo) + " AND druh_pom = '1'  AND (datum_ukonc IS NULL OR datum_ukonc >= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ") AND (datum_nastupu IS NULL OR datum_nastupu <= " + SqlPrikaz.DateTimeToString(args.DatumDo) + ")", 0) != 0)))
                        {
                            // With OAB2 set, a person is kept only when Dny_Mimo.Get over the
                            // single day DatumDo returns zero or less.
                            if ((!args.OAB2 || Dny_Mimo.Get(osCislo, 0, args.DatumDo, args.DatumDo) <= 0))
                            {
                                // The age is taken at DatumDo from the birth-number string, and
                                // the sex comes from the same string.
                                int vekInt = F_RodneCislo.Vek(rodnecislo, args.DatumDo);
                                bool zena = (F_RodneCislo.Zena(rodnecislo));

                                // A new row is added only when this Select finds none, so this
                                // code never creates a second row for the same age.
                                DataRow[] nalezeneRadky = Table.Select("vek = " + vekInt);
                                if (nalezeneRadky.Length > 0)
                                {
                                    //nalezl jsem v tabulce stejny vek, musim updatovat jen to poctu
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
                                    row["vek"] = vekInt;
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
                                // pocetCelkem counts only people who passed every filter. It is
                                // the shared denominator for all percentages below.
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
                    // celkem is rewritten as muzi plus zeny, so the stored total always equals the
                    // two split counts.
                    int celkem = muzi + zeny;
                    row["celkem"] = celkem;
                    // Example: a row with 2 men and 1 woman out of 12 counted people gives 3 / 12
                    // * 100 = 25. A row with 1 of 3 gives 33.333..., which Math.Round cuts to
                    // 33.33 before the percent sign is appended. The number text follows the
                    // current culture.
                    decimal podil = ((decimal)celkem / (decimal)pocetCelkem) * 100;
                    row["podil"] = Math.Round(podil, 2).ToString() + "%";
                }
            }
            finally
            {
                // The finally block closes and disposes the reader even when a lookup query or a
                // conversion throws partway through the loop.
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
            new SestavaSloupec {Nazev = "vek", Hlavicka = "Věk", Typ = typeof(int), GrafColumnType=GrafColumn.Label},
            new SestavaSloupec {Nazev = "muzi", Hlavicka = "Muži", Typ = typeof(int), GrafColumnType=GrafColumn.Hodnota},
            new SestavaSloupec {Nazev = "zeny", Hlavicka = "Ženy", Typ = typeof(int), GrafColumnType=GrafColumn.Hodnota},
            new SestavaSloupec {Nazev = "celkem", Hlavicka = "Celkem", Typ = typeof(int)},
            new SestavaSloupec {Nazev = "podil" , Hlavicka = "Podíl z celku", Typ =typeof(string), Zarovnani = SestavaSloupec.Zarovnat.Right}
        };
        }
    }
}
