/*
 * Builds a two-column table that marks each os_cislo from pracovnici with "a" when platby holds a
 * currently running positive record whose kod is listed in the comma-separated parameter
 * kod_insolvence, and with "n" otherwise. InitialSettings drops that parameter's cache entry
 * before GetData reads it. GetData loads the matching os_cislo values into memory once, then reads
 * pracovnici and looks up each number in that in-memory table.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Funkce;

namespace AlriDor.PriveNor.DataGroups
{
    internal class JeInsolvence : DataRead
    {
        public JeInsolvence(APIType aAPIType) : base(aAPIType)
        { }

        protected override void InitialSettings()
        {
            // Removes the cache entry for kod_insolvence, the parameter that GetData reads.
            CacheInfo.RemoveItemFromCache(Parametr_cti.GetItemNameFromCache("kod_insolvence"));
        }

        public override string ItemGroup
        {
            get { return "JeInsolvence"; }
        }
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable ovGetData = new DataTable(ItemGroup);
            ovGetData.Columns.Add("OsCislo", typeof(decimal));
            ovGetData.Columns.Add("Stav", typeof(string));

            DateTime sysdate = DateTime.Today;
            string rp_KodInsolvence = Parametr_cti.Get("kod_insolvence");

            List<object> rp_Kody = new List<object>();
            // For a parameter value "3, 7", the split and trim give the boxed ints 3 and 7 for the
            // IN clause. A part that is not an integer makes int.Parse throw. An empty parameter
            // returns the empty table and runs no query.
            if (!string.IsNullOrEmpty(rp_KodInsolvence))
                rp_Kody = Array.ConvertAll(rp_KodInsolvence.Split(','), x => (object)int.Parse(x.Trim())).ToList();
            else
                return ovGetData;

            // A payment counts when today falls between dat_od and dat_do, or dat_do is open.
            // mes_castka must be positive, and zbyv_castka and prech_castka must each be positive
            // or null. DISTINCT keeps one row per os_cislo.
            string sqlSrazkyExe = "SELECT DISTINCT os_cislo FROM platby WHERE dat_od <= " + SqlPrikaz.ValueToString(sysdate) + " AND " +
                        "(dat_do >= " + SqlPrikaz.ValueToString(sysdate) + " OR dat_do IS NULL) AND mes_castka > 0 AND " +
                        "(zbyv_castka > 0 OR zbyv_castka IS NULL) AND (prech_castka > 0 OR prech_castka IS NULL) AND " + SqlPrikaz.GetINclause("kod", rp_Kody, true);
            string sqlPracovnici = "SELECT os_cislo FROM pracovnici";

            // The search condition is added to both queries only when every item in it is
            // os_cislo, since the same clause goes into both. Any other condition is left out, and
            // all of pracovnici is returned.
            if (IsSearchCondition && this.SearchCondition.ItemList.Count() == this.SearchCondition.GetItems("os_cislo").Count)
            {
                sqlSrazkyExe = sqlSrazkyExe + " AND " + this.SearchCondition.SQlWhereClauseWithoutParams;
                sqlPracovnici = sqlPracovnici + " WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams;
            }

            DataTable tabSrazkyExe = SqlPrikaz.ExecuteCommand(sqlSrazkyExe);

            using (IDataReader rdrInsolvence = SqlPrikaz.ExecuteReader(sqlPracovnici, null))
            {
                while (rdrInsolvence.Read())
                {
                    DataRow rwGetData = ovGetData.NewRow();
                    decimal OsCislo = GetNullOrData.GetDecimal(rdrInsolvence, "os_cislo", decimal.Zero);
                    rwGetData["OsCislo"] = OsCislo;
                    string stav = "n";
                    // The lookup runs against the DataTable already in memory, so the platby query
                    // runs only once.
                    if (tabSrazkyExe.Select(string.Format("os_cislo = {0}", OsCislo)).Length > 0)
                        stav = "a";
                    rwGetData["Stav"] = stav;
                    ovGetData.Rows.Add(rwGetData);
                }
            }
            return ovGetData;
        }
    }
}
