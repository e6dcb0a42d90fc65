/*
 * Builds the address data group from the cached employee table, which has no employment-relation
 * columns. For each employee it emits up to two rows, both dated from the hire date. Subtype "1"
 * is filled from the permanent-address columns and subtype "9002" from the second set of address
 * columns. The house-number text of each address is split into two numbers by the private helper.
 * A row is dropped when every column from STRAS onward is empty, as judged by IsEmptyRow of the
 * base class.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    public class Adresy : ExportData
    {
        public Adresy(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        public override Int16 CisloSkupiny
        {
            get { return 8; }
        }

        public override String NazevSkupiny
        {
            get { return "Adresy"; }
        }

        public override System.Data.DataTable GetData()
        {
            var data = new DataTable(NazevSkupiny);
            data.Columns.Add("PERNR", typeof(Decimal));
            data.Columns.Add("BEGDA", typeof(DateTime));
            data.Columns.Add("SUBTY", typeof(string));
            data.Columns.Add("STRAS", typeof(string));
            data.Columns.Add("HSNMR", typeof(Int64));
            data.Columns.Add("POSTA", typeof(Int64));
            data.Columns.Add("PSTLZ", typeof(string));
            data.Columns.Add("ORT01", typeof(string));
            data.Columns.Add("ORT02", typeof(string));
            data.Columns.Add("LAND1", typeof(string));

            var dt = GetSpolecnaDataZam();

            foreach (DataRow row in dt.Rows)
            {
                // Both out values are reassigned by every helper call, which first resets them to
                // null, so a number parsed for the first address never carries over into the
                // second row.
                Int64? tmpHsnmr = null;
                Int64? tmpPosta = null;
                var osCislo = row["os_cislo"].GetDecimal();

                var newRow1 = data.NewRow();
                newRow1["PERNR"] = osCislo;
                newRow1["BEGDA"] = row["datum_nastupu"];
                newRow1["SUBTY"] = "1";
                newRow1["STRAS"] = row["tr_ulice"];
                newRow1["PSTLZ"] = row["psc_trv"];
                newRow1["ORT01"] = row["misto_trv"];
                newRow1["ORT02"] = row["posta_trv"];
                newRow1["LAND1"] = row["stat_adr"];
                // HSNMR and POSTA are set only when parsing gave a number; otherwise they keep the
                // DBNull that NewRow puts in every column.
                _GetCisloPopisneAOrientacni(row["tr_cislo"].GetString("", true), out tmpHsnmr, out tmpPosta);
                if (tmpHsnmr != null)
                {
                    newRow1["HSNMR"] = tmpHsnmr;
                }
                if (tmpPosta != null)
                {
                    newRow1["POSTA"] = tmpPosta;
                }

                // Index 3 skips PERNR, BEGDA and SUBTY, which are always filled, so the row is
                // kept only if some address field or parsed number has a value.
                if (!IsEmptyRow(newRow1, 3))
                {
                    data.Rows.Add(newRow1);
                }

                var newRow2 = data.NewRow();
                newRow2["PERNR"] = osCislo;
                newRow2["BEGDA"] = row["datum_nastupu"];
                newRow2["SUBTY"] = "9002";
                newRow2["STRAS"] = row["pr_ulice"];
                newRow2["PSTLZ"] = row["psc_prech"];
                newRow2["ORT01"] = row["misto_prech"];
                newRow2["ORT02"] = row["posta_prech"];
                newRow2["LAND1"] = row["prech_stat_adr"];
                _GetCisloPopisneAOrientacni(row["pr_cislo"].GetString("", true), out tmpHsnmr, out tmpPosta);
                if (tmpHsnmr != null)
                {
                    newRow2["HSNMR"] = tmpHsnmr;
                }
                if (tmpPosta != null)
                {
                    newRow2["POSTA"] = tmpPosta;
                }

                if (!IsEmptyRow(newRow2, 3))
                {
                    data.Rows.Add(newRow2);
                }
            }

            return data;
        }
        /// <summary>
        /// Splits text such as "12/3" into 12 and 3. Without a slash, e.g. "12", the first part is
        /// 12 and the second stays null because an empty string does not parse. With two or more
        /// slashes, e.g. "1/2/3", the whole text is tried as the first part, fails, and both stay
        /// null. A non-numeric part such as "12a" gives null for that part only.
        /// </summary>
        private void _GetCisloPopisneAOrientacni(string aCislo, out Int64? aCisloPopisne, out Int64? aCisloOrientacni)
        {
            var tmpPopisne = aCislo;
            var tmpOrientacni = "";
            aCisloPopisne = null;
            aCisloOrientacni = null;

            var rozdeleni = aCislo.Split('/');
            if (rozdeleni.Length == 2)
            {
                tmpPopisne = rozdeleni[0];
                tmpOrientacni = rozdeleni[1];
            }

            if (Int64.TryParse(tmpPopisne, out var tmp))
            {
                aCisloPopisne = tmp;
            }
            if (Int64.TryParse(tmpOrientacni, out var tmp2))
            {
                aCisloOrientacni = tmp2;
            }
        }
    }
}
