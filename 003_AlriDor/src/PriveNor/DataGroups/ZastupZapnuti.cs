/*
 * Exposes switched-on substitutions stored in prtl_zastup. Reading is limited to rows with indik 2
 * or 3. An insert switches a substitution on through Prtl_zastup.InsertZapnuti and returns the new
 * id and cas_od. A delete ends the substitution active at that moment through UkoncitZapnuti.
 * Update is turned off. RowCheck requires both Zastupce and Zastupovany for insert and delete, and
 * InsertData relies on this when it reads their Value without checking.
 */
using System;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.PriveNor.DataGroups
{
    public class ZastupZapnuti : DataWrite
    {
        private readonly APIType _APIType;

        public ZastupZapnuti(APIType aAPIType) : base(aAPIType)
        {
            SetTable(@"prtl_zastup");
            this._APIType = aAPIType;

            this.CanBeDelete = true;
            this.CanBeUpdate = false;
        }

        public override List<string> KeyColumns => new List<string>();

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override string ItemGroup => "ZastupZapnuti";

        public override List<string> NoUpdateColumns => new List<string>();

        protected override void PreGetData()
        {
            foreach (AlriDor.PriveNor.Item item in this.ReadItems)
            {
                item.Pseudo = false;
            }

            // The row filter is added as an SQL condition on every read, so other indik values
            // never appear in the result.
            this.Options.AddSQLCondition("indik IN ('2', '3')");
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            decimal? zastupce = aRow.GetItemValue<decimal?>("Zastupce", null);
            decimal? zastupovany = aRow.GetItemValue<decimal?>("Zastupovany", null);

            if (this.Operation == OperationType.Insert)
            {
                if (!zastupce.HasValue || !zastupovany.HasValue)
                {
                    throw new RowException(aRow.RowNumber,
                        "Při vkládání záznamu (zapínání zástupu) musí být vyplněny údaje 'Zastupovany' a 'Zastupce'.", ErrCode.DataException);
                }
            }
            else if (this.Operation == OperationType.Delete)
            {
                if (!zastupce.HasValue || !zastupovany.HasValue)
                {
                    throw new RowException(aRow.RowNumber,
                        "Při mazání záznamu (vypínání zástupu) musí být vyplněny údaje 'Zastupovany' a 'Zastupce'.", ErrCode.DataException);
                }
            }

        }

        protected override int InsertData(InputData.DataRow aRow)
        {
            int done = 0;

            decimal? zastupce = aRow.GetItemValue<decimal?>("Zastupce", null);
            decimal? zastupovany = aRow.GetItemValue<decimal?>("Zastupovany", null);
            // The row counts as done (1) only when InsertZapnuti reports success; otherwise
            // nothing is added to the row and 0 is returned.
            if (AlriDor.Pozadavky.Prtl_zastup.InsertZapnuti(zastupovany.Value, zastupce.Value, out int? zapnuti_indik, out long? idRelace))
            {
                done = 1;

                //Vratit ID novy zaznam
                DataParser lDP = new DataParser(this._APIType, this.AreNotPseudoItems);
                // The new relation id is turned into an Id item by a DataParser and appended to
                // the input row, so the caller can see the key of the created record.
                Item item = lDP.GetItemByItemName(this.ItemGroup, "Id", idRelace, aRow.RowNumber);
                aRow.Items.Add(item);
                // CasOd is refreshed from the database only when the caller already sent it, so
                // the row shows the start time stored by the insert.
                Item cas_od = aRow.GetItem("CasOd", true);
                if (cas_od != null)
                {
                    string dbval = SqlPrikaz.ExecuteScalarString(String.Format("SELECT cas_od FROM prtl_zastup WHERE id = {0}", idRelace));
                    if (dbval != null)
                    {
                        cas_od.DbValue = dbval;
                    }
                }
            }

            return done;
        }



        protected override int DeleteData(SearchCondition aSearchCondition)
        {
            int done = 0;
            // One timestamp is used both to find the substitution active now and as its end time,
            // so the row that is matched and the row that is ended agree.
            DateTime d = DateTime.Now;
            string dStr = d.ToString17();
            using (System.Data.IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(@"SELECT zastupovany, zastupce FROM prtl_zastup WHERE " +
                this.SearchCondition.SQlWhereClauseWithoutParams + " AND indik = '2' AND cas_od <= '" + dStr +
                "' AND (cas_do >= '" + dStr + "' OR cas_do IS NULL)"))
            {
                // Only the first active match is ended, so the result is 1 or 0 even when the
                // condition matches several rows.
                if (dr.Read())
                {
                    decimal zastupovany = AlriDor.Data.GetNullOrData.GetDecimal(dr, "zastupovany", decimal.Zero);
                    decimal zastupce = AlriDor.Data.GetNullOrData.GetDecimal(dr, "zastupce", decimal.Zero);
                    AlriDor.Pozadavky.Prtl_zastup.UkoncitZapnuti(zastupovany, zastupce, d);
                    done = 1;
                }
            }
            return done;
        }
    }
}
