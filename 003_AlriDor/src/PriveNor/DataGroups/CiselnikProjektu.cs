/*
 * Writes project catalogue entries with a serial id key. New rows get default values for phase,
 * start date and, for certain customers or an active setting, the European flag. Project numbers
 * must be unique among rows not targeted by the request's search condition. RowCheck then requires
 * the validity start not to be after the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.PriveNor.DataGroups;
using AlriDor.PriveNor.Pickslist;
using DbType = System.Data.DbType;

namespace AlriDor.PriveNor.DataGroups
{
    internal class CiselnikProjektu : DataWrite
    {
        
        public CiselnikProjektu(APIType aAPIType) :
          base(aAPIType)
        {
         
        }

        public override string ItemGroup => "CiselnikProjektu";

        public override List<string> KeyColumns => new List<string> { "id" };

        public override List<string> SerialColumns => new List<string> { "id" };
       

        /// <summary>
        /// The list is rebuilt on each read, so the customer checks are evaluated every time.
        /// </summary>
        public override List<string> InitialValues
        {
            get
            {
                List<string> initialValues = new List<string> { "faze='p'" };

                // The fixed start date is formatted by SqlPrikaz.ValueToString into a form that
                // can be inserted directly into the SQL text.
                string date = SqlPrikaz.ValueToString(new DateTime(2000, 1, 1));
                initialValues.Add($"plati_od={date}");

                // prizn_evropa defaults to 'a' only for the customer codes listed, or when the
                // HROMADAK_PO_POMERECH setting is active.
                if (Zakaznik.IsCurrent("KRAJ_DRANEDOR") || Zakaznik.IsCurrent("MELRETIA") ||
                    Zakaznik.IsCurrent("KU ELNEDEX") || Zakaznik.IsCurrent("MESTO_TELTENOR") ||
                    Zakaznik.IsCurrent("MESTO DORVETRO") || Globals.RAActive("HROMADAK_PO_POMERECH"))
                {
                    initialValues.Add("prizn_evropa='a'");
                }

                return initialValues;
            }
        }

        public override List<string> NoUpdateColumns => new List<string>();

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "Cislo")
            {
                string sql = "SELECT count(id) FROM cis_projekty WHERE cislo = @cislo";
                // With a search condition (an update), the rows it selects are excluded, so a
                // project keeping its own number does not collide with itself.
                if(this.IsSearchCondition)
                    sql += " AND id NOT IN (SELECT id FROM cis_projekty WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams + ")";

                var parameters = new ParametryPrikazu
                {
                    new VelmeZo("cislo", DbType.String, aItem.GetValue(""))
                };

                int count = SqlPrikaz.ExecuteScalar<int>(sql, ref parameters);
                
                if (count > 0)
                {
                    throw new ItemException(aItem, "Číslo projektu již existuje.", ErrCode.DataException);
                }
            }
            else if (aItem.ItemName == "PracStr")
            {
                PracStr ID = new PracStr();
                ID.CheckValidity(aItem);
            }
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            // A missing start counts as DateTime.MinValue and a missing end as DateTime.MaxValue,
            // so a row with only one date always passes; only a start after the end is rejected.
            DateTime platiOd = GetNullOrData.GetDateTime(aRow.GetItem(this.ItemGroup, this.Table, "plati_od", SearchCondition)?.DbValue, DateTime.MinValue);
            DateTime platiDo = GetNullOrData.GetDateTime(aRow.GetItem(this.ItemGroup, this.Table, "plati_do", SearchCondition)?.DbValue, DateTime.MaxValue);

            if (platiOd > platiDo)
            {
                throw new RowException(aRow.RowNumber, "PlatiOd nemůže být větší než PlatiDo.", ErrCode.DataException);
            }
        }
    }
}
