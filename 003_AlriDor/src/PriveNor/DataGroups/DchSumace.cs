/*
 * Write side of the "ZpracovanaDochazka" data group, which works on the dch_sumace table. Delete
 * is allowed, update is not, and one delete may remove several rows. RowCheck rejects rows whose
 * code is missing and requires dates or day and hour amounts depending on the code's numeric
 * range. DeleteSearchConditionCheck allows a delete only when all matching rows share one datum,
 * and that datum is not earlier than Globals.AktObdobi.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.PriveNor.DataGroups
{
    class DchSumace : DataWrite
    {
        public DchSumace(APIType aAPIType) : base(aAPIType)
        {
            // With CanBeUpdate false, rows can only be added or deleted. DeleteOnlyOneRow false
            // lets one search condition remove many rows.
            CanBeDelete = true;
            CanBeUpdate = false;
            DeleteOnlyOneRow = false;
        }

        public override List<string> InitialValues
        {
            get
            {
                return new List<string>() { };
            }
        }

        public override string ItemGroup
        {
            get
            {
                return "ZpracovanaDochazka";
            }
        }
        /// <summary>
        /// The key has eleven columns, so two rows count as the same record only if every one of
        /// these values matches.
        /// </summary>
        public override List<string> KeyColumns
        {
            get
            {
                return new List<string>()
                    {
                        "os_cislo",
                        "cislo_pom",
                        "prac_str",
                        "kod",
                        "castka",
                        "dat_od",
                        "dat_do",
                        "dny",
                        "hodiny",
                        "smena",
                        "datum"
                    };
            }
        }
        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>()
                    {
                        "os_cislo", "cislo_pom" //ukazatele do k_zam, nejde updatovat
                    };
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new List<string>()
                    {
                    };
            }
        }

        /// <summary>
        /// No initial values, serial columns or per-item checks apply, so all row-level validation
        /// happens in RowCheck.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {

        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            base.RowCheck(aRow);
            // -1 marks a code that could not be read, so a row whose kod resolves to -1 is
            // rejected before any other check.
            int kod = GetNullOrData.GetInt32(aRow.GetItemByDbColumn("kod", true)?.DbValue, -1);

            if (kod == -1)
            {
                throw new RowException(aRow.RowNumber, "Údaj 'kód' musí být vyplněn.", ErrCode.DataException);
            }

            DateTime? dtOd = GetNullOrData.GetDateTime(aRow.GetItemByDbColumn("dat_od", true)?.DbValue);
            DateTime? dtDo = GetNullOrData.GetDateTime(aRow.GetItemByDbColumn("dat_do", true)?.DbValue);
            decimal? dny = GetNullOrData.GetDecimal(aRow.GetItemByDbColumn("dny", true)?.DbValue);
            decimal? hodiny = GetNullOrData.GetDecimal(aRow.GetItemByDbColumn("hodiny", true)?.DbValue);

            // The ranges are inclusive. For example, kod 520 is an absence and needs both dates
            // plus dny and hodiny. kod 150 needs only dny and hodiny. kod 250 passes these checks
            // even with all four fields empty.
            bool isAbsence = IsAbsence(kod);
            bool isPriplatek = IsPriplatky(kod);

            //pro kód nepřítomnosti musí být vyplněno datum od a do
            if (isAbsence)
            {
                if (!dtOd.HasValue || !dtDo.HasValue)
                {
                    throw new RowException(aRow.RowNumber, "Pro kód typu 'Nepřítomnosti' musí být vyplněno 'datum od' a 'datum do'.", ErrCode.DataException);
                }
            }

            //pro kód nepřítomnosti a přídavku musí být vyplněny dny + hodiny
            if (isAbsence)
            {
                if (!dny.HasValue || !hodiny.HasValue)
                {
                    throw new RowException(aRow.RowNumber, "Pro kód typu 'Nepřítomnosti' musí být vyplněny 'dny' a 'hodiny'.", ErrCode.DataException);
                }
            }

            // Codes 100 to 169 need both day and hour amounts. Dates are not required for them.
            // For example, kod 120 with dny 1 and no hodiny is rejected.
            if (kod >= 100 && kod <= 169)
            {
                if (!dny.HasValue || !hodiny.HasValue)
                {
                    throw new RowException(aRow.RowNumber, "Pro kód typu 'Základní mzdy' musí být vyplněny 'dny' a 'hodiny'.", ErrCode.DataException);
                }
            }
        }

        protected override void DeleteSearchConditionItemCheck(Item aItem)
        {

        }

        protected override void DeleteSearchConditionCheck(SearchCondition aSearchCondition)
        {
            // Removes the cached AktObdobi entry before the period comparison below.
            AlriDor.Data.CacheInfo.RemoveItemFromCache("AktObdobi");
            // Grouping by datum gives one result row per distinct period among the rows the
            // condition would delete. No rows passes, two or more rows fails, and exactly one row
            // is then checked against the current period.
            string sql = "SELECT datum FROM " + "dch_sumace" + " WHERE " + aSearchCondition.SQlWhereClauseWithoutParams + " GROUP BY datum";
            ParametryPrikazu param = aSearchCondition.CommandParameters;
            DataTable dt = SqlPrikaz.ExecuteCommand(sql, ref param);
            if (dt.Rows.Count > 1)
            {
                // This rule throws a plain Exception, unlike the closed-period rule below, which
                // throws a DataException tagged with the item group.
                throw new Exception("Chybné zadání vyhledávací podmínky. Operací DELETE mohou být smazána data pouze jednoho období.");
            }
            if (dt.Rows.Count == 1)
            {
                // If the DateTime.MinValue fallback is used, it is earlier than any real period,
                // so such a row is treated as belonging to a closed period.
                DateTime aktobdobi = GetNullOrData.GetDateTime(dt.Rows[0]["datum"], DateTime.MinValue);
                if (aktobdobi < Globals.AktObdobi)
                {
                    throw new DataException(this.ItemGroup, "Chybné zadání vyhledávací podmínky. Operací DELETE nemohou být smazána data uzavřeného období.", ErrCode.DataException);
                }
            }
        }
        private bool IsAbsence(int aKod) => aKod >= 500 && aKod <= 599;
        private bool IsPriplatky(int aKod) => (aKod >= 200 && aKod <= 299) || (aKod >= 2800 && aKod <= 2900);

    }
}
