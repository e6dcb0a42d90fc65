/*
 * Flattens the answer options of every typ 2 bulletin record into the "AnketyOdpovedi" table. For
 * each record it calls AnketyOtazky.GetOtazkyId, which reads and deserializes the JSON body and
 * assigns derived ids to questions and answers. It then writes one row per answer, carrying the
 * poll id, the question id and the trimmed type. No search condition is added to the SQL.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.InfoBlob;
using Newtonsoft.Json;

namespace AlriDor.PriveNor.DataGroups
{
    class AnketyOdpovedi : DataRead
    {
        public AnketyOdpovedi(APIType aAPIType) : base(aAPIType)
        {
        }

        public override string ItemGroup
        {
            get
            {
                return "AnketyOdpovedi";
            }
        }

        protected override DataTable GetData(Boolean aIgnoreSQLSearchCondition = false)
        {
            DataTable lReturn = new DataTable("AnketyOdpovedi");

            lReturn.Columns.Add("Id", typeof(Int32));
            lReturn.Columns.Add("IdAnkety", typeof(Int32));
            lReturn.Columns.Add("IdOtazky", typeof(Int32));
            lReturn.Columns.Add("Nazev", typeof(String));
            lReturn.Columns.Add("Typ", typeof(String));

            String sqlPrikaz;

            sqlPrikaz = @"SELECT id, id_telo FROM bulletin WHERE typ = 2";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlPrikaz))
            {
                while (reader.Read())
                {
                    Int32 lId = GetNullOrData.GetInt32(reader, "id", 0);
                    Int32? lIdTelo = GetNullOrData.GetInt32(reader, "id_telo");

                    var lOtazky = DataGroups.AnketyOtazky.GetOtazkyId(lId, lIdTelo);
                    foreach (var l in lOtazky.Otazky)
                    {
                        foreach (var o in l.Odpovedi)
                        {
                            DataRow lRow = lReturn.NewRow();
                            // Answer ids come from AnketyOtazky.GetId with a counter that runs
                            // across all questions of the poll, so the answers of poll 5 are
                            // numbered 5001, 5002, 5003 and so on.
                            lRow["Id"] = o.Id;
                            lRow["IdAnkety"] = lId;
                            lRow["IdOtazky"] = l.Id;
                            lRow["Nazev"] = o.Nazev;
                            lRow["Typ"] = _GetTyp(o.Typ);

                            lReturn.Rows.Add(lRow);
                        }
                    }
                }
            }
            return lReturn;
        }

        /// <summary>
        /// Strips surrounding whitespace from the answer type; null stays null.
        /// </summary>
        private string _GetTyp(String aTyp)
        {
            string lReturn = aTyp?.Trim();

            return lReturn;
        }
    }
}
