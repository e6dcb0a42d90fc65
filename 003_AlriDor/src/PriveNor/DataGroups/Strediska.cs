/*
 * Defines the data group for cost centres, keyed by str, a column that updates may not change. New
 * rows start with cerp_castka set to 0. The pobocka value is checked against the Pobocky picklist.
 */
using System.Collections.Generic;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    public class Strediska : DataWrite
    {
        public Strediska(APIType aAPIType) : base(aAPIType)
        {

        }

        public override List<string> InitialValues
        {
            get
            {
                return new List<string>() {"cerp_castka=0" };
            }
        }

        public override string ItemGroup
        {
            get
            {
                return "Strediska";
            }
        }

        public override List<string> KeyColumns
        {
            get
            {
                return new List<string>() { "str" };
            }
        }

        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>() { "str" };
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Only the pobocka column is checked; every other item passes through with no check in
        /// this method.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "pobocka")
            {
                Pobocky cPickSlist = new Pobocky();
                cPickSlist.CheckValidity(aItem);
            }
        }
    }
}
