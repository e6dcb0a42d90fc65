/*
 * Accepts one employee's answers to a survey, validates them and stores them as one JSON document;
 * it also lists recorded answers of published surveys. On write, RowCheck runs per input row: its
 * first call caches the answer list, resolves the survey from the first answer and trims the cache
 * to that survey. The fields _osCislo and _idAnkety carry the person and survey to later rows and
 * to PreInsertData. PreInsertData turns all rows into one JSON text and saves it, setting
 * _insCount, which InsertData only reports. GetData maps stored JSON answers of non-anonymous
 * fillings back to answer ids.
 */
using AlriDor.Bulletin;
using AlriDor.Data;
using AlriDor.Dotazniky;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DbType = System.Data.DbType;

namespace AlriDor.PriveNor.DataGroups
{
    internal class AnketyZamestnanci : DataWrite
    {
        private DataTable _odpovedi = null;
        private int _idAnkety;
        private int _insCount;
        private decimal _osCislo;

        private BelvaRia _dataAPI;

        public AnketyZamestnanci(APIType aAPIType) : base(aAPIType)
        {
            // Updates are switched off, so a filled-in survey can only be inserted, never changed
            // through this group.
            CanBeUpdate = false;
        }

        public override string ItemGroup => "AnketyZamestnanci";
        
        public override List<string> KeyColumns => new List<string>();

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override List<string> NoUpdateColumns => new List<string>();

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {

        }

        protected override void InitialSettings()
        {
            _dataAPI = new BelvaRia(APIType.PriveNor);
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            // True only on the first call on this instance, while the answer cache is still empty;
            // it drives the one-time survey lookup further down.
            bool ankJustUpdated = _odpovedi == null;

            if (_odpovedi == null)
            {
                // All answers of all surveys are loaded once with no filter; the cache is narrowed
                // to a single survey after the first row is resolved.
                _odpovedi = _dataAPI.GetData("AnketyOdpovedi", new string[] { "Id", "IdOtazky", "IdAnkety", "Nazev" }, null);
            }

            int idOdpovedi = aRow.GetItemValue<int>("IdOdpovedi", defaultValue: 0, ifMissingRaiseException: true);
            decimal osCislo =
                aRow.GetItemValue<decimal>("OsCislo", defaultValue: 0, ifMissingRaiseException: true);

            // The first row with a non-zero OsCislo fixes the person, and any later row with a
            // different number is rejected, so one request holds answers of one person. While
            // _osCislo is still 0, each row's value is taken instead.
            if (_osCislo > 0)
            {
                if (osCislo != _osCislo)
                {
                    throw new RowException(aRow.RowNumber, "V jednom požadavku je možno uložit záznamy pouze pro jedno osobní číslo.", ErrCode.DataException);
                }
            }
            else
            {
                _osCislo = osCislo;
            }



            // The DataTable filter looks the answer up by Id; after the first row has trimmed the
            // cache, an answer belonging to another survey also fails here.
            var rows = _odpovedi.Select($"Id={idOdpovedi}");
            if (rows == null || rows.Length == 0)
            {
                throw new RowException(aRow.RowNumber, $"Zadané IdOdpovedi={idOdpovedi} není platnou hodnotou seznamu odpovědí.", ErrCode.DataException);
            }
            else
            {
                if (ankJustUpdated && _odpovedi != null)
                {
                    int idOtazky = (int)GetNullOrData.GetInt32(rows[0]["IdOtazky"]);
                    // The filter is written with single quotes and then turned into JSON; for
                    // idOtazky 7 it becomes [{"Item": "Id", "Operator": "=", "Value": "7"}].
                    var dt = _dataAPI.GetData("AnketyOtazky", new[] { "Id", "IdAnkety" }, $"[{{'Item': 'Id', 'Operator': '=', 'Value': '{idOtazky}'}}]".Replace("'", "\""));
                    if (dt.Rows.Count > 0)
                    {
                        _idAnkety = (int)GetNullOrData.GetInt32(dt.Rows[0]["IdAnkety"]);

                        // Removing the other surveys' answers from the cache makes later rows
                        // belong to the same survey: if the survey resolves to 5, an answer of
                        // survey 3 no longer passes the Select above.
                        var odpovediToRemove = _odpovedi.Select($"IdAnkety<>{_idAnkety}");
                        foreach (var row in odpovediToRemove)
                        {
                            _odpovedi.Rows.Remove(row);
                        }
                    }
                    else
                    {
                        throw new RowException(aRow.RowNumber, $"Pro nalezené IdOtazky={idOtazky} nebylo nalezeno IDAnkety.", ErrCode.DataException);
                    }
                }
            }

            // The hash uses the request's person and survey, matching how GetData and the stats
            // lookup identify anonymous fillings.
            decimal? osCisRead = _osCislo;
            string osCisHash = Dotaznik.hashOsCis(ref osCisRead, _idAnkety);

            var parameters = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, _osCislo),
                new VelmeZo("id_bull", DbType.Int32, _idAnkety),
                new VelmeZo("os_cis_hash", DbType.String, osCisHash)
            };

            // This runs for every row: an existing stats row for this survey and person, by plain
            // number or by hash, rejects the whole request with a DataException rather than a row
            // error.
            if (SqlPrikaz.ExecuteScalar<int>("SELECT count(*) FROM bulletin_stats WHERE id_bull = @id_bull AND (os_cislo = @os_cislo OR os_cis_hash = @os_cis_hash)", ref parameters) > 0)
            {
                throw new DataException(ItemGroup, $"Anketa s ID {_idAnkety} byla již pro osobní číslo {_osCislo.ToString("F0")} vyplněna.", ErrCode.DataException);
            }

        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            var table = new DataTable("AnketyZamestnanci");

            table.Columns.Add("IdAnkety", typeof(int));
            table.Columns.Add("IdOdpovedi", typeof(int));
            table.Columns.Add("Odpoved", typeof(string));
            table.Columns.Add("OsCislo", typeof(decimal));

            // Only published bulletins of typ 2 are read, the same set that the fill-state listing
            // uses.
            string sql = "SELECT b.id, b.datum_od, b.datum_do, b.publikovat, b.id_telo FROM bulletin b WHERE b.typ = 2 AND b.publikovat = 1";
            using (var reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    int idAnkety = (int)GetNullOrData.GetInt32(reader, "id");
                    var datumOd = GetNullOrData.GetDbDateTime(reader, "datum_od");
                    var datumDo = GetNullOrData.GetDbDateTime(reader, "datum_do");
                    int idTelo = (int)GetNullOrData.GetInt32(reader, "id_telo");

                    // Surveys whose question set cannot be loaded are skipped and produce no rows.
                    Ankety.Anketa otazky = AnketyOtazky.GetOtazkyId(idAnkety, idTelo);
                    if (otazky == null || otazky.Otazky == null)
                    {
                        continue;
                    }

                    // Flattens the questions into question/answer pairs; a survey with 2 questions
                    // of 3 answers each gives 6 entries, used to turn stored answer names back
                    // into ids.
                    var otazkyOdpovedi = otazky.Otazky.SelectMany(otazka => otazka.Odpovedi.Select(odpoved => new { IdAnkety = idAnkety, IdOtazky = otazka.Id, Otazka = otazka.Nazev, IdOdpovedi = odpoved.Id, Odpoved = odpoved.Nazev })).ToList();
                    foreach (var osCislo in Bulletin.Bulletin.GetAdresats(idAnkety).GetOsCisla(GetNullOrData.GetDateTime(datumOd),
                        GetNullOrData.GetDateTime(datumDo)))
                    {
                        bool hasBeenFilled = false;
                        string hashOsCislo = null;

                        decimal? read_osCislo = osCislo;

                        // For anonymous surveys the stats row is keyed only by the hash, so the
                        // hash is needed solely in that case.
                        if (otazky.Anonymni)
                        {
                            hashOsCislo = Dotaznik.hashOsCis(ref read_osCislo, idAnkety);
                        }

                        string sql2 = "SELECT precteno, id_odpovedi FROM bulletin_stats" +
                                      " WHERE id_bull = @id_bull";
                        var parameters = new ParametryPrikazu
                        {
                            new VelmeZo("id_bull", DbType.Int32, idAnkety)
                        };
                        // The lookup uses exactly one key: the hash for anonymous surveys, the
                        // plain os_cislo otherwise.
                        if (otazky.Anonymni)
                        {
                            sql2 += " AND os_cis_hash = @os_cis_hash";
                            parameters.Add(new VelmeZo("os_cis_hash", DbType.String, hashOsCislo));
                        }
                        else
                        {
                            sql2 += " AND os_cislo = @os_cislo";
                            parameters.Add(new VelmeZo("os_cislo", DbType.Decimal, osCislo));
                        }

                        using (var reader2 = SqlPrikaz.ExecuteReader(sql2, parameters))
                        {
                            if (reader2.Read())
                            {
                                var precteno = GetNullOrData.GetDateTime(reader2, "precteno");

                                // A person counts as filled when precteno is set; id_odpovedi only
                                // locates the stored JSON.
                                hasBeenFilled = precteno != null;

                                // Loads and parses the JSON answers saved by PreInsertData; a null
                                // id_odpovedi yields null.
                                var odpovedi = GetOdpovedi(GetNullOrData.GetInt32(reader2, "id_odpovedi"));

                                // Only non-anonymous surveys produce answer rows, so anonymous
                                // answers are not tied to a person here.
                                if (!otazky.Anonymni && (odpovedi != null || hasBeenFilled))
                                {
                                    foreach (var otazka in odpovedi.Otazky)
                                    {
                                        foreach (var odpoved in otazka.Odpovedi)
                                        {
                                            int idOdpovedi = 0;
                                            string txtOdpoved = null;

                                            // Choice answers are mapped back by matching both the
                                            // question name and the answer name against the
                                            // flattened list.
                                            if (odpoved.Typ == "checkbox" || odpoved.Typ == "radio")
                                            {
                                                idOdpovedi = otazkyOdpovedi.FirstOrDefault(x =>
                                                    x.Otazka == otazka.Nazev && x.Odpoved == odpoved.Nazev).IdOdpovedi;
                                            }
                                            else if (odpoved.Typ == "text")
                                            {
                                                // A text answer stores the typed text in its name,
                                                // so it is mapped to the first answer of the
                                                // question by question name alone, and the text goes
                                                // to Odpoved.
                                                idOdpovedi = otazkyOdpovedi.FirstOrDefault(x => x.Otazka == otazka.Nazev).IdOdpovedi;
                                                txtOdpoved = odpoved.Nazev;
                                            }

                                            // Answers of any other type, or with no match giving
                                            // id 0, add no row.
                                            if (idOdpovedi > 0)
                                            {
                                                DataRow dataRow = table.NewRow();
                                                dataRow["IdAnkety"] = idAnkety;
                                                dataRow["IdOdpovedi"] = idOdpovedi;
                                                dataRow["Odpoved"] = txtOdpoved;
                                                dataRow["OsCislo"] = otazky.Anonymni ? DBNull.Value : (object)osCislo;
                                                table.Rows.Add(dataRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Returns null when no id is given or no JSON is found for it; otherwise deserializes the
        /// stored survey document.
        /// </summary>
        private static Ankety.Anketa GetOdpovedi(int? aIdJsonOdpovedi)
        {
            Ankety.Anketa odpovedi = null;
            string json = aIdJsonOdpovedi == null ? null : Dotaznik.LoadOdpovedi(aIdJsonOdpovedi.Value);

            if (json != null)
            {
                odpovedi = JsonConvert.DeserializeObject<Ankety.Anketa>(json);
            }

            return odpovedi;
        }

        /// <summary>
        /// Performs no write itself: the save happens in PreInsertData, and this reports 1 only if
        /// that save succeeded, otherwise the value stays 0.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            return _insCount;
        }

        /// <summary>
        /// Builds one JSON document from all input rows and saves it for the survey resolved in
        /// RowCheck (_idAnkety).
        /// </summary>
        protected override void PreInsertData(InputData aData)
        {
            var sb = new StringBuilder();

            decimal osCislo = 0;
            
            string nazev = null;
            bool anonymni = false;
            DataTable dataTable = _dataAPI.GetData("Ankety", new string[] { "Nazev", "Anonymni" }, $"[{{'Item': 'Id', 'Operator': '=', 'Value': '{_idAnkety}'}}]".Replace("'", "\""));
            if (dataTable.Rows.Count == 0)
            {
                // An unknown survey, or one without questions below, ends the method without
                // saving, leaving _insCount unchanged.
                return;
            }

            nazev = GetNullOrData.GetString(dataTable.Rows[0]["Nazev"]);
            // Anonymni is stored as "a" for yes; any other value counts as not anonymous.
            anonymni = (GetNullOrData.GetString(dataTable.Rows[0]["Anonymni"]) == "a");


            Ankety.Anketa otazky = AnketyOtazky.GetOtazkyId(_idAnkety);
            if (otazky == null || otazky.Otazky == null)
            {
                return;
            }

            // Every question/answer pair starts unfilled and is sorted by question id, then answer
            // id, so the JSON order does not depend on input row order.
            var vsechnyOdpovedi = otazky.Otazky.SelectMany(otazka => otazka.Odpovedi.Select(odpoved => new AnketaData
            {
                IdAnkety = _idAnkety, IdOtazky = otazka.Id, Otazka = otazka.Nazev,
                OtazkaTyp = otazka.Typ, IdOdpovedi = odpoved.Id, Odpoved = odpoved.Nazev,
                OdpovedTyp = odpoved.Typ, Vyplneno = false
            })).OrderBy(x => x.IdOtazky).ThenBy(x => x.IdOdpovedi).ToList();


            foreach (var dataRow in aData.Rows)
            {
                int idOdpovedi = dataRow.GetItemValue<int>("IdOdpovedi", defaultValue: 0, ifMissingRaiseException: true);
                string txtOdpoved =
                    dataRow.GetItemValue<string>("Odpoved", defaultValue: null, ifMissingRaiseException: true);
                // Overwritten on each row, so the last row's value is saved; RowCheck has already
                // made all rows carry the same number.
                osCislo = dataRow.GetItemValue<decimal>("OsCislo", defaultValue: 0, ifMissingRaiseException: true);

                var odpoved = vsechnyOdpovedi.FirstOrDefault(x => x.IdOdpovedi == idOdpovedi); 
                odpoved.Vyplneno = true;
                // For text answers the option label is replaced by the escaped typed text; the
                // type comparison is case-insensitive.
                if (odpoved.OdpovedTyp.ToLower() == "text")
                {
                    odpoved.Odpoved = EscapeJson(txtOdpoved);
                }
            }

            // Only filled answers go on, so questions with no filled answer are left out of the
            // document.
            var vyplnene = vsechnyOdpovedi.FindAll(x => x.Vyplneno).ToList();
            var otazkyDistinctTyp = vyplnene.GroupBy(x => new { x.IdOtazky, x.Otazka, x.OtazkaTyp, x.Povinny })
                .ToList();

            // The JSON is assembled by hand; for one question with one radio answer it looks like
            // {"nazev":"S","anonymni":"false","otazky":[{"nazev": "Q","typ": "T","povinny":
            // "False","odpovedi":[{"nazev": "A","typ": "radio"}]}]}. Note that anonymni is
            // lowercased, while povinny keeps the default "True"/"False" spelling of
            // bool.ToString.
            sb.Append($"{{\"nazev\":\"{nazev}\",");
            sb.Append($"\"anonymni\":\"{anonymni.ToString().ToLower()}\",");
            sb.Append($"\"otazky\":[");

            for (int i = 0; i < otazkyDistinctTyp.Count; i++)
            {
                var otazka = otazkyDistinctTyp[i];
                sb.Append($"{{\"nazev\": \"{otazka.Key.Otazka}\",");
                sb.Append($"\"typ\": \"{otazka.Key.OtazkaTyp}\",");
                sb.Append($"\"povinny\": \"{otazka.Key.Povinny}\",");
                sb.Append($"\"odpovedi\":[");

                var vypln = vyplnene.FindAll(x => x.IdOtazky == otazka.Key.IdOtazky);
                for (int j = 0; j < vypln.Count; j++)
                {
                    var odpoved = vypln[j];
                    sb.Append($"{{\"nazev\": \"{odpoved.Odpoved}\",");
                    sb.Append($"\"typ\": \"{odpoved.OdpovedTyp}\"}}");
                    // A comma is written only between elements, never after the last, keeping the
                    // arrays valid JSON.
                    if (j < vypln.Count - 1) sb.Append(",");
                }

                sb.Append("]");
                sb.Append("}");
                if (i < otazkyDistinctTyp.Count - 1) sb.Append(",");
            }

            sb.Append("]}");

            // A positive result from SaveOdpovedi is taken as success and is what InsertData later
            // reports.
            if (Dotaznik.SaveOdpovedi(sb.ToString(), _idAnkety, osCislo, anonymni) > 0)
            {
                _insCount = 1;
            }
        }

        /// <summary>
        /// Backslashes are escaped first, so the backslashes added for quotes and control
        /// characters are not doubled; for example a"b becomes a\"b. Null input returns null.
        /// </summary>
        private string EscapeJson(string aText)
        {
            return aText?.Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        /// <summary>
        /// One question/answer pair of a survey, with Vyplneno marking whether the input rows
        /// selected it.
        /// </summary>
        public class AnketaData
        {
            public int IdAnkety { get; set; }
            public int IdOtazky { get; set; }
            public string Otazka { get; set; }
            public string OtazkaTyp { get; set; }
            public int IdOdpovedi { get; set; }
            public string Odpoved { get; set; }
            public string OdpovedTyp { get; set; }
            public bool Vyplneno { get; set; }
            public bool Povinny { get; set; }
        }
    }
}
