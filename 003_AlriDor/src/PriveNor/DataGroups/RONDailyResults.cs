/*
 * Handles writes to the RONDailyResults group, whose rows can be deleted but not updated, and
 * where one delete may remove more than one row. Before a delete, the search condition is run
 * against chr_podklad to collect the distinct dates it matches. The delete is refused if those
 * dates cover more than one day or fall on a day before the current period. The item check
 * verifies a relationship number against the employee number in the same row.
 */
using System;
using System.Collections.Generic;
using System.Data;

using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Denní výsledky podkladu dochazky
    /// </summary>
    internal class RONDailyResults : DataWrite
    {
        #region CONSTRUCTORS 

        public RONDailyResults(APIType aAPIType) : base(aAPIType)
        {
            CanBeDelete = true;
            CanBeUpdate = false;
            DeleteOnlyOneRow = false;
        }

        #endregion

        #region PUBLIC PROPERTIES

        public override string ItemGroup => "RONDailyResults";

        public override List<string> KeyColumns => new List<string>();

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override List<string> NoUpdateColumns => new List<string>();
        #endregion

        #region OVERRIDED METHODS

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            throw new NotSupportedException();
        }

        protected override void InitialSettings()
        {
            // Drops AktObdobi from the cache at setup, ahead of the period comparison made in
            // DeleteSearchConditionCheck.
            CacheInfo.RemoveItemFromCache("AktObdobi");
        }

        protected override void DeleteSearchConditionCheck(SearchCondition aSearchCondition)
        {
            // GROUP BY datum yields one row per distinct date matched, so the row count is the
            // number of days the delete would touch.
            string cmdText = "SELECT datum FROM chr_podklad WHERE " + aSearchCondition.SQlWhereClauseWithoutParams +
                " GROUP BY datum";

            var parameters = aSearchCondition.CommandParameters;

            DataTable dt = SqlPrikaz.ExecuteCommand(cmdText, ref parameters);

            // Zero matching dates passes both checks, so a delete that matches nothing is not
            // refused here.
            if (dt.Rows.Count > 1)
            {
                throw new Exception("Chybné zadání vyhledávací podmínky. Operací DELETE mohou být smazána data pouze jednoho dne.");

            }
            else if (dt.Rows.Count == 1 &&
                GetNullOrData.GetDateTime(dt.Rows[0]["datum"], DateTime.MinValue) < Globals.AktObdobi)
            {
                // A single date before Globals.AktObdobi is refused. A null date maps to MinValue
                // and is therefore refused as well.
                throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Operací DELETE nemohou být smazána data uzavřeného období.",
                    ErrCode.DataException);
            }
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "CisloPom")
            {
                // A missing CisloPom becomes -1 and a missing OsCislo becomes zero; both are
                // passed with the row to the pick-list check.
                short cislopomNew = aItem.GetValue<short>(-1);
                decimal osCislo = aRow.GetItemValue<decimal>("OsCislo", decimal.Zero);
                new Pickslist.PracovniPomer().CheckValidity(aRow, osCislo, cislopomNew);
            }
        }

        #endregion
    }
}
