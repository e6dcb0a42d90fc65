/*
 * Writes activity catalogue entries, keyed by cislo, which cannot be changed once stored.
 * ItemCheck rejects a number already present in cis_cinnosti. It also checks Typ, IdZakazky and
 * KodZeme against their picklists; other items pass unchecked.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;
using DbType = System.Data.DbType;

namespace AlriDor.PriveNor.DataGroups
{
    internal class CiselnikCinnosti : DataWrite
    {
        
        public CiselnikCinnosti(APIType aAPIType) :
          base(aAPIType)
        {
         
        }

        public override string ItemGroup => "CiselnikCinnosti";

        public override List<string> KeyColumns => new List<string> { "cislo" };

        public override List<string> SerialColumns => new List<string>();
       

        public override List<string> InitialValues => new List<string>();

        public override List<string> NoUpdateColumns => new List<string> { "cislo" };

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // The count covers every existing row with this number, so any match rejects the item.
            if (aItem.ItemName == "Cislo")
            {
                string sql = "SELECT count(cislo) FROM cis_cinnosti WHERE cislo = @cislo";
                var parameters = new ParametryPrikazu
                {
                    new VelmeZo("cislo", DbType.String, aItem.GetValue(""))
                };

                int count = SqlPrikaz.ExecuteScalar<int>(sql, ref parameters);
                
                if (count > 0)
                {
                    throw new ItemException(aItem, "Číslo činnosti již existuje.", ErrCode.DataException);
                }
            }
            
            else if (aItem.ItemName == "Typ")
            {
                // Each picklist's CheckValidity validates the item's value against its list.
                OdborneCinnosti ID = new OdborneCinnosti();
                ID.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "IdZakazky")
            {
                CisZakazky ID = new CisZakazky();
                ID.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "KodZeme")
            {
                // Country codes are checked in their three-character form.
                StPrisl ID = new StPrisl(StPrisl.CodeType.ThreeCharacterCode);
                ID.CheckValidity(aItem);
            }

        }
    }
}
