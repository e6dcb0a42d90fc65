/*
 * Reads the KumulacePoVyuctovani group through the base read and, when the hruba or cista columns
 * are requested, fills them with sums from the pichacky table. GetData relies on PreGetData having
 * added OsCislo and Datum as read items, because it reads both columns from the base result. It
 * collects the distinct employee numbers and dates in that result. For each requested column,
 * _doplnit sums castka over pichacky rows whose ciselnik code is flagged for that column,
 * restricted to those numbers and dates, and writes each sum into the matching row. The two
 * columns are renamed to Hruba and Cista only after filling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using System.Linq;
using DataRow = AlriDor.PriveNor.InputData.DataRow;

namespace AlriDor.PriveNor.DataGroups
{
    public class KumulacePoVyuctovani : DataRead
    {
        private APIType _APIType;

        public KumulacePoVyuctovani(APIType aAPIType) : base(aAPIType)
        {
            this._APIType = aAPIType;
        }

        public override string ItemGroup => "KumulacePoVyuctovani";

        protected override void PreGetData()
        {
            base.PreGetData();
            
            // The fill step matches rows by employee number and date, so both keys must be read
            // whenever either amount column is asked for; if neither is requested, no extra items
            // are added.
            if (ReadItems.FindIndex(aa => aa.DbColumn == "hruba") > -1 || ReadItems.FindIndex(aa => aa.DbColumn == "cista") > -1)
            {
                AddReadItems("OsCislo");
                AddReadItems("Datum");
            }
        } 

        protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            System.Data.DataTable dataTable = base.GetData();
            // An empty base result skips the fill entirely, so no sum query runs with empty IN
            // lists.
            if (dataTable.Rows.Count > 0)
            {
                // Omezeni vstupu je pres os.cisla, datum
                if (ReadItems.FindIndex(aa => aa.DbColumn == "hruba") > -1 || ReadItems.FindIndex(aa => aa.DbColumn == "cista") > -1)
                {
                    {
                        string sl_os_cislo = "OsCislo";
                        string sl_datum = "Datum";
                        // Field<decimal> and Field<DateTime> require OsCislo to be decimal and
                        // Datum to be DateTime in the base table; a null in either column makes
                        // Field throw.
                        List<decimal> ast_os_cisla = dataTable.AsEnumerable().Select(aa => aa.Field<decimal>(sl_os_cislo)).Distinct().ToList();
                        List<DateTime> ast_obdobi = dataTable.AsEnumerable().Select(aa => aa.Field<DateTime>(sl_datum)).Distinct().ToList();
                        // Each amount column is filled by its own query, because hruba and cista
                        // are counted from differently flagged codes.
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "hruba") > -1)
                        {
                            this._doplnit(dataTable, "hruba", ast_os_cisla, ast_obdobi);
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "cista") > -1)
                        {
                            this._doplnit(dataTable, "cista", ast_os_cisla, ast_obdobi);
                        }
                    }

                    // The renaming must come after _doplnit, which writes into the columns by
                    // their lower-case names.
                    foreach(System.Data.DataColumn dataColumn in dataTable.Columns)
                    {
                        if (dataColumn.ColumnName == "hruba")
                        {
                            dataColumn.ColumnName = "Hruba";
                        }
                        else if (dataColumn.ColumnName == "cista")
                        {
                            dataColumn.ColumnName = "Cista";
                        }
                    }
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Overwrites column co in the first table row with the same OsCislo and Datum, using the
        /// sum of castka from pichacky for that employee and date.
        /// </summary>
        private void _doplnit(System.Data.DataTable table, string co, List<decimal> ast_os_cisla, List<DateTime> ast_obdobi)
        {
            // Only the two known column names are accepted, since each maps to its own flag column
            // in ciselnik.
            if (!co.Equals("hruba") && !co.Equals("cista"))
            {
                throw new ArgumentException("Neplatná hodnota argumentu 'co'. Povolené hodnoty 'hruba', 'cista'");
            }

            string vyber = string.Empty;
            if (co == "hruba")
            {
                vyber = "zapoc_hruba = 1";
            }
            else if (co == "cista")
            {
                vyber = "zapoc_cista = 1";
            }
            // The sum is grouped by employee and date, so the reader returns at most one row per
            // pair. The IN clauses limit the query to pairs that can occur in the table.
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(" SELECT sum(pichacky.castka), pichacky.os_cislo, pichacky.datum " +
                " FROM pichacky,ciselnik " +
                " WHERE " +
                " pichacky.kod = ciselnik.kod " +
                " and ciselnik." + vyber + 
                " and " + SqlPrikaz.GetINclause("pichacky.os_cislo", ast_os_cisla.Select(a => (object) a).ToList(), true) + 
                " and " + SqlPrikaz.GetINclause("pichacky.datum", ast_obdobi.Select(a => Convert.ChangeType(a, typeof(object))).ToList(), true) +
                " group by pichacky.os_cislo, pichacky.datum "))
            {
                while (reader.Read())
                {
                    // Null values read as zero, or as the default DateTime for the date.
                    decimal castka = AlriDor.Data.GetNullOrData.GetDecimal(reader, 0, Decimal.Zero);
                    decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, 1, Decimal.Zero);
                    DateTime datum = AlriDor.Data.GetNullOrData.GetDateTime(reader, 2, new DateTime());
                    // The date is written in the sortable "s" format between # signs, which
                    // DataTable.Select reads as a date literal. For employee 15 the filter has the
                    // form OsCislo=15 and Datum=#…#.
                    string filtr = string.Format("OsCislo={0} and Datum=#{1}#", os_cislo, datum.ToString("s"));
                    System.Data.DataRow[] a = table.Select(filtr);
                    // Only the first matching row gets the sum. Rows with no pichacky entries keep
                    // the value from the base read.
                    if (a.Length > 0)
                    {
                        a[0][co] = castka;
                    }
                }
            }

        }
    }
}
