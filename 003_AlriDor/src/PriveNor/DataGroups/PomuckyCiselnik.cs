/*
 * Maintains the pomucky catalogue keyed by id_pomucky, which an update cannot change. New records
 * start with perioda 9999, min_vyd_mn 1 and amortizace 'a'. ItemCheck requires Perioda and
 * MinVydMn to be positive and limits Vracet to a, n or j.
 */
using System;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Ciselniky;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PomuckyCiselnik : DataWrite
    {
        public PomuckyCiselnik(APIType aAPIType) : base(aAPIType)
        { }
        public override List<string> KeyColumns
        {
            get { return new List<string> { "id_pomucky" }; }
        }

        public override List<string> SerialColumns
        {
            get { return new List<string>(); }
        }

        public override List<string> InitialValues
        {
            get { return new List<string> { "perioda=9999", "min_vyd_mn=1", "amortizace='a'" }; }
        }
        public override string ItemGroup
        {
            get { return "PomuckyCiselnik"; }
        }

        public override List<string> NoUpdateColumns
        {
            get { return new List<string> { "id_pomucky" }; }
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "Perioda")
            {
                // Perioda is read as Int16 with default 9999, so a value that falls back to the
                // default passes.
                if (aItem.GetValue<Int16>(9999) <= 0)
                {
                    throw new ItemException(aItem, "Perioda musí být kladné číslo větší než 0.", ErrCode.DataException);
                }
            }
            else if (aItem.ItemName == "Vracet")
            {
                var SeznamHodnot = new SeznamHodnot(new List<string>() { "a", "n", "j" });
                SeznamHodnot.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "MinVydMn")
            {
                // The default here is 0, so a value that falls back to the default is rejected.
                if (aItem.GetValue<Int16>(0) <= 0)
                {
                    throw new ItemException(aItem, "MinVydMn musí být kladné číslo větší než 0.", ErrCode.DataException);
                }
            }
        }
    }
}
