/*
 * Lists, for each published survey bulletin (typ 2), every addressee's personal number with an
 * "a"/"n" flag showing whether that person has filled the survey in. GetData reads the bulletins,
 * resolves each one's addressees within its validity window and then looks up one bulletin_stats
 * row per person. It accepts a stats row matched either by the plain os_cislo or by its hash.
 */
using System;
using System.Data;
using AlriDor.Bulletin;
using AlriDor.Data;
using AlriDor.Dotazniky;
using Newtonsoft.Json;
using DbType = System.Data.DbType;

namespace AlriDor.PriveNor.DataGroups
{
    internal class AnketyVyplneni : DataRead
    {
        private DataTable _odpovedi = null;

        private BelvaRia _dataAPI;

        public AnketyVyplneni(APIType aAPIType) : base(aAPIType)
        {
        }

        public override string ItemGroup => "AnketyVyplneni";


        protected override void InitialSettings()
        {
            _dataAPI = new BelvaRia(APIType.PriveNor);
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            var table = new DataTable("AnketyVyplneni");

            table.Columns.Add("IdAnkety", typeof(int));
            table.Columns.Add("OsCislo", typeof(decimal));
            table.Columns.Add("Vyplneno", typeof(string));

            // Only bulletins with typ 2 that are published are read; datum_od and datum_do are
            // used only to limit the addressee lookup below.
            string sql = "SELECT b.id, b.datum_od, b.datum_do, b.publikovat, b.id_telo FROM bulletin b WHERE b.typ = 2 AND b.publikovat = 1";
            using (var reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    int idBulletin = (int)GetNullOrData.GetInt32(reader, "id");
                    var datumOd = GetNullOrData.GetDbDateTime(reader, "datum_od");
                    var datumDo = GetNullOrData.GetDbDateTime(reader, "datum_do");
                    int idBuliterinTelo = (int)GetNullOrData.GetInt32(reader, "id_telo");

                    bool hasBeenFilled = false;
                    // Addressees are resolved per bulletin and filtered to the bulletin's date
                    // range, so each yielded number produces exactly one output row.
                    foreach (var osCislo in Bulletin.Bulletin.GetAdresats(idBulletin).GetOsCisla(GetNullOrData.GetDateTime(datumOd),
                        GetNullOrData.GetDateTime(datumDo)))
                    {
                        hasBeenFilled = false;
                        decimal? readOsCislo = osCislo;
                        // The hash is built from the person and this bulletin, so the same person
                        // gets a different hash in each survey; it lets the query match stats rows
                        // stored under the hash instead of the plain number.
                        string osCisHash = Dotaznik.hashOsCis(ref readOsCislo, idBulletin);

                        var parameters = new ParametryPrikazu
                        {
                            new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                            new VelmeZo("id_bull", DbType.Int32, idBulletin),
                            new VelmeZo("os_cis_hash", DbType.String, osCisHash)
                        };

                        using (var reader2 = SqlPrikaz.ExecuteReader(
                                   "SELECT precteno, id_odpovedi FROM bulletin_stats WHERE id_bull = @id_bull AND (os_cislo = @os_cislo OR os_cis_hash = @os_cis_hash)",
                                   parameters))
                        {
                            // Only the first matching stats row is considered; with no row the
                            // flag stays false and the person is reported as "n".
                            if (reader2.Read())
                            {
                                DateTime? precteno = GetNullOrData.GetDateTime(reader2, "precteno");
                                int idOdpovedi = (int)GetNullOrData.GetInt32(reader2, "id_odpovedi");

                                // Both conditions are needed: for example a row with precteno set
                                // but id_odpovedi 0 still gives "n".
                                hasBeenFilled = precteno != null && idOdpovedi > 0;
                            }
                        }

                        DataRow dataRow = table.NewRow();
                        dataRow["IdAnkety"] = idBulletin;
                        dataRow["OsCislo"] = osCislo;
                        dataRow["Vyplneno"] = hasBeenFilled ? "a" : "n";
                        table.Rows.Add(dataRow);
                    }
                }
            }
            
            return table;
        }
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
    }
}
