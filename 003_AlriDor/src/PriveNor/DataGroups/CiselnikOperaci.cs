/*
 * Writes operation catalogue entries with a serial id key; only CisloCinnosti is validated,
 * against the activity catalogue.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    internal class CiselnikOperaci : DataWrite
    {

        public CiselnikOperaci(APIType aAPIType) :
          base(aAPIType)
        {

        }

        public override string ItemGroup => "CiselnikOperaci";

        public override List<string> KeyColumns => new List<string> { "id" };

        /// <summary>
        /// The id key is serial, so it is generated on insert.
        /// </summary>
        public override List<string> SerialColumns => new List<string> { "id" };


        public override List<string> InitialValues => new List<string>();

        public override List<string> NoUpdateColumns => new List<string>();

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // Other items are not checked here.
            if (aItem.ItemName == "CisloCinnosti")
            {
               CisCinnosti ID = new CisCinnosti();
               ID.CheckValidity(aItem);
            }
        }
    }
}
