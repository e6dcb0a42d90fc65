/*
 * Lists poll questions as rows of the "AnketyOtazky" table and holds static helpers, shared with
 * AnketyOdpovedi, that turn a poll's JSON body into a numbered Anketa. GetData reads typ 2
 * bulletin records, pushes an id_ankety-only search condition into the SQL, calls GetOtazkyId for
 * each record and emits one row per question. Ids are derived by GetId from the poll id and a
 * position. Questions are numbered per poll, and answers by a counter running across the poll's
 * questions. GetOtazkyId(int) and GetOtazky wrap the same numbering for one poll or for all polls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.InfoBlob;
using Newtonsoft.Json;

namespace AlriDor.PriveNor.DataGroups
{
    class AnketyOtazky : DataRead
    {
        public AnketyOtazky(APIType aAPIType) : base(aAPIType)
        {
        }

        public override string ItemGroup
        {
            get
            {
                return "AnketyOtazky";
            }
        }

        protected override DataTable GetData(Boolean aIgnoreSQLSearchCondition = false)
        {
            DataTable lReturn = new DataTable("AnketyOtazky");

            lReturn.Columns.Add("Id", typeof(Int32));
            lReturn.Columns.Add("IdAnkety", typeof(Int32));
            lReturn.Columns.Add("Nazev", typeof(String));
            lReturn.Columns.Add("Povinne", typeof(String));
            
            String sqlPrikaz;

            sqlPrikaz = @"SELECT id, id_telo FROM bulletin WHERE typ = 2";

            // The filter goes into the SQL only when every search item is on id_ankety. The clause
            // text is then reused with each "id_ankety" replaced by the bulletin column "id". With
            // any other item present, all polls are read here.
            if (IsSearchCondition)
            {
                if (SearchCondition.ItemList.Count() == SearchCondition.GetItems("id_ankety").Count)
                {
                    sqlPrikaz += " AND " + SearchCondition.SQlWhereClauseWithoutParams.Replace("id_ankety", "id");
                }
            }

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlPrikaz))
            {
                while (reader.Read())
                {
                    Int32 lId = GetNullOrData.GetInt32(reader, "id", 0);
                    Int32? lIdTelo = GetNullOrData.GetInt32(reader, "id_telo");

                    // Each poll's JSON body is read and numbered, and each of its questions
                    // becomes a row with the poll id attached.
                    var lOtazky = GetOtazkyId(lId, lIdTelo);
                    foreach (var l in lOtazky.Otazky)
                    {
                        DataRow lRow = lReturn.NewRow();
                        lRow["IdAnkety"] = lId;
                        lRow["Id"] = l.Id;
                        lRow["Nazev"] = l.Nazev;
                        // The bool is stored as the text "a" or "n".
                        lRow["Povinne"] = l.Povinny ? "a" : "n";

                        lReturn.Rows.Add(lRow);
                    }
                }
            }
            return lReturn;
        }

        /// <summary>
        /// Maps a zero-based position within a poll to aIdAnkety * 1000 + aIndex + 1; for example,
        /// poll 7 index 0 gives 7001 and index 2 gives 7003. Ids stay apart between polls only
        /// while aIndex is below 1000: poll 7 index 1000 gives 8001, the same as poll 8 index 0.
        /// </summary>
        public static int GetId(int aIdAnkety, int aIndex)
        {
            return aIdAnkety * 1000 + aIndex + 1;
        }

        /// <summary>
        /// Reads a poll's JSON body blob and returns the deserialized Anketa. It returns null when
        /// aIdJson is null, when the blob string is null or when the JSON deserializes to null. Ids
        /// are written into the returned objects in place.
        /// </summary>
        public static Ankety.Anketa GetOtazkyId(int aIdAnkety, Int32? aIdJson)
        {
            Ankety.Anketa lReturn = null;
            var lReturnList = new List<Ankety.Otazka>();

            string lString = aIdJson == null ? null : InfoBlob.InfoBlob.ReadString(aIdJson.Value);

            if (lString != null)
            {
                lReturn = JsonConvert.DeserializeObject<Ankety.Anketa>(lString);
                if (lReturn != null)
                {
                    if (lReturn.Otazky?.Count() > 0)
                    {
                        lReturnList = lReturn.Otazky;
                        // Questions are numbered by their own index i, but answers by j, which
                        // keeps counting across questions. With two answers on question 0 and one
                        // on question 1, poll 5 gets question ids 5001 and 5002 and answer ids
                        // 5001, 5002 and 5003.
                        var j = 0;
                        for (int i = 0; i < lReturnList.Count(); i++)
                        {
                            lReturnList[i].Id = GetId(aIdAnkety, i);
                            for (int h = 0; h < lReturnList[i].Odpovedi.Count(); h++)
                            {
                                lReturnList[i].Odpovedi[h].Id = GetId(aIdAnkety, j);
                                j++;
                            }
                        }
                    }
                }
            }
            return lReturn;
        }

        public static Ankety.Anketa GetOtazkyId(int aIdAnkety)
        {
            // Fetches the body blob id of one poll by its id, then numbers that poll through the
            // overload above.
            var lIdTelo = SqlPrikaz.ExecuteScalarInt32(@"SELECT id_telo FROM bulletin WHERE typ = 2" + $" AND id = {aIdAnkety}");
            var lReturn = GetOtazkyId(aIdAnkety, lIdTelo);

            return lReturn;
        }

        /// <summary>
        /// Collects the numbered questions of every typ 2 poll into one list, skipping polls whose
        /// body is missing or has no questions.
        /// </summary>
        public static List<Ankety.Otazka> GetOtazky()
        {
            var lReturn = new List<Ankety.Otazka>();

            using (IDataReader reader = SqlPrikaz.ExecuteReader(@"SELECT id, id_telo FROM bulletin WHERE typ = 2"))
            {
                while (reader.Read())
                {
                    Int32 lId = GetNullOrData.GetInt32(reader, "id", 0);
                    Int32? lIdTelo = GetNullOrData.GetInt32(reader, "id_telo");

                    var lAnketa = GetOtazkyId(lId, lIdTelo);
                    if (lAnketa?.Otazky?.Count > 0)
                    {
                        lReturn.AddRange(lAnketa.Otazky);
                    }
                }
            }
            return lReturn;
        }
    }
}
