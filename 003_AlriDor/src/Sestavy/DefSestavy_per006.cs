/*
 * Builds an age table for the employees active in a period, with one row per age holding the
 * counts of men and women, their sum and that age's share of everyone counted. Rows are created
 * the first time an age is seen and incremented after that. A second pass over the rows then fills
 * in the percentage.
 */
using System;
using System.Data;
using System.Text;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    public class DefSestavy_per006 : SestavaParent
    {
        public DefSestavy_per006()
            : base()
        {
            this.Nadpis = "Věková statistika zaměstnanců {obdobi}";
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            var obdobi = TDate.ObdobiZTextu(args.Obdobi);
            // The descending birth-number order only affects the order in which age rows are
            // created.
            var dbPrikaz =
                "select os_cislo, rodne_cislo from pracovnici "
                + "where datum_nastupu <= " + TDate.EndOfMonth(obdobi).ToDbString()
                + " and ( datum_vystupu >= " + obdobi.ToDbString() + " or datum_vystupu is null) "
                + "order by rodne_cislo desc";

            var cursor = SqlPrikaz.ExecuteReader(dbPrikaz);
            int soucet = 0;
            while (cursor.Read())
            {
                // Employees without a birth number are skipped and left out of soucet, so the
                // shares cover only people whose age is known.
                if (!cursor.IsDBNull(1))
                {
                    var rcislo = cursor.GetString(1);
                    // Age is calculated as of the period date, which is cast to DateTime.
                    var vek = F_RodneCislo.Vek(rcislo, (DateTime)obdobi);
                    var zena = F_RodneCislo.Zena(rcislo);
                    // Because a row is created only when this lookup finds none, each age has at
                    // most one row and nolines[0] is that row.
                    var nolines = this.Table.Select("vek = " + vek.ToString());
                    if (nolines.Length > 0)
                    {
                        if (zena)
                        {
                            nolines[0]["zeny"] = (int)nolines[0]["zeny"] + 1;
                        }
                        else
                        {
                            nolines[0]["muzi"] = (int)nolines[0]["muzi"] + 1;
                        }
                        nolines[0]["celkem"] = (int)nolines[0]["celkem"] + 1;
                    }
                    else
                    {
                        // Both counters are set to 0 or 1 so that later (int) casts never meet
                        // DBNull.
                        var row = this.Table.NewRow();
                        row["vek"] = vek;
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
                    // soucet counts every person placed into an age row, which makes it the
                    // denominator for the shares.
                    soucet++;
                }
            }
            //Zjištění podílů v procentech
            foreach (DataRow r in this.Table.Rows)
            {
                // celkem is recomputed from muzi plus zeny and matches the running count kept
                // above.
                var celkem = (int)r["muzi"] + (int)r["zeny"];
                r["celkem"] = celkem;
                // Each row exists only after soucet was incremented, so soucet is never 0 inside
                // this loop. For example, 1 person out of 3 gives 33.333…, which is rounded to
                // 33.33 and stored as "33.33%".
                decimal podil = (decimal)celkem / (decimal)soucet * 100;
                r["podil"] = decimal.Round(podil, 2) + "%";
            }

            cursor.Close();

            return this.Table;
        }

        /// <summary>
        /// podil is a preformatted string, so it is right-aligned explicitly rather than by type.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
            {
                new SestavaSloupec
                {
                    Nazev = "vek",
                    Hlavicka = "Věk",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "muzi",
                    Hlavicka = "Muži",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "zeny",
                    Hlavicka = "Ženy",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "celkem",
                    Hlavicka = "Celkem",
                    Typ = typeof(int)
                },
                new SestavaSloupec
                {
                    Nazev = "podil",
                    Hlavicka = "Podíl z celku",
                    Typ = typeof(string),
                    Zarovnani = (SestavaSloupec.Zarovnat.Right)
                }
            };
        }
    }
}
