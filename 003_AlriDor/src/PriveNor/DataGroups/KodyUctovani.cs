/*
 * Maintains accounting codes keyed by kod_uc and id_podniku; an update cannot change either
 * column, and KodUc is mandatory. ItemCheck rejects a KodUc that already exists in kody_uc for the
 * same IdPodniku, or for any company when the row has none. It also checks IdPodniku against the
 * Podniky pick list.
 */
using System;
using System.Collections.Generic;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    internal class KodyUctovani : DataWrite
    {
        public KodyUctovani(APIType aAPIType) : base(aAPIType)
        { }

        public override string ItemGroup
        {
            get { return "KodyUctovani"; }
        }
        public override List<string> KeyColumns
        {
            get { return new List<string> { "kod_uc", "id_podniku" }; }
        }

        public override List<string> SerialColumns
        {
            get { return new List<string>(); }
        }

        public override List<string> InitialValues
        {
            get { return new List<string>(); }
        }

        public override List<string> NoUpdateColumns
        {
            get { return new List<string> { "kod_uc", "id_podniku" }; }
        }

        public override List<string> MandatoryItems
        {
            get { return new List<string>() { "KodUc" }; }
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "KodUc")
            {
                // IdPodniku comes from the same input row. The duplicate test therefore covers one
                // company when it is given and all companies when it is not.
                int? IdPodniku = aRow.GetItemValue<int?>("IdPodniku", null);
                // The code is read as Int16 with 0 as the default and written directly into the
                // query text.
                string sqlKodUcExists = "SELECT count(kod_uc) FROM kody_uc" +
                    @" WHERE kod_uc = " + aItem.GetValue<Int16>(0);
                if (IdPodniku.HasValue)
                    sqlKodUcExists += string.Format(" AND id_podniku = {0}", IdPodniku.Value);
                // With a search condition, codes of the records it matches are excluded, so an
                // update that keeps a record's own code is not counted as a duplicate. Example:
                // when kod_uc 5 is updated to 5, the only match is that record, NOT IN removes it,
                // and the count is 0.
                if (IsSearchCondition)
                    sqlKodUcExists = sqlKodUcExists + " AND kod_uc NOT IN (SELECT kod_uc FROM kody_uc WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams + ")";

                if (SqlPrikaz.ExecuteScalarInt16(sqlKodUcExists) > 0)
                {
                    if (IdPodniku.HasValue)
                    {
                        throw new ItemException(aItem, String.Format("Kód účtování '{0}' pro podnik '{1}' již existuje.", aItem.DbValue, IdPodniku.Value), ErrCode.DataException);
                    }
                    else
                    {
                        throw new ItemException(aItem, String.Format("Kód účtování '{0}' již existuje.", aItem.DbValue), ErrCode.DataException);
                    }
                }
            }
            else if (aItem.ItemName == "IdPodniku")
            {
                var Podniky = new Pickslist.Podniky();
                Podniky.CheckValidity(aItem);
            }
        }
    }
}
