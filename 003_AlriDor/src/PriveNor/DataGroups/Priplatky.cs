/*
 * Validates rows written to the Priplatky item group, first item by item by name and then across
 * the whole row. The item checks require a code, a relationship number and an amount. They hold
 * the validity dates to month boundaries, check codes against pick lists and reject a negative
 * period. The row check keeps the validity range in order. No key, serial, initial or no-update
 * columns are declared, and supplying initial values is not supported.
 */
using System.Collections.Generic;
using System.Data;

using AlriDor.Data;
using AlriDor.Systemizace;

using AlriDor.PriveNor.Pickslist;
using AlriDor.Extensions;


namespace AlriDor.PriveNor.DataGroups
{
    internal class Priplatky : DataWrite
    {


        #region CONSTRUCTORS 

        public Priplatky(APIType aAPIType) : base(aAPIType)
        {
            // Turns on deletion for this group; every other write flag keeps the value the base
            // class gives it.
            CanBeDelete = true;
        }
        #endregion

        #region PUBLIC PROPERTIES

        public override string ItemGroup => "Priplatky";

        public override List<string> KeyColumns => new List<string>();

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override List<string> NoUpdateColumns => new List<string>();
        #endregion

        #region OVERRIDED METHODS

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            // Always throws; the group declares no initial values, so there is nothing to add.
            throw new System.NotSupportedException();
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "Kod")
            {
                // A missing code is rejected here, before the pick-list lookup on the next step
                // can run.
                if (!aItem.GetValue<short?>().HasValue)
                    throw new ItemException(aItem, "Není zadán kód příplatku.", ErrCode.DataException);

                new Pickslist.Priplatky().CheckValidity(aItem);
            }
            else if (aItem.ItemName == "CisloPom")
            {
                if (!aItem.GetValue<short?>().HasValue)
                    throw new ItemException(aItem, "Není zadáno číslo pracovního poměru.", ErrCode.DataException);
            }
            else if (aItem.ItemName == "Castka")
            {
                if (!aItem.GetValue<decimal?>().HasValue)
                    throw new ItemException(aItem, "Není zadána částka.", ErrCode.DataException);
            }
            else if (aItem.ItemName == "PlatiOd")
            {
                var value = aItem.GetValue<System.DateTime?>();
                // An empty date passes. A filled date must equal its own PrvniDen result, so a
                // value such as the 15th of a month fails while the 1st passes.
                if (value.HasValue && value != value.Value.PrvniDen())
                    throw new ItemException(aItem, "Musí být zadán první den měsíce.", ErrCode.DataException);
            }
            else if (aItem.ItemName == "PlatiDo")
            {
                var value = aItem.GetValue<System.DateTime?>();
                // Same pattern as PlatiOd, but against PosledniDen, so only the last day of a
                // month is accepted.
                if (value.HasValue && value != value.Value.PosledniDen())
                    throw new ItemException(aItem, "Musí být zadán poslední den měsíce.", ErrCode.DataException);
            }
            else if (aItem.ItemName == "DispStr")
            {
                new Pickslist.PracStr().CheckValidity(aItem);
            }
            else if (aItem.ItemName == "Perioda" && aItem.GetValue<short>() < 0)
            {
                throw new ItemException(aItem, "Hodnota nemůže být záporné číslo.", ErrCode.DataException);
            }
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            // Missing dates default to MinValue and MaxValue, so an open start or end never fails
            // the comparison. For example, PlatiOd 1 May with PlatiDo 30 April throws, while
            // PlatiOd 1 May with no PlatiDo passes.
            var platiOd = aRow.GetItemValue<System.DateTime>("PlatiOd", System.DateTime.MinValue);
            var platiDo = aRow.GetItemValue<System.DateTime>("PlatiDo", System.DateTime.MaxValue);
            if (platiOd > platiDo)
                throw new RowException(aRow.RowNumber, "Hodnota položky 'PlatiOd' nemůže být větší než hodnota položky 'PlatiDo'.",ErrCode.DataException);
        }
        #endregion
    }
}
