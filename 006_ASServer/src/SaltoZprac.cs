/*
 * Turns access-control pass events received as JSON into attendance records. The constructor
 * stores and audits the raw text. Zpracuj first deserializes it into the pass list and then writes
 * the entries, and the write step depends on that list. Passes are filtered by operation id, by
 * the accepted UserGPF4 values and by a numeric personal number in UserGPF3. Each remaining pass
 * gets the arrival or departure code and is either sent through BelvaRia or inserted directly into
 * dch_casy, depending on VariantaDochazky. The static settings are shared by every instance and
 * are read during Zpracuj, so they must be set beforehand.
 */
using AlriDor;
using AlriDor.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ASServer
{
    public class SaltoZprac
    {
        public static int KodPrichod { get; set; }
        public static int KodOdchod { get; set; }
        public static string VariantaDochazky { get; set; }
        /// <summary>
        /// Comma-separated list of accepted UserGPF4 values, matched against whole entries only.
        /// Spaces are not trimmed.
        /// </summary>
        public static string USERGPF4Accepted { get; set; }

        private string _data = string.Empty;
        private List<SaltoPruchod> pruchody = new List<SaltoPruchod>();


        public SaltoZprac(string data)
        {
            _data = data;
            pruchody = new List<SaltoPruchod>();
            ASAudit.Write(86, $"Přijata data: {_data}");
        }

        private void _deserialize()
        {
            try
            {
                if (string.IsNullOrEmpty(_data))
                {
                    return;
                }

                // Joins back-to-back JSON arrays into one array, so [{…}][{…}] becomes [{…},{…}]
                // before deserialization.
                _data = _data.Replace("][", ",");
                pruchody = (List<SaltoPruchod>)JsonConvert.DeserializeObject(_data, typeof(List<SaltoPruchod>));

                for (int i = 0; i < pruchody.Count; i++)
                {
                    // The local time comes from the UTC field using the server's time zone. All
                    // later day and minute logic uses this local value.
                    pruchody[i].EventDateTimeLocal = pruchody[i].EventDateTimeUTC.ToLocalTime();
                }

                // Per-item audit lines are built only while auditing is enabled.
                if (new ASAudit().IsEnabled)
                {
                    for (int i = 0; i < pruchody.Count; i++)
                    {
                        ASAudit.Write(86, $"Data po deserializaci prvek: {i} hodnota: {pruchody[i]}");
                    }
                }
            }
            catch (Exception ex)
            {
                // If deserialization throws, pruchody keeps the empty list from the constructor,
                // so the write step has nothing to process.
                new ASException(new N086_PruchodySalto(), "Došlo k chybě při deserializaci zaslaných dat: " + _data + " text chyby:" + ex.Message.ToString());
            }
        }


        private void _zapisDoDochazky()
        {
            var n = new N086_PruchodySalto();

            foreach (var p in this.pruchody)
            {
                // Only operation ids 17, 76, 78, 79 and 99 are processed. Every other pass is
                // audited as skipped.
                if (p.OperationId != 17 && p.OperationId != 76 && p.OperationId != 78 && p.OperationId != 79 && p.OperationId != 99)
                {
                    ASAudit.Write(n, $"Přeskočen z důvodu OperationId: {p}");
                    continue;
                }
                // Wrapping both sides in commas forces a whole-entry match. With the list "1,12",
                // the value "1" matches ",1," but "2" does not, even though "12" contains it.
                if (!("," + USERGPF4Accepted + ",").Contains("," + p.UserGPF4 + ","))
                {
                    ASAudit.Write(n, $"Přeskočen z důvodu UserGPF4: {p}");
                    continue;
                }
                var osCislo = 0m;
                // UserGPF3 must parse as a decimal. The raw string, not the parsed value, is what
                // the SQL parameter os_cislo receives below.
                if (!decimal.TryParse(p.UserGPF3, out osCislo))
                {
                    ASAudit.Write(n, $"Přeskočen z důvodu UserGPF3 neobsahuje decimální hodnotu: {p}");
                    continue;
                }

                p.OsCislo = osCislo;

                int kod = 0;
                // Seconds and milliseconds are dropped, and arrivals then get one second added. A
                // departure at 07:58:42 is stored as 07:58:00 and an arrival at 07:58:42 as
                // 07:58:01, so an arrival in the same minute sorts after the departure.
                DateTime effectiveLocalDateTine = new DateTime(p.EventDateTimeLocal.Year, p.EventDateTimeLocal.Month, p.EventDateTimeLocal.Day, p.EventDateTimeLocal.Hour, p.EventDateTimeLocal.Minute, 0, p.EventDateTimeLocal.Kind);
                if (p.IsExit)
                {
                    kod = KodOdchod;
                }
                else
                {
                    kod = KodPrichod;
                    effectiveLocalDateTine = effectiveLocalDateTine.AddSeconds(1);
                }
                // The query window is the whole local day of the event, from midnight to the value
                // returned by PosledniMinuta, passed as text from DateTimeToString17.
                var zacIntervalu = p.EventDateTimeLocal.Date;
                var konIntervalu = p.EventDateTimeLocal.Date.PosledniMinuta();
                // These parameters serve both the delete and the count query. Before every pass,
                // arrival or exit, the delete removes all departures with operation 'a' for this
                // person in that day's window.
                var p2 = new AlriDor.Data.ParametryPrikazu();
                p2.Add(new AlriDor.Data.VelmeZo("kod", System.Data.DbType.Int32, kod));
                p2.Add(new AlriDor.Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, p.UserGPF3));
                p2.Add(new AlriDor.Data.VelmeZo("zac_intervalu", System.Data.DbType.String, AlriDor.Funkce.F_DateTime.DateTimeToString17(zacIntervalu)));
                p2.Add(new AlriDor.Data.VelmeZo("kon_intervalu", System.Data.DbType.String, AlriDor.Funkce.F_DateTime.DateTimeToString17(konIntervalu)));
                //mazání případného dřívějšího odchodu
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery($"delete from dch_casy where os_cislo=@os_cislo and kod={KodOdchod.ToString()} and cas between @zac_intervalu and @kon_intervalu and operace='a'", true, p2);
                ASAudit.Write(86, $"Mazání případného dřívější odchodu: {p}");
                // An arrival is skipped when an arrival record already exists that day. An exit is
                // never skipped here, so after the delete above it becomes that day's only
                // departure.
                if
                (
                    !p.IsExit
                    && 
                    AlriDor.Data.SqlPrikaz.ExecuteScalar<int>(
                        "select count(*) from dch_casy where os_cislo=@os_cislo and kod=@kod and cas between @zac_intervalu and @kon_intervalu and operace='a'", 0, ref p2) > 0
                )
                {
                    ASAudit.Write(n, $"Přeskočen z důvodu existence příchodu: {p}");
                    continue;
                }
                var d = new AlriDor.Dochazka.Dch_Casy.Str_Dch_Casy();
                d.Os_cislo = p.OsCislo;
                short cisloPom = 0;
                // Passes with no valid employment relationship on the effective date are audited
                // and dropped. The relationship number returned is stored in Cislo_pom.
                if (!AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(d.Os_cislo, effectiveLocalDateTine.Date, out cisloPom))
                {
                    string strNotif = $"Zápis do docházky: os. číslo:{d.Os_cislo}, nemá ke dni {effectiveLocalDateTine.Date.ToString("yyyy.MM.dd")} platný poměr.";
                    ASAudit.Write(n, strNotif);
                    continue;
                }
                d.Cislo_pom = cisloPom;
                d.Cas = effectiveLocalDateTine;
                d.Kod = kod;
                d.Operace = "a";
                // Only the exact text "KS docházka 2025" sends the record as a JSON dictionary
                // through BelvaRia.InsertData under "ImportPruchodu". Any other value, including
                // null, inserts it directly with Dch_Casy.DbInsert.
                if (VariantaDochazky == "KS docházka 2025")
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("OsCislo", d.Os_cislo.ToString());
                    dict.Add("CisloPom", d.Cislo_pom.ToString());
                    dict.Add("Kod", d.Kod.SafeString());
                    dict.Add("Cas", d.Cas.ToString17());
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    string data = serializer.Serialize(dict);
                    AlriDor.PriveNor.BelvaRia belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.PriveNor);
                    belvaRia.InsertData("ImportPruchodu",data, null);
                    ASAudit.Write(n, "Zpracováno pro 'KS docházka 2025': " + p.ToString() + " ");
                }
                else
                {
                    AlriDor.Dochazka.Dch_Casy.DbInsert(d, false, true);
                    ASAudit.Write(n, "Zpracováno pro 'KS docházka': " + p.ToString() + " ");
                
                }

            }
        }

        /// <summary>
        /// Deserialization must run first, because the write step only iterates the list it fills.
        /// </summary>
        public void Zpracuj()
        {
            _deserialize();
            _zapisDoDochazky();
        }

        /// <summary>
        /// Holds one deserialized pass. EventDateTimeLocal is always recomputed after
        /// deserialization, and OsCislo is set only for passes that get past the UserGPF3 check.
        /// </summary>
        private class SaltoPruchod
        {
            public DateTime EventDateTimeUTC { get; set; }
            public DateTime EventDateTimeLocal { get; set; }
            public int OperationId { get; set; }
            public string UserGPF3 { get; set; }
            public decimal OsCislo { get; set; }
            public bool IsExit { get; set; }
            public string UserGPF4 { get; set; }

            public override string ToString()
            {
                return $"UserGPF3:{this.UserGPF3}, EventDateTimeUTC:{this.EventDateTimeUTC}, EventDateTimeLocal:{this.EventDateTimeLocal}, OperationId:{this.OperationId}, UserGPF4:{this.UserGPF4}, IsExit:{this.IsExit}";
            }
        }

    }
}
