/*
 * Write-side data group for the "Budovy" item group, keyed by kod_budovy. The key column is also
 * listed as a no-update column. The group has no serial columns and no initial values, and
 * ItemCheck validates three items against picklists.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.DataGroups
{
    public class Budovy : DataWrite
    {
        public Budovy(APIType aAPIType) : base(aAPIType)
        {
        }

        public override String ItemGroup
        {
            get
            {
                return "Budovy";
            }
        }

        public override List<string> KeyColumns
        {
            get
            {
                return new List<string>() { "kod_budovy" };
            }
        }
          
        public override List<String> SerialColumns
        {
            get
            {
                return new List<string>();
            }
        }

        public override List<String> InitialValues
        {
            get
            {
                return new List<string>();
            }
        }

        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>() { "kod_budovy" };
            }
        }

        /// <summary>
        /// Adds nothing, in line with the empty InitialValues list.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        /// <summary>
        /// Checks KodObce against the Obce picklist, OkresLAU against the OkresLAU picklist and
        /// Stat against StPrisl two-character codes. Any other item gets no check here.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "KodObce")
            {
                var lValues = new Pickslist.Obce();
                lValues.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "OkresLAU")
            {
                var lValues = new Pickslist.OkresLAU();
                lValues.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "Stat")
            {
                var lValues = new Pickslist.StPrisl(Pickslist.StPrisl.CodeType.TwoCharacterCode);
                lValues.CheckValidity(aItem);
            }
        }
    }
}
