/*
 * A writable group over the prukazy table, keyed and numbered serially by id, with vazba_osve set
 * to 0 on new rows and os_cislo excluded from updates. ItemCheck checks two columns against value
 * lists: system_pouziti may only be "1", and skupina must pass the SkupinyPrukazu pick list. All
 * other columns pass through ItemCheck without any check.
 */
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    public class PrukazyZamestnanci : DataWrite
    {
        public PrukazyZamestnanci(APIType aAPIType) : base(aAPIType)
        {
            SetTable("prukazy");
        }

        public override string ItemGroup => "PrukazyZamestnanci";

        public override List<string> InitialValues => new List<string>{"vazba_osve=0"};

        public override List<string> KeyColumns => new List<string> { "id" };

        public override List<string> NoUpdateColumns => new List<string>{"os_cislo"};

        public override List<string> SerialColumns => new List<string>{"id"};

        public override List<string> AreNotPseudoItems => new List<string> { "Id", "OsCislo", "CisPrukazu", "NazPrukazu", "Vydal", "DatVydani", "PlatnostDo", "Skupina", "Poznamka", "ChipCode", "SystemPouziti" };

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "system_pouziti")
            {
                // Dle aSeznamHodnot
                SeznamHodnot seznamHodnot = new SeznamHodnot(new List<string>{"1"});
                // Returns right after the check, so a column is validated by at most one list.
                seznamHodnot.CheckValidity(aItem);
                return;
            }
            if (aItem.DbColumn == "skupina")
            {
                SkupinyPrukazu skupinyPrukazuPickslist = new SkupinyPrukazu();
                skupinyPrukazuPickslist.CheckValidity(aItem);
                return;
            }
        }

    }
}
