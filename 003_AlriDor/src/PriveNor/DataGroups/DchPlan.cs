/*
 * Defines the read-only "DchPlan" data group, which describes planned attendance entries. GetData
 * builds a 16-column DataTable schema and a query that joins each dch_plan row to its code details
 * in dch_kody through P.kod = K.vyr_kod. The caller's search condition is appended to that query
 * with AND, but only when it has no pseudo items.
 */
using AlriDor.Personal;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class DchPlan : DataRead
    {
        #region Privates

        /// <summary>
        /// Keeps the API type given to the constructor, which also passes it on to the base class.
        /// </summary>
        private APIType _APIType;

        #endregion Privates

        public DchPlan(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }

        public override string ItemGroup
        {
            get
            {
                return "DchPlan";
            }
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // The column types set the contract for consumers: OsCislo is decimal, CisloPom and
            // Kod are short, and Doba is a TimeSpan, unlike the DateTime columns around it.
            DataTable dt = new DataTable();

            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("RefId", typeof(int));
            dt.Columns.Add("OsCislo", typeof(decimal));
            dt.Columns.Add("CisloPom", typeof(short));
            dt.Columns.Add("Kod", typeof(short));
            dt.Columns.Add("Cas", typeof(DateTime));
            dt.Columns.Add("Doba", typeof(TimeSpan));
            dt.Columns.Add("CasDo", typeof(DateTime));
            dt.Columns.Add("IdPoz", typeof(int));
            dt.Columns.Add("Uzivatel", typeof(string));
            dt.Columns.Add("CasZmeny", typeof(DateTime));
            dt.Columns.Add("Poznamka", typeof(string));
            dt.Columns.Add("Nazev", typeof(string));
            dt.Columns.Add("Zkratka", typeof(string));
            dt.Columns.Add("BarvaBack", typeof(string));
            dt.Columns.Add("BarvaFore", typeof(string));

            // The join condition is already the WHERE clause, so any extra filter must be added
            // with AND and not with WHERE.
            string cmdText = "select P.id, P.ref_id, P.os_cislo, P.cislo_pom, P.kod, P.cas, P.doba, P.cas_do, P.id_poz, P.uzivatel, P.cas_zmeny, P.poznamka, " +
                             " K.nazev, K.zkratka, K.barva_back, K.barva_fore " +
                             " from dch_plan P, dch_kody K " +
                             " where P.kod=K.vyr_kod ";


            // Pokud je daný Item "pseudo", pak se v SQL nepoužívá
            bool isPseudoItemInSearchCondition = this.SearchCondition.ItemList.Exists(x => x.Pseudo == true);

            // A single pseudo item drops the whole search condition, not just that item, and the
            // query then has only the join condition.
            if (IsSearchCondition && (isPseudoItemInSearchCondition == false))
            {
                cmdText = cmdText + " AND " + this.SearchCondition.SQlWhereClauseWithoutParams;
            }

            using (System.Data.IDataReader sqDr = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (sqDr.Read())
                {
                }

            }

            return dt;
        }


    }

}
