/*
 * Builds the table of the "Ankety" item group from bulletin records with typ 2, one row per
 * record. Plain columns come straight from the reader. The image blob and the JSON body are read
 * per row only when the caller requests the image, text or anonymity items as input data or
 * filters on them. The image becomes Base64 text plus an upper-case extension. The JSON body is
 * deserialized into the nested Anketa, Otazka and Odpoved classes, which AnketyOtazky and
 * AnketyOdpovedi reuse for questions and answers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.InfoBlob;
using Newtonsoft.Json;

namespace AlriDor.PriveNor.DataGroups
{
    class Ankety : DataRead
    {
        public Ankety(APIType aAPIType) : base(aAPIType)
        {
        }

        public override string ItemGroup
        {
            get
            {
                return "Ankety";
            }
        }

        /// <summary>
        /// Returns a fresh table on each call. The SQL below carries no search condition, so every
        /// typ 2 record yields a row here.
        /// </summary>
        protected override DataTable GetData(Boolean aIgnoreSQLSearchCondition = false)
        {
            DataTable lReturn = new DataTable("Ankety");

            lReturn.Columns.Add("Id", typeof(Int32));
            lReturn.Columns.Add("Nazev", typeof(String));
            lReturn.Columns.Add("Text", typeof(String));
            lReturn.Columns.Add("DatumOd", typeof(DateTime));
            lReturn.Columns.Add("DatumDo", typeof(DateTime));
            lReturn.Columns.Add("ImgData", typeof(String));
            lReturn.Columns.Add("ImgPripona", typeof(String));
            lReturn.Columns.Add("Anonymni", typeof(String));

            String sqlPrikaz;
            InfoBlob.InfoBlob.InfoBlobRadek lInfoBlobRadek;

            sqlPrikaz = @"SELECT id, nadpis, telo, datum_od, datum_do, id_image, id_telo FROM bulletin WHERE typ = 2";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlPrikaz))
            {
                while (reader.Read())
                {
                    // A null id becomes 0, while the two blob ids stay null so the lookups below
                    // can be skipped.
                    Int32 lId = GetNullOrData.GetInt32(reader, "id", 0);
                    Int32? lIdImage = GetNullOrData.GetInt32(reader, "id_image");
                    Int32? lIdTelo = GetNullOrData.GetInt32(reader, "id_telo");

                    DataRow lRow = lReturn.NewRow();

                    // The lower-case name still fills the "Id" column, because DataTable column
                    // lookup by name falls back to a case-insensitive match.
                    lRow["id"] = lId;
                    lRow["Nazev"] = GetNullOrData.GetString(reader, "nadpis", true);
                    lRow["Text"] = GetNullOrData.GetString(reader, "telo", true);
                    lRow["DatumOd"] = GetNullOrData.GetDbDateTime(reader, "datum_od");
                    lRow["DatumDo"] = GetNullOrData.GetDbDateTime(reader, "datum_do");

                    // The blob lookup costs an extra read per row, so it runs only when one of the
                    // two image columns is requested as input data or used in the search
                    // condition; otherwise both columns stay DBNull.
                    if (ReadItems.Exists(x => x.ItemName == "ImgData" && x.IsInputData)
                        || SearchCondition.ItemList.Exists(x => x.ItemName == "ImgData")
                        || ReadItems.Exists(x => x.ItemName == "ImgPripona" && x.IsInputData)
                        || SearchCondition.ItemList.Exists(x => x.ItemName == "ImgPripona"))
                    {
                        var lSucces = false;

                        lInfoBlobRadek = null;

                        // Without an image id, lSucces stays false and the image columns remain
                        // DBNull.
                        if (lIdImage != null)
                        {
                            lSucces = InfoBlob.InfoBlob.Read(lIdImage.Value, out lInfoBlobRadek);
                        }

                        // A blob whose pouziti is anything other than 87 is ignored, and the image
                        // columns stay empty even though the read succeeded.
                        if (lSucces && lInfoBlobRadek.pouziti == 87) //p_idpouziti anket = 87
                        {
                            byte[] lBytesImg = lInfoBlobRadek.informace;
                            string lBase64String = lBytesImg == null ? null : Convert.ToBase64String(lBytesImg);

                            lRow["ImgData"] = lBase64String;

                            // Every dot is removed and the rest is upper-cased, so ".png" gives
                            // "PNG"; a null extension stays null.
                            string lPripona = lInfoBlobRadek.pripona?.Replace(".", "")?.ToUpper();

                            lRow["ImgPripona"] = lPripona;
                        }
                    }

                    // Text is already filled from telo above, so this block only derives Anonymni
                    // from the JSON body, and only when Text or Anonymni is requested or filtered
                    // on.
                    if (ReadItems.Exists(x => x.ItemName == "Text" && x.IsInputData)
                               || SearchCondition.ItemList.Exists(x => x.ItemName == "Text")
                                || ReadItems.Exists(x => x.ItemName == "Anonymni" && x.IsInputData)
                                || SearchCondition.ItemList.Exists(x => x.ItemName == "Anonymni"))
                    {

                        string lString = lIdTelo == null ? null : InfoBlob.InfoBlob.ReadString(lIdTelo.Value);

                        if (lString != null)
                        {
                            Anketa lAnketa = JsonConvert.DeserializeObject<Anketa>(lString);
                            // Only an explicit false in the JSON leaves Anonymni null. True gives
                            // "a", and so does a body that deserializes to null, because null ==
                            // false is false. A row with no id_telo or no body string keeps
                            // DBNull.
                            lRow["Anonymni"] = lAnketa?.Anonymni == false ? null : "a";
                        }
                    }

                    lReturn.Rows.Add(lRow);
                }
            }

            return lReturn;
        }

        /// <summary>
        /// One answer option of a question. Id has no JSON name mapping; AnketyOtazky.GetOtazkyId
        /// overwrites it with a derived id after deserialization.
        /// </summary>
        public class Odpoved
        {
            public Int32 Id { get; set; }
            [JsonProperty("nazev")]
            public string Nazev { get; set; }
            [JsonProperty("typ")]
            public string Typ { get; set; }
        }

        /// <summary>
        /// One question of a poll with its answer list. AnketyOtazky.GetOtazkyId overwrites Id with
        /// a derived id.
        /// </summary>
        public class Otazka
        {
            public Int32 Id { get; set; }

            [JsonProperty("nazev")]
            public string Nazev { get; set; }
            [JsonProperty("typ")]
            public string Typ { get; set; }
            [JsonProperty("povinny")]
            public bool Povinny { get; set; }
            [JsonProperty("odpovedi")]
            public List<Odpoved> Odpovedi { get; set; }
        }

        /// <summary>
        /// Root of the JSON body stored in the id_telo blob; this file uses only its Anonymni flag.
        /// </summary>
        public class Anketa
        {
            [JsonProperty("nazev")]
            public string Nazev { get; set; }
            [JsonProperty("anonymni")]
            public bool Anonymni { get; set; }
            [JsonProperty("otazky")]
            public List<Otazka> Otazky { get; set; }
        }
    }
}
