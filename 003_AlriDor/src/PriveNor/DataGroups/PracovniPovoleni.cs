/*
 * Defines the PracovniPovoleni item group for the DataWrite base. It supplies no initial values
 * and fixed column lists: id is both the key and the serial column, and id and os_cislo are listed
 * as columns not to update. ItemCheck validates single items against fixed value lists. The
 * constructor sets CanBeDelete, so this group allows deletion.
 */
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    public class PracovniPovoleni : DataWrite
        // workpass
    {
        #region Constructors

        public PracovniPovoleni(APIType aAPIType)
            : base(aAPIType)
        {
            // Set in the constructor so the flag is in place before any DataWrite processing reads
            // it.
            CanBeDelete = true;
        }
        #endregion Constructors

        #region Properties

        public override System.Collections.Generic.List<System.String> InitialValues
        {
            get
            {
                return new System.Collections.Generic.List<System.String>();
            }
        }

        public override System.String ItemGroup
        {
            get
            {
                return "PracovniPovoleni";
            }
        }
        public override System.Collections.Generic.List<System.String> KeyColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "id" };
            }
        }

        public override System.Collections.Generic.List<string> NoUpdateColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "id", "os_cislo" };
            }
        }

        public override System.Collections.Generic.List<System.String> SerialColumns
        {
            get
            {
                return new System.Collections.Generic.List<System.String>() { "id" };
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Exactly one branch runs per item. pr_pov is matched by DbColumn and the other two by
        /// ItemName, so renaming an input item changes which check applies. Items that match no
        /// branch get no check here.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "pr_pov")
            {
                var check = new SeznamHodnot(new System.Collections.Generic.List<System.String>() { "a", "n" });
                check.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "OpravneniVydal")
            {
                // The item is checked with SeznamHodnot against these fourteen codes, in the form
                // listed.
                var check = new SeznamHodnot(new System.Collections.Generic.List<System.String>() { "HMP", "JMK", "JCK", "HKK", "VYK", "KVK", "LBK", "OLK", "MSK", "PAK", "PMK", "SCK", "ULK", "ZLK" });
                check.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "DruhOpravneni")
            {
                var check = new SeznamHodnot(new System.Collections.Generic.List<System.String>() { "1", "2", "3", "4" });
                check.CheckValidity(aItem);
            }
        }
        #endregion Methods
    }
}
