/*
 * Builds the bank group from the cached employee table. For each employee it queries payment
 * records with code 941 that are valid today and writes one row from the first record returned.
 * The country comes from a subquery that matches the payment's bank code against c_pole1 of
 * persons typed 'ba' in the employee's company. Employees without such a payment produce no row.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    public class Banka : ExportData
    {
        public Banka(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName)
        {
        }

        public override Int16 CisloSkupiny
        {
            get { return 11; }
        }

        public override String NazevSkupiny
        {
            get { return "Banka"; }
        }

        public override DataTable GetData()
        {
            var data = new DataTable(NazevSkupiny);
            data.Columns.Add("PERNR", typeof(Decimal));
            data.Columns.Add("LAND1", typeof(string));
            data.Columns.Add("BANKL", typeof(string));
            data.Columns.Add("BANKN", typeof(string));
            data.Columns.Add("IBAN", typeof(string));
            data.Columns.Add("PSKTO", typeof(string));
            data.Columns.Add("ESRNR", typeof(string));
            data.Columns.Add("ESRRE", typeof(string));

            foreach (DataRow row in GetSpolecnaDataZam().Rows)
            {
                var osCislo = row["os_cislo"].GetDecimal();
                var query = "SELECT p.os_cislo, z.id_podniku, p.cislo_banky, p.cislo_platby, p.iban, p.var_symb, p.konst_symb, p.spec_symb, " +
                    "(SELECT o.stat from osoby o, osoby_typ t WHERE o.id_osoby = t.id_osoby AND t.typ = 'ba' AND o.id_podniku = z.id_podniku AND p.cislo_banky = t.c_pole1) AS stat " +
                    "FROM platby p INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo WHERE p.kod = 941" + String.Format(" AND z.os_cislo = {0}", osCislo) +
                    " AND(p.dat_od <= " + DateTime.Today.ValueToString() + " OR p.dat_od IS NULL) " +
                    "AND(p.dat_do >= " + DateTime.Today.ValueToString() + " OR p.dat_do IS NULL)";

                var dt = SqlPrikaz.ExecuteCommand(query);

                if (dt.Rows.Count == 0)
                {
                    continue;
                }

                // Only dt.Rows[0] is used, so any further valid payments are ignored; the query
                // has no ORDER BY, so which record comes first is left to the database.
                var newRow = data.NewRow();
                newRow["PERNR"] = osCislo;
                // stat is NULL, and so DBNull here, when the subquery finds no matching bank
                // entry.
                newRow["LAND1"] = dt.Rows[0]["stat"];
                newRow["BANKL"] = dt.Rows[0]["cislo_banky"];
                newRow["BANKN"] = dt.Rows[0]["cislo_platby"];
                newRow["IBAN"] = dt.Rows[0]["iban"];
                // The variable, constant and specific symbols go, in that order, to PSKTO, ESRNR
                // and ESRRE.
                newRow["PSKTO"] = dt.Rows[0]["var_symb"];
                newRow["ESRNR"] = dt.Rows[0]["konst_symb"];
                newRow["ESRRE"] = dt.Rows[0]["spec_symb"];

                data.Rows.Add(newRow);
            }

            return data;
        }
    }
}
