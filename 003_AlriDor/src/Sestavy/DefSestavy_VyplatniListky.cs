/*
 * Defines the payslip report as a SestavaParent subclass nested in an otherwise empty class. It
 * declares eleven typed columns, returns the table that the base Retrieve has just built from
 * them, and offers a summary row that totals only the castka column.
 */
using System.Data;
using AlriDor.Sestavy;

namespace AlriDor.Sestavy
{
    class DefSestavy_VyplatniListky
    {
        public DefSestavy_VyplatniListky()
        {
        }

        public class DefSestavy_per001 : SestavaParent
        {
            private DataTable _table = new DataTable();

            public DefSestavy_per001()
                : base()
            {
                Nadpis = "Výplatní lístky";
            }

            protected override DataTable DataBind(RetrieveArgs args)
            {
                TDate.ObdobiZTextu(args.Obdobi);
                // Table is the one that SestavaParent.Retrieve created through CreateTable just
                // before it called DataBind.
                return Table;
            }

            public override SestavaSloupce GetSloupce()
            {
                // These names become the DataTable column names in CreateTable, and GetSummary
                // looks up castka by name, so renaming it breaks the total.
                return new SestavaSloupce
				{
					new SestavaSloupec { Nazev = "os_cislo", Hlavicka = "Os. číslo", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "prijmeni", Hlavicka = "Příjmení", Typ=typeof(string) },
					new SestavaSloupec { Nazev = "jmeno", Hlavicka = "Jméno", Typ=typeof(string) },
					new SestavaSloupec { Nazev = "cislo_pom", Hlavicka = "Č.P.", Typ=typeof(short) },
					new SestavaSloupec { Nazev = "narok", Hlavicka = "Nárok", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "cerpana", Hlavicka = "Čerpaná", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "kracena", Hlavicka = "Krácená", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "zbyvajici", Hlavicka = "Zbývající", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "hod_prumer", Hlavicka = "Průměr pro dov.", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "hod_uvazek", Hlavicka = "Hod. úvazek", Typ=typeof(decimal) },
					new SestavaSloupec { Nazev = "castka", Hlavicka = "Částka", Typ=typeof(decimal) }
			};
            }

            public override System.Data.DataRow GetSummary()
            {
                // NewRow gives a row with this table's schema but does not add it to Table; only
                // castka is set, and the other columns stay null.
                System.Data.DataRow dr = Table.NewRow();

                System.Data.DataColumn castka = Table.Columns["castka"];

                decimal k = 0;
                // Null amounts are skipped, so rows with castka 100, null and 50 give 150, and an
                // empty table gives 0.
                foreach (System.Data.DataRow r in Table.Rows)
                {
                    if (!r.IsNull(castka))
                    {
                        k += (decimal)r[castka];
                    }
                }
                dr[castka] = k;

                return dr;
            }
        }
    }
}
