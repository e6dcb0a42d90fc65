/*
 * Builds the text of a bank payment file from a format code, a period and JSON payment data. The
 * constructor finds the template valid for the format on that period, loads it with its detail
 * items, deserializes the transactions, numbers them and derives the header object from them.
 * Generuj then writes the header, one line per transaction and the footer, and each part's
 * {{name}} placeholders are filled by _nahrady. All database reads happen in the constructor, so
 * Generuj only works with data already loaded.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace AlriDor.Prenosy.Banky
{
    internal class BankaGenFile
    {
        public DateTime? Obdobi { get; internal set; }
        public int Id { get; internal set; }
        public string Format { get; internal set; } = string.Empty;
        public BankaSablHlavicka SablonaHlavicka { get; internal set; } = new BankaSablHlavicka();

        /// <summary>
        /// Hlavicka inside is rebuilt by the constructor from the transactions, whatever the JSON
        /// contained.
        /// </summary>
        public BankaGenFile.BankaData Data { get; internal set; } = new BankaData();


        /// <summary>
        /// Order matters: the template id depends on format and period, and the template must be
        /// loaded before Generuj can use its texts and details.
        /// </summary>
        public BankaGenFile(string format, DateTime obdobi, string json)
        {

            Format = format;
            Obdobi = obdobi;
            if (!Obdobi.HasValue)
            {
                throw new ArgumentNullException("Nepředaná hodnota období v parametru:obdobi");
            }
            // Picks the template whose validity range includes the period, with both ends
            // inclusive.
            Id = BankaSablHlavicka.GetIdFromFormat(Format, Obdobi.Value);
            // If no template row is found, loading throws, because the transaction template id
            // stays 0.
            SablonaHlavicka = BankaSablHlavicka.Load(Id);

            // The JSON is expected to be an object whose "data" array maps to Transakce.
            this.Data = JsonConvert.DeserializeObject<BankaData>(json);

            // Numbers rows in list order, e.g. three transactions get poradi 1, 2 and 3.
            int poradi = 1;
            Data.Transakce.ForEach(t => t.poradi = poradi++);
            // Each company field is chosen on its own as the first non-empty value. suma adds all
            // castka, e.g. 100.50 and 200.25 give 300.75. An empty transaction list makes Min
            // throw, so at least one transaction is needed.
            Data.Hlavicka = new()
            {
                firma_ucet = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_ucet))?.firma_ucet ?? string.Empty,
                firma_banka = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_banka))?.firma_banka ?? string.Empty,
                firma_swift = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_swift))?.firma_swift ?? string.Empty,
                firma_iban = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_iban))?.firma_iban ?? string.Empty,
                firma_adresa_misto = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_adresa_misto))?.firma_adresa_misto ?? string.Empty,
                firma_adresa_ulice = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_adresa_ulice))?.firma_adresa_ulice ?? string.Empty,
                firma_adresa_cislo = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_adresa_cislo))?.firma_adresa_cislo ?? string.Empty,
                firma_adresa_psc = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_adresa_psc))?.firma_adresa_psc ?? string.Empty,
                firma_adresa_stat = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_adresa_stat))?.firma_adresa_stat ?? string.Empty,

                firma_banka_adresa_misto = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_banka_adresa_misto))?.firma_banka_adresa_misto ?? string.Empty,
                firma_banka_adresa_ulice = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_banka_adresa_ulice))?.firma_banka_adresa_ulice ?? string.Empty,
                firma_banka_adresa_cislo = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_banka_adresa_cislo))?.firma_banka_adresa_cislo ?? string.Empty,
                firma_banka_adresa_psc = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_banka_adresa_psc))?.firma_banka_adresa_psc ?? string.Empty,
                firma_banka_adresa_stat = Data.Transakce.FirstOrDefault(d => !string.IsNullOrEmpty(d.firma_banka_adresa_stat))?.firma_banka_adresa_stat ?? string.Empty,

                id_podniku = Data.Transakce.FirstOrDefault(d => d.id_podniku > 0)?.id_podniku ?? 0,

                suma = Data.Transakce.Sum(t => t.castka),
                splatnost = Data.Transakce.Min(t => t.splatnost),
                pocet_polozek = Data.Transakce.Count

            };

        }

        static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;


        /// <summary>
        /// generuje soubor pro odeslani
        /// </summary>
        /// <returns></returns>
        public string Generuj()
        {
            if (this.Data == null) { throw new InvalidOperationException("Nebyla naplněna instantní proměnná Data"); }

            StringBuilder sb = new StringBuilder();
            // Header and footer are both rendered from the same header object.
            sb.AppendLine(_nahrady(SablonaHlavicka.SablonaHlavicka, this.Data.Hlavicka));

            // Transactions are written in list order, which matches their poradi numbers.
            foreach (var transakce in this.Data.Transakce)
            {
                // Falls back to the ordinary template when the collective one is empty, so
                // collective rows still produce output.
                if (VyuzijeSablonuTransakceSpolPrevod(transakce.hromad == 1))
                {
                    sb.AppendLine(_nahrady(SablonaHlavicka.SablonaTransakceSpolPrevod, transakce));
                } else
                {
                    sb.AppendLine(_nahrady(SablonaHlavicka.SablonaTransakce, transakce));
                }
            }

            sb.AppendLine(_nahrady(SablonaHlavicka.SablonaPaticka, this.Data.Hlavicka));

           


            // AppendLine adds the platform newline after each part, so the result also ends with a
            // newline.
            return sb.ToString();

        }

        /// <summary>
        /// True only for a collective row when the collective-transfer template is non-empty.
        /// </summary>
        public bool VyuzijeSablonuTransakceSpolPrevod(bool spol)
        {
            return spol && !string.IsNullOrEmpty(SablonaHlavicka.SablonaTransakceSpolPrevod);
        }

        /// <summary>
        /// tato metoda vytvori tos co je oznaceno jako hlavička. Je to o tom ze se projede kazda definovana hlavicka z bankovni sablony
        /// a upravi se o dane hodnoty
        /// </summary>
        /// <param name="sablona">šablona ve které se loopuje</param>
        /// <param name="transakce">transakcni objekt</param>
        /// <returns></returns>
        private string _nahrady(string sablona, BankaDataBase transakce)
        {

            // Uses the runtime type, so the header object and a transaction expose different
            // placeholder sets.
            var properties = transakce.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var p in properties)
            {
                // A detail item whose placeholder string equals the property name overrides the
                // default formatting; detail items that match no property are never applied.
                var item = this.SablonaHlavicka.Detail.FirstOrDefault(d => d.ZastupnyRetezec == p.Name);
                string item_str = string.Empty;
                if (item != null)
                {
                    item_str = item.CalculateValue(item, transakce);
                    // Replace changes every occurrence of the placeholder in the template.
                    sablona = sablona.Replace("{{" + item.ZastupnyRetezec + "}}", item_str);
                }
                else
                {
                    // Default formatting; a null value becomes an empty string, so its placeholder
                    // is still removed.
                    var obj_val = p.GetValue(transakce);
                    if (obj_val != null)
                    {
                        // The Castka check comes before the DateTime check, and the cast expects
                        // the marked property to hold a decimal.
                        if (p.GetCustomAttribute(typeof(CastkaAttribute)) != null)
                        {
                            item_str = CastkaUpr((decimal)obj_val);
                        }
                        else if (obj_val is DateTime)
                        {
                            DateTime datum = (DateTime)obj_val;
                            // Dates are written as a four-digit year, month and day joined by
                            // hyphens, using the invariant culture.
                            item_str = DatumUpr(datum, "yyyy-MM-dd");
                        }
                        else
                        {
                            // Other values use ToString, which follows the current culture for
                            // numbers such as os_cislo.
                            item_str = obj_val?.ToString() ?? string.Empty;
                        }
                    }
                    // Placeholders that match no property of the object stay in the output as
                    // literal text.
                    sablona = sablona.Replace("{{" + p.Name + "}}", item_str);
                }
            }
            return sablona;
        }

        /// <summary>
        /// pokud se jedná o měnu CZK, tak ta musí být oseknuta parseInt. Koruny se 
        /// posílají vždy vcetně hal/centů
        /// Když je EUR, pak to musí zůstat tak jak je, ale musí být použita tečka
        /// </summary>
        /// <param name="castka"></param>
        /// <returns></returns>
        public static string CastkaUpr(decimal castka)
        {
            // EUR keeps the decimals and swaps a culture comma for a dot, e.g. 1234,50 becomes
            // "1234.50". Other currencies truncate toward zero: 1234.99 gives "1234" and -5.7
            // gives "-5".
            if (Globals.KodMeny == "EUR")
            {
                return castka.ToString().Replace(",", ".");
            }
            else
            {
                return ((long)Math.Truncate(castka)).ToString();
            }
        }

        /// <summary>
        /// The root object of the input JSON; only the "data" property is mapped explicitly.
        /// </summary>
        public class BankaData
        {
            public BankaDataFirma? Hlavicka { get; set; }
            [JsonProperty("data")]
            public List<BankaDataTransakce> Transakce { get; set; } = new List<BankaDataTransakce>();
        }

        public static string DatumUpr(DateTime datum, string format = "yyyy-MM-dd")
        {
            // An empty or null format falls back to the same year-month-day pattern.
            if (string.IsNullOrEmpty(format)) { format = "yyyy-MM-dd"; }
            return datum.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Xml(string hodnota)
        {
            // Escapes the XML special characters; a null input returns an empty string.
            return SecurityElement.Escape(hodnota) ?? string.Empty;

        }

    }
}
