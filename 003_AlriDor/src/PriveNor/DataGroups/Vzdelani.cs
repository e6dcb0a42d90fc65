/*
 * Describes the education data group for writing: it has no initial values and no key columns,
 * os_cislo cannot be updated, and id_vzdelani is a serial column. ItemCheck checks obor and stupen
 * values against their pick lists; other columns get no check here.
 */
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    public class Vzdelani : DataWrite
    {
        public Vzdelani(APIType aAPIType) : base(aAPIType)
        {
        }

        public override List<string> InitialValues => new List<string>(); // Žádná

        public override string ItemGroup => "Vzdelani";

        public override List<string> KeyColumns => new List<string>(); // Žádné

        public override List<string> NoUpdateColumns => new List<string>() { "os_cislo" }; // Nemohou se aktualizovat

        public override List<string> SerialColumns => new List<string>() { "id_vzdelani" }; // Ano, použiji v SQL příkazu


        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "obor")
            {
                OborVzdelani lpickList = new OborVzdelani();
                lpickList.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "stupen")
            {
                StupenVzdelani lpickList = new StupenVzdelani();
                lpickList.CheckValidity(aItem);
            }
        }
    }
}
