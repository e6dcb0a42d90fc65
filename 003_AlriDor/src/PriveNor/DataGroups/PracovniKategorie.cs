/*
 * Writes p_kateg records keyed by cis_kat, with NazKat, DruhKat and DruhMzdy required. ItemCheck
 * rejects an existing CisKat, codes outside fixed lists and Sloupec values outside 1-8, and
 * AddingInitialValue derives sloupec_1 from CisKat.
 */
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
    class PracovniKategorie : DataWrite
    {
        public PracovniKategorie(APIType aAPIType) : base(aAPIType) { }

        public override string ItemGroup => "PracovniKategorie";

        public override List<string> KeyColumns { get { return new List<string> { "cis_kat" }; } }

        public override List<string> SerialColumns { get { return new List<string> { }; } }

        public override List<string> InitialValues { get { return new List<string> { "sloupec_1" }; } }

        public override List<string> NoUpdateColumns { get { return new List<string> { "cis_kat" }; } }

        /// <summary>
        /// Sloupec1 takes CisKat when that is at most 8 and 1 otherwise: CisKat 5 gives 5, CisKat
        /// 12 gives 1, and a missing CisKat defaults to 1.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            if (aItem.ItemName == "Sloupec1")
            {
                aItem.DbValue = 1;
                var cisKatGet = aRow.GetItemValue<short>("CisKat", 1, true);
                if (cisKatGet <= 8) 
                {
                    aItem.DbValue = cisKatGet;
                }
                
            }
        }

        public override List<string> MandatoryItems => new List<string> { "NazKat", "DruhKat", "DruhMzdy" };

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if(aItem.ItemName == "CisKat")
            {
                // Any existing row with the same number rejects the item; the value is read as a
                // short, so only a number goes into the query text.
                if (SqlPrikaz.ExecuteScalarInt16("SELECT count(cis_kat) FROM p_kateg" +
                                                 $" WHERE cis_kat = {aItem.GetValue<short>()}", 0) > 0)
                {
                    throw new ItemException(aItem, "Číslo pracovní kategorie již existuje.", ErrCode.DataException);
                }
            }
            else if (aItem.ItemName == "DruhKat")
            {
                // DruhKat must be t, d or o; DruhMzdy below must be j or r.
                SeznamHodnot typ = new SeznamHodnot(new List<string> { "t", "d", "o" });
                typ.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "DruhMzdy")
            {
                SeznamHodnot typ = new SeznamHodnot(new List<string> { "j", "r" });
                typ.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "Sloupec1" || aItem.ItemName == "Sloupec2")
            {
                // Comparisons with a null short? are false, so an empty Sloupec1 or Sloupec2
                // passes, while 0 or 9 is rejected.
                if (aItem.GetValue<short?>() > 8 || aItem.GetValue<short?>() < 1)
                {
                    throw new ItemException(aItem, "Hodnota položky musí být v rozsahu 1-8.", ErrCode.DataException);
                }
            }
        }
    }
}
