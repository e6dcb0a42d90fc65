/*
 * Defines two data groups over database tables. CiselnikZakazek is a writable group for rows of
 * cis_zakazky: the base class calls ItemCheck for each item and RowCheck for each whole row before
 * writing. DataProZauctovaniMezd is read-only: GetData builds a three-column DataTable from
 * info_blob rows whose pouziti is 111. It fetches each row's blob with a second query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.PriveNor;
using AlriDor.Data;
using AlriDor.Security;


namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Ciselnik Zakazek
    /// </summary>
    internal class CiselnikZakazek : DataWrite
    {
        public CiselnikZakazek(APIType aAPIType) : base(aAPIType) { }

        public override string ItemGroup => "CiselnikZakazek";

        public override List<String> KeyColumns => new List<string> { "id" };

        /// <summary>
        /// id is both the key and the serial column, so rows are matched on it and its value is not
        /// supplied by the input.
        /// </summary>
        public override List<String> SerialColumns => new List<string> { "id" };

        /// <summary>
        /// New rows start with id_skup set to '-', which is one of the two values the IdSkup check
        /// accepts.
        /// </summary>
        public override List<string> InitialValues => new List<string> { "id_skup='-'" };

        public override List<string> NoUpdateColumns => new List<string> { };

        public override void AddingInitialValue(AlriDor.PriveNor.InputData.DataRow aRow, ref Item aItem)
        {
            throw new NotImplementedException();
        }

        protected override void ItemCheck(AlriDor.PriveNor.InputData.DataRow aRow, Item aItem)
        {
            //pokud je to cislo, nesmi existovat
            if (aItem.ItemName == "Cislo")
            {
                // Counts rows that already use the given number. Apostrophes are doubled so the
                // value stays inside the SQL string literal.
                string sql = "SELECT count(id) FROM cis_zakazky" +
                    " WHERE cislo = '" + aItem.GetValue<string>("")?.Replace("'", "''") + "'";
                if (IsSearchCondition)
                {
                    // With a search condition, the rows it selects are left out of the count, so a
                    // row being updated with its own unchanged number is not seen as a duplicate.
                    sql += " AND id NOT IN (SELECT id FROM cis_zakazky WHERE " + SearchCondition.SQlWhereClauseWithoutParams + ")";
                }
                if (SqlPrikaz.ExecuteScalarInt16(sql, 0) > 0)
                {
                    throw new ItemException(aItem, "Číslo zakázky již existuje.", ErrCode.DataException);
                }
            }
            else if (aItem.ItemName == "IdSkup")
            {
                // IdSkup accepts only "-" or "r".
                List<string> skup = new List<string> { "-", "r" };
                Pickslist.SeznamHodnot seznam = new Pickslist.SeznamHodnot(skup);
                seznam.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "IdProjekt")
            {
                Pickslist.CisProjekty seznam = new Pickslist.CisProjekty();
                seznam.CheckValidity(aItem);
            }
        }

        protected override void RowCheck(AlriDor.PriveNor.InputData.DataRow aRow)
        {
            // A missing dat_od becomes DateTime.MinValue and a missing dat_do becomes
            // DateTime.MaxValue. A row with only one bound therefore always passes; for example, a
            // dat_od with no dat_do is compared to MaxValue.
            DateTime datumOd = AlriDor.Data.GetNullOrData.GetDateTime(aRow.GetItem(ItemGroup, Table, "dat_od", SearchCondition)?.DbValue, DateTime.MinValue);
            DateTime datumDo = AlriDor.Data.GetNullOrData.GetDateTime(aRow.GetItem(ItemGroup, Table, "dat_do", SearchCondition)?.DbValue, DateTime.MaxValue);
            if (datumOd > datumDo)
            {
                throw new RowException(aRow.RowNumber, "DatOd nemůže být větší než DatDo.", ErrCode.DataException);
            }
        }


    }

    class DataProZauctovaniMezd : DataRead
    {
        public DataProZauctovaniMezd(APIType aAPIType) : base(aAPIType) { }
        public override string ItemGroup => "DataProZauctovaniMezd";
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable table = new DataTable();
            table.Columns.Add("DatumOd", typeof(DateTime));
            table.Columns.Add("DatumDo", typeof(DateTime));
            table.Columns.Add("Data", typeof(string));

            string sql = string.Format("SELECT id, datum_od, datum_do FROM info_blob WHERE pouziti = {0}", (short)111  /*zaúčtování mezd*/);
            if(IsSearchCondition)
            {
                // The search condition narrows the pouziti filter with AND rather than replacing
                // it.
                sql += " AND " + SearchCondition.SQLWhereClause;
            }

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while(reader.Read())
                {
                    System.Data.DataRow row = table.NewRow();
                    row["DatumOd"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, "datum_od");
                    row["DatumDo"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, "datum_do");

                    // id is used only to fetch the blob and is not put into the result table.
                    int id = (int)AlriDor.Data.GetNullOrData.GetInt32(reader, "id");
                    // info je typu blob  => jiný přístup
                    ParametryPrikazu param = new ParametryPrikazu
                    {
                        new VelmeZo("id", DbType.Int32, id),
                        new VelmeZo("pouziti", DbType.Int16, (short)111)
                    };
                    // The blob is read by a separate parameterized query for each row that the
                    // open reader returns.
                    byte[] data = SqlPrikaz.ExecuteScalarBlob("SELECT informace FROM info_blob WHERE id = @id AND pouziti = @pouziti", ref param);
                    // A null blob stays null. Any other blob is Base64-encoded so the bytes fit
                    // the string column.
                    string sData = data == null ? null : Convert.ToBase64String(data);
                    row["Data"] = sData;
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }
}
