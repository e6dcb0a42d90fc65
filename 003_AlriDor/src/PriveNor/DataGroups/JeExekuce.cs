/*
 * Reports, for each row of pracovnici, whether the person has a record active today in platby or
 * sk_exekuce with a code taken from matching cis_pojmy names. Stav is "a" when the person appears
 * in that result and "n" otherwise. InitialSettings removes the cached pohl_dbonus parameter, so
 * the Parametr_cti.Get call in GetData does not read that cached value. GetData collects the codes
 * and picks the table with Zakaznik.IsSR. It loads the matching os_cislo values once and then
 * checks each employee against them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.PriveNor.DataGroups
{
    class JeExekuce : DataRead
    {
        public JeExekuce(APIType aAPIType) : base(aAPIType)
        {
            
        }

        public override string ItemGroup => "JeExekuce";

        protected override void InitialSettings()
        {
            // pro jistotu z cache vymaže parametr, jelikž v CacheInfo.AddItemToCache(CacheInfo.ItemType.Parameter, Parametr_cti.cParametr, lHodnota) se neaktualizuje (a je tam aktuální až od příštího přihlášení)
            CacheInfo.RemoveItemFromCache(Parametr_cti.GetItemNameFromCache("pohl_dbonus"));
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DateTime lDnes = DateTime.Today;

            DataTable lVrat = new DataTable(ItemGroup);
            lVrat.Columns.Add("OsCislo", typeof(decimal));
            lVrat.Columns.Add("Stav", typeof(string));

            List<object> lKody = new List<object>();
            List<object> lKodyDbonus = new List<object>();

            // nacti prislusne kody pojmu
            string _lNazevyExekuce = "'Exekuce'";
            if (Zakaznik.IsCurrent("ZENNONIA"))
            {
                _lNazevyExekuce += ", 'Výživné'";
            }
            lKody = SqlPrikaz.ExecuteScalarList<object>("SELECT kod FROM cis_pojmy WHERE kod IS NOT NULL AND nazev IN (" + _lNazevyExekuce + ")", null);


            // ZENNONIA D-Bonus
            string _lNazeDbonus = "";
            if (Zakaznik.IsCurrent("ZENNONIA"))
            {
                _lNazeDbonus = Parametr_cti.Get("pohl_dbonus");
                if (!string.IsNullOrEmpty(_lNazeDbonus))
                {
                    // pohl_dbonus holds comma-separated numeric codes, e.g. "12, 15" becomes the
                    // ints 12 and 15 after trimming. An empty value adds no codes.
                    lKodyDbonus = Array.ConvertAll(_lNazeDbonus.Split(','), x => (object)Int32.Parse(x.Trim())).ToList();
                }
                lKody.AddRange(lKodyDbonus);
            }

            // With no codes at all, an empty table is returned rather than one row per employee
            // marked "n".
            if (lKody.Count == 0)
            {
                return lVrat;
            }

            string lQExek;
            // IsSR selects sk_exekuce; otherwise platby is queried, which also requires
            // prech_castka to be positive or null.
            if (Zakaznik.IsSR() == true)
            {
                // A record counts as active today when dat_od is on or before today, dat_do is
                // today or later or null, mes_castka is positive and zbyv_castka is positive or
                // null.
                lQExek =
                  "SELECT DISTINCT os_cislo " +
                  "FROM sk_exekuce " +
                  "WHERE " +
                    "dat_od <= " + SqlPrikaz.ValueToString(lDnes) + " " +
                    "AND(" +
                      "dat_do >= " + SqlPrikaz.ValueToString(lDnes) + " " +
                      "OR dat_do IS NULL" +
                    ") " +
                    "AND mes_castka > 0 " +
                    "AND(" +
                      "zbyv_castka > 0 " +
                      "OR zbyv_castka IS NULL" +
                    ") " +
                    "AND " + SqlPrikaz.GetINclause("kod", lKody);
            }
            else
            {
                lQExek =
                  "SELECT DISTINCT os_cislo " +
                  "FROM platby " +
                  "WHERE " +
                    "dat_od <= " + SqlPrikaz.ValueToString(lDnes) + " " +
                    "AND(" +
                      "dat_do >= " + SqlPrikaz.ValueToString(lDnes) + " " +
                      "OR dat_do IS NULL" +
                    ") " +
                    "AND mes_castka > 0 " +
                    "AND(" +
                      "zbyv_castka > 0 " +
                      "OR zbyv_castka IS NULL" +
                    ") " +
                    "AND(" +
                      "prech_castka > 0 " +
                      "OR prech_castka IS NULL" +
                    ") " +
                    "AND " + SqlPrikaz.GetINclause("kod", lKody);
            }

            string lQPrac = "SELECT os_cislo FROM pracovnici";

            // The search condition is applied only when every item in it is on os_cislo, because
            // the same WHERE text is appended to both queries. Any other condition is not applied,
            // and every employee is returned.
            if (IsSearchCondition && SearchCondition.ItemList.Count == SearchCondition.GetItems("os_cislo").Count)
            {
                lQExek += " AND " + SearchCondition.SQlWhereClauseWithoutParams;
                lQPrac += " WHERE " + SearchCondition.SQlWhereClauseWithoutParams;
            }

            // Active os_cislo values are loaded once, and each employee is then matched with
            // DataTable.Select, e.g. the filter "os_cislo = 1234".
            DataTable lSqlDatovaTabulka = SqlPrikaz.ExecuteCommand(lQExek);
            using (IDataReader lSqlIDataReader = SqlPrikaz.ExecuteReader(lQPrac))
            {
                while (lSqlIDataReader.Read())
                {
                    DataRow dr = lVrat.NewRow();

                    decimal lOsCislo = (decimal)GetNullOrData.GetDecimal(lSqlIDataReader, "os_cislo");
                    dr["OsCislo"] = lOsCislo;

                    // The default is "n"; it becomes "a" only when at least one active record
                    // matched.
                    string lStav = "n";
                    if (lSqlDatovaTabulka.Select("os_cislo = " + lOsCislo).Length > 0)
                    {
                        lStav = "a";
                    }
                    dr["Stav"] = lStav;

                    lVrat.Rows.Add(dr);
                }
            }

            return lVrat;
        }
    }
}
