/*
 * Validates writes to the SluzCestyCiselnikDruhDopravy group, which is keyed by kod and keeps kod
 * out of updates. Three items are held to fixed value lists, and every other item passes unchecked
 * here. Supplying initial values is not supported.
 */
using System.Collections.Generic;
using System.Data;

using AlriDor.PriveNor.Pickslist;


namespace AlriDor.PriveNor.DataGroups
{
    internal class SluzCestyCiselnikDruhDopravy : DataWrite
    {


        #region CONSTRUCTORS 

        public SluzCestyCiselnikDruhDopravy(APIType aAPIType) : base(aAPIType)
        {
        }
        #endregion

        #region PUBLIC PROPERTIES

        public override string ItemGroup => "SluzCestyCiselnikDruhDopravy";

        /// <summary>
        /// kod is both the key and the only no-update column, so it identifies a row but is not
        /// part of the updated values.
        /// </summary>
        public override List<string> KeyColumns => new List<string> { "kod" };

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override List<string> NoUpdateColumns => new List<string> { "kod" };
        #endregion

        #region OVERRIDED METHODS

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            throw new System.NotSupportedException();
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "Kategorie")
            {
                // Kategorie accepts six letters, VyberVozu three and KmPov two.
                // SeznamHodnot.CheckValidity rejects any value outside the list given for that
                // item.
                new SeznamHodnot(new List<string> { "S", "K", "L", "P", "O", "N" }).CheckValidity(aItem);
            }
            else if (aItem.ItemName == "VyberVozu")
            {
                new SeznamHodnot(new List<string> { "n", "a", "r" }).CheckValidity(aItem);
            }
            else if (aItem.ItemName == "KmPov")
            {
                new SeznamHodnot(new List<string> { "n", "a" }).CheckValidity(aItem);
            }
        }
        #endregion
    }
}
