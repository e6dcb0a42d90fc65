/*
 * Builds the remaining-leave report for one period. It produces one row per employee contract
 * active in that month, with entitlement, used, reduced and remaining leave taken from Dovolena,
 * plus the remaining leave valued in money. DataBind reads contracts from the history table
 * pom_zal for periods before Globals.AktObdobi and from prac_pom otherwise, then fills Table row
 * by row. GetSloupce declares the column names and types that DataBind writes into. GetSummary
 * reads the filled Table afterwards and totals only the amount column.
 */
using System;
using System.Data;
using System.Text;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Výkaz "Zbývající dovolená"
    /// </summary>
    public class DefSestavy_per001 : SestavaParent
    {
        /// <summary>
        /// Column keys shared by DataBind, GetSloupce and GetSummary. Each must match a name
        /// declared in GetSloupce, because assigning to an unknown column name of a DataRow throws.
        /// </summary>
        private const string columnOsCislo = "os_cislo";
        private const string columnPrijmeni = "prijmeni";
        private const string columnJmeno = "jmeno";
        private const string columnCisloPom = "cislo_pom";
        private const string columnNarok = "narok";
        private const string columnCerpana = "cerpana";
        private const string columnKracena = "kracena";
        private const string columnZbyvajici = "zbyvajici";
        private const string columnHodPrumer = "hod_prumer";
        private const string columnHodUvazek = "hod_uvazek";
        private const string columnCastka = "castka";

        private DataTable _table = new DataTable();        

        public DefSestavy_per001()
        {
            Nadpis = "Zbývající dovolená {obdobi}";
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The parsed period is the lower date bound of the query, and TDate.EndOfMonth of it
            // gives the upper bound.
            TDate zadane = TDate.ObdobiZTextu(args.Obdobi);                


            StringBuilder stb = new StringBuilder();
            stb.Append("select z.os_cislo, z.prijmeni, z.jmeno,");
            stb.Append(" p.cislo_pom, p.hod_uvazek, p.prum_dov");


            // Periods earlier than the current one read contract snapshots from pom_zal, while the
            // current or a later period reads prac_pom. The same comparison further down adds the
            // snapshot date filter, so both conditions must stay identical.
            if (zadane < new TDate(Globals.AktObdobi))
            {
                stb.Append(" from pracovnici z, pom_zal p");
            }
            else
            {
                stb.Append(" from pracovnici z, prac_pom p");
            }

            stb.Append(" where z.os_cislo = p.os_cislo");
            // Keeps contracts that started by the last day of the month and did not end before the
            // period date. A null end date means the contract is still open, so it always passes.
            stb.Append(" and p.datum_nastupu <= " +
                TDate.EndOfMonth(zadane).ToDbString());
            stb.Append(" and (p.datum_ukonc >= " + zadane.ToDbString() +
                " or p.datum_ukonc is null)");

            if (zadane < new TDate(Globals.AktObdobi))
            {
                // Only for pom_zal: limits rows to those whose datum equals the requested period.
                stb.Append(" and p.datum = " + zadane.ToDbString());
            }

            stb.Append(" order by z.os_cislo, p.cislo_pom");

            using (IDataReader drow = SqlPrikaz.ExecuteReader(stb.ToString()))
            {
                while (drow.Read())
                {
                    DataRow row = Table.NewRow();
                    // Columns are read by position, so these indexes must follow the select list:
                    // os_cislo, prijmeni, jmeno, cislo_pom, hod_uvazek, prum_dov.
                    decimal os_cislo = drow.GetDecimal(0);
                    row[columnOsCislo] = os_cislo;
                    row[columnPrijmeni] = GetNullOrData.GetDbString(drow, 1);
                    row[columnJmeno] = GetNullOrData.GetDbString(drow, 2);
                    short cislo_pom = drow.GetInt16(3);
                    row[columnCisloPom] = cislo_pom;
                    decimal hod_uvazek = drow.GetDecimal(4);
                    row[columnHodUvazek] = hod_uvazek;
                    // prum_dov from the select fills the hourly-average column.
                    decimal hod_prumer = drow.GetDecimal(5);
                    row[columnHodPrumer] = hod_prumer;

                    // A new Dovolena is built for every row read, computing the leave figures for
                    // this employee, contract and period.
                    StrDovolena sd = new Dovolena(os_cislo, cislo_pom, zadane).DovInfo();
                    row[columnNarok] = sd.NarokCelkem;
                    row[columnCerpana] = sd.CerpanaCelkem;
                    row[columnKracena] = sd.Kracena;
                    row[columnZbyvajici] = sd.Zbyvajici;

                    // The remaining leave is valued as Zbyvajici × hod_uvazek × hod_prumer; for
                    // example, 2.5 × 8 × 180.00 = 3600.00.
                    decimal castka = sd.Zbyvajici * hod_uvazek * hod_prumer;
                    // Decimal.Round to two places uses banker's rounding, so 12.345 becomes 12.34
                    // and 12.355 becomes 12.36.
                    row[columnCastka] = Decimal.Round(castka, 2);

                    Table.Rows.Add(row);
                }
                drow.Close();
            }


            return Table;
        }

        /// <summary>
        /// Declares the report columns in display order, with header text and .NET type.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
            {
                // jmeno          title           type
                { columnOsCislo,   "Os. číslo",       typeof(decimal)  },
                { columnPrijmeni,  "Přijmení",        typeof(string)   },
                { columnJmeno,     "Jméno",           typeof(string)   },
                { columnCisloPom,  "Č.P.",            typeof(short)    },
                { columnNarok,     "Nárok",           typeof(decimal)  },
                { columnCerpana,   "Čerpaná",         typeof(decimal)  },
                { columnKracena,   "Krácená",         typeof(decimal)  },
                { columnZbyvajici, "Zbývající",       typeof(decimal)  },
                { columnHodPrumer, "Průměr pro dov.", typeof(decimal)  },
                { columnHodUvazek, "Hod. úvazek",     typeof(decimal)  },
                { columnCastka,    "Částka",          typeof(decimal)  }
            };
        }

        /// <summary>
        /// Builds a total row that is returned without being added to Table. Only the amount column
        /// is set, and the rest stay null. Null amounts are skipped, so rows 100.50, null and 20.00
        /// give 120.50.
        /// </summary>
        public override DataRow GetSummary()
        {
            DataRow row = Table.NewRow();
            DataColumn col = Table.Columns[columnCastka];
            decimal castka = 0;

            foreach (DataRow dr in Table.Rows)
            {
                if (!dr.IsNull(col))
                    castka += (decimal)dr[col];
            }

            row[col] = castka;
            return row;
        }
    }
}
