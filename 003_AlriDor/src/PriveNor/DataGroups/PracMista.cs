/*
 * Describes the PracovniMista write group. Rows are keyed by id_pracmist and cis_pracmist,
 * id_pracmist is serial and cannot be updated, and the only item check validates id_podniku
 * against the Podniky pick list.
 */
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Personal;
using System.Collections.Generic;

namespace AlriDor.PriveNor.DataGroups
{
    public class PracMista : DataWrite
    {
        public PracMista(APIType aAPIType) : base(aAPIType)
        {
           
        }

        public override List<string> InitialValues => new List<string>();
        public override string ItemGroup => "PracovniMista";
        public override List<string> KeyColumns => new List<string> { "id_pracmist", "cis_pracmist" };
        public override List<string> NoUpdateColumns => new List<string> { "id_pracmist" };
        public override List<string> SerialColumns => new List<string> { "id_pracmist" };

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // Every other item is accepted here without checking.
            if (aItem.DbColumn == "id_podniku")
            {
                AlriDor.PriveNor.Pickslist.Podniky pklPlohy = new AlriDor.PriveNor.Pickslist.Podniky();
                pklPlohy.CheckValidity(aItem);
            }
        }


    }
}
