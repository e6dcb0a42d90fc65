/*
 * Lists absences that overlap a requested month, one row per absence record joined with the
 * employee's name, showing the payroll item as text, the dates, and days and hours; DataBind fills
 * Table in the layout declared by GetSloupce.
 */
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Ciselniky;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Výkaz "Přehled nepřítomností"
    /// </summary>
    public class DefSestavy_per002 : SestavaParent
    {
        private const string columnOsCislo = "os_cislo";
        private const string columnPrijmeni = "prijmeni";
        private const string columnJmeno = "jmeno";
        private const string columnCisloPom = "cislo_pom";
        private const string columnMzdPol = "mzd_pol";
        private const string columnDatOd = "dat_od";
        private const string columnDatDo = "dat_do";
        private const string columnDny = "dny";
        private const string columnHodiny = "hodiny";

        public DefSestavy_per002()
        {
            Nadpis = "Přehled nepřítomností {obdobi}";
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            TDate zadane = TDate.ObdobiZTextu(args.Obdobi);

            // An absence is included when it starts by the last day of the month and ends on or
            // after the period date, or has no end. Records whose zpet_propl is 's' are left out.
            // A null zpet_propl is kept by its own test, since a plain <> comparison with null is
            // not true in SQL.
            string sql = "select z.os_cislo, z.prijmeni, z.jmeno, a.cislo_pom, a.kod, a.dat_od, a.dat_do," +
                " a.dny, a.hodiny from pracovnici z, absence a" +
                " where z.os_cislo = a.os_cislo" +
                " and (a.zpet_propl <> 's' or a.zpet_propl is null)" +
                " and a.dat_od <= " + TDate.EndOfMonth(zadane).ToDbString() +
                " and (a.dat_do >= " + zadane.ToDbString() + " or a.dat_do is null)" +
                " order by z.os_cislo, a.cislo_pom";

            using (IDataReader drow = SqlPrikaz.ExecuteReader(sql))
            {
                while (drow.Read())
                {
                    DataRow row = Table.NewRow();
                    // Every value goes through GetNullOrData, by position in the select list;
                    // index 4 is kod.
                    row[columnOsCislo] = GetNullOrData.GetDbDecimal(drow, 0);
                    row[columnPrijmeni] = GetNullOrData.GetDbString(drow, 1);
                    row[columnJmeno] = GetNullOrData.GetDbString(drow, 2);
                    row[columnCisloPom] = GetNullOrData.GetDbInt16(drow, 3);

                    // A null kod is read as 0.
                    short kod = GetNullOrData.GetInt16(drow, 4, 0);
                        
                    // Only a non-zero code is turned into display text through
                    // CisMzdPol.CisloNazev. For 0, the mzd_pol column stays null.
                    if (kod != 0)
                    {
                        row[columnMzdPol] = CisMzdPol.CisloNazev(kod);
                    }
                        // Dates are stored as TDate to match the type declared for these columns
                        // in GetSloupce.
                        row[columnDatOd] = GetNullOrData.GetDbTDate(drow, 5);
                        row[columnDatDo] = GetNullOrData.GetDbTDate(drow, 6);
                        
                        row[columnDny] = GetNullOrData.GetDbDecimal(drow, 7);
                        row[columnHodiny] = GetNullOrData.GetDbDecimal(drow, 8);

                    Table.Rows.Add(row);
                }
                drow.Close();
            }


            return Table;
        }

        /// <summary>
        /// Column order and types here define the schema that DataBind fills.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
            {
                // jmeno      title           type
                { columnOsCislo, "Os. číslo", typeof(decimal)},
                { columnPrijmeni, "Příjmení", typeof(string)},
                { columnJmeno, "Jméno", typeof(string)},
                { columnCisloPom, "Č.P.", typeof(short)},
                { columnMzdPol, "Mzd. pol.", typeof(string)},
                { columnDatOd, "Datum od", typeof(TDate)},
                { columnDatDo, "Datum do", typeof(TDate)},
                { columnDny, "Dny", typeof(decimal)},
                { columnHodiny, "Hodiny", typeof(decimal)}
            };
        }
    }
}
