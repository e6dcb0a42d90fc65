/*
 * Turns a phone number string into international + form and matches it against an embedded JSON
 * table of country calling codes and longer operator or area prefixes. The constructor strips
 * whitespace and either adds a default country code or turns a leading 00 into +. It then calls
 * GetRegion, which loads every row through GetAllRegions and picks the longest matching prefix;
 * the chosen row drives the split into Prefix and PhoneNumberWithoutPrefix. IsValid checks the
 * length and how the number matched. The static Validate wraps construction and IsValid, writes
 * the spaced database form back to the caller and exposes the matched row's fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using AlriDor.Extensions;

namespace AlriDor.SMSConnector
{
    /// <summary>
    /// All properties are get-only and are assigned only in the constructor, so the normalization
    /// and region split cannot change after an instance is built.
    /// </summary>
    public class TelefonniCislo
    {
        /// <summary>
        /// Steps run in a fixed order: whitespace removal, prefix normalization, choice of
        /// FullPhoneNumber, region lookup, then the split into prefix and remainder. Each step
        /// reads the string the previous one produced.
        /// </summary>
        public TelefonniCislo(string phoneNumber)
        {
            // A null input throws ArgumentNullException before any other work, so Validate callers
            // get the same exception for a null telefon.
            if (phoneNumber == null) throw new ArgumentNullException("phoneNumber");

            // The \s class matches tabs and line breaks as well as spaces, so input pasted across
            // lines is joined into one digit run, e.g. "+420 777 123 456" becomes "+420777123456".
            phoneNumber = System.Text.RegularExpressions.Regex.Replace(phoneNumber, @"\s+", ""); // Odstranim všechny mezery

            // This stripped but not yet normalized value stays as the final FullPhoneNumber
            // whenever the normalized form is longer than 13 characters; see the length check
            // below.
            this.FullPhoneNumber = phoneNumber;

            // Three cases are handled: a leading + is kept as is, a leading 00 becomes +, and
            // anything else is treated as a national number that needs a country code.
            if (phoneNumber.SafeSubstring(0, 1) != "+")//Pokud není číslo dle standardu odzačené +...
            {
                // Only a literal double zero counts as an international prefix; a number with a
                // single leading 0 falls into the national branch below.
                if (phoneNumber.SafeSubstring(0, 2) != "00")
                {
                    // A national number gets +421 when Zakaznik.IsSR() returns true and +420
                    // otherwise, so "777123456" becomes "+420777123456". Nothing strips a national
                    // leading 0, so "0777123456" becomes "+4200777123456".
                    phoneNumber = (Zakaznik.IsSR() ? "+421" : "+420") + phoneNumber;
                }
                else
                {
                    // Drops the two zeros and adds +, so "00421905123456" becomes "+421905123456".
                    phoneNumber = "+" + phoneNumber.Substring(2);
                }
            }



            // Thirteen characters is also the upper bound IsValid accepts. A longer normalized
            // number leaves FullPhoneNumber in its raw stripped form: "1234567890" normalizes to
            // "+4201234567890" (14 characters), so FullPhoneNumber stays "1234567890". IsValid
            // always rejects such a value, because it either exceeds 13 characters or lacks the
            // leading + that the final region check requires.
            if (phoneNumber.Length <= 13)
            {
                // Replaces the raw value with the normalized + form, which is what IsValid and
                // DbFormatedPhoneNumber expect in the normal case.
                this.FullPhoneNumber = phoneNumber;
            }

            // The lookup uses FullPhoneNumber, not the local phoneNumber, so an over-long input is
            // matched in its raw form. Such raw forms can match at all only because GetRegion also
            // accepts a 00 prefix and bare digits.
            this.Region = GetRegion(this.FullPhoneNumber);

            // Without a region nothing below runs, and Prefix, PhoneNumberWithoutPrefix,
            // FullPhoneNumberWithNormalizedPrefix and DbFormatedPhoneNumber keep their default
            // null.
            if (this.Region != null)
            {
                // Uses the country-level Predvolba, not the longer PredvolbaDlouha, so a number
                // matched to an operator row such as 420777 still gets Prefix "+420".
                this.Prefix = "+" + this.Region.Predvolba;
                // The count passed to Right is the number of characters after the first occurrence
                // of Predvolba in the normalized phoneNumber. For "+420777123456", IndexOf("420")
                // is 1, so 13 - (1 + 3) = 9, giving "777123456". It reads the normalized
                // phoneNumber even when Region was found from the raw FullPhoneNumber.
                this.PhoneNumberWithoutPrefix =
                 phoneNumber.Right(phoneNumber.Length - (phoneNumber.IndexOf(this.Region.Predvolba) + this.Region.Predvolba.Length));

                // Rebuilds the number as + country code plus remainder, e.g. "+420777123456"; for
                // a normally prefixed input this equals the normalized phoneNumber.
                this.FullPhoneNumberWithNormalizedPrefix = this.Prefix + this.PhoneNumberWithoutPrefix;
                // Same two parts separated by one space, e.g. "+420 777123456"; this is the value
                // Validate hands back to its caller through the ref argument.
                this.DbFormatedPhoneNumber = $"{this.Prefix} {this.PhoneNumberWithoutPrefix}";
            }

        }
        private const string NormalizedPrefix = "+";
        private static readonly IEnumerable<string> Prefixes = new[] { "+", "00" };

        /// <summary>
        /// Each access rebuilds the whole string from the literal, and GetAllRegions parses it
        /// again on every call; no parsed form is kept.
        /// </summary>
        public static string _jsonRegions
        {
            get
            {
                // Each inner array is one row: country name, three-letter code, numeric code,
                // country calling code (Predvolba), a longer prefix that starts with that code
                // (PredvolbaDlouha), and an operator or area label that is empty for country-level
                // rows. Removing every space also strips spaces inside the text values, so "Czech
                // Republic" arrives as "CzechRepublic". Some longer prefixes appear twice, such as
                // 42054; GetRegion then returns the earlier row.
                return
        @"[[""Czech Republic"", ""CZE"", 203, ""420"", ""420"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420799"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420797"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420794"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420793"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420792"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420791"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420790"", ""Ufon""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420779"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420778"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420777"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420776"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420775"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420774"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420773"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420772"", ""IPEX""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420771"", ""Canistec""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420770"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420739"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420738"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420737"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420736"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420735"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420734"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420733"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420732"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420731"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420730"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420729"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420728"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420727"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420726"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420725"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420724"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420723"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420722"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420721"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420720"", """"],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420705"", ""ČEZ Prodej, s.r.o.""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420704"", ""SAZKA a.s.""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420703"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420702"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420608"", ""Vodafone""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420607"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420606"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420605"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420604"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420603"", ""T-Mobile""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420602"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420601"", ""O2""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42057"", ""Region Zlinsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42037"", ""Plzen""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42059"", ""Region Moravskoslezsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42058"", ""Region Olomoucky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42056"", ""Region Vysocina""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42055"", ""Region Moravskoslezsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42054"", ""Brno""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42054"", ""Region Jihomoravsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42053"", ""Region Jihomoravsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42051"", ""Region Jihomoravsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42049"", ""Region Kralovehradecky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42048"", ""Region Liberecky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42047"", ""Region Ustecky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42046"", ""Region Pardubicky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42041"", ""Region Ustecky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42039"", ""Region Jihocesky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42038"", ""Region Jihocesky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42037"", ""Region Plzensky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42035"", ""Region Karlovarsky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42032"", ""Region Stredocesky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""42031"", ""Region Stredocesky""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""4202"", ""Praha (Prague)""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420910"", ""VoIP""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""4209522"", ""Všeobecná zdravotní pojišťovna""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""4209555"", ""Komerční banka (KB)""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""4209567"", ""Česká spořitelna (ČS)""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420972"", ""Czech Railways""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420973"", ""Ministry of Defence""],
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420974"", ""Ministry of the Interior""],                                
                                [""Czech Republic"", ""CZE"", 203, ""420"", ""420952"", ""Negeografické číslo""],
                                [""Puerto Rico"", ""PRI"", 630, ""1"", ""1939"", """"],
                                [""Jamaica"", ""JAM"", 388, ""1"", ""1876"", """"],
                                [""Saint Kitts and Nevis"", ""KNA"", 659, ""1"", ""1869"", """"],
                                [""Trinidad and Tobago"", ""TTO"", 780, ""1"", ""1868"", """"],
                                [""Dominican Republic"", ""DOM"", 214, ""1"", ""1849"", """"],
                                [""Dominican Republic"", ""DOM"", 214, ""1"", ""1829"", """"],
                                [""Dominican Republic"", ""DOM"", 214, ""1"", ""1809"", """"],
                                [""Puerto Rico"", ""PRI"", 630, ""1"", ""1787"", """"],
                                [""Saint Vincent and the Grenadines"", ""VCT"", 670, ""1"", ""1784"", """"],
                                [""Dominica"", ""DMA"", 212, ""1"", ""1767"", """"],
                                [""Saint Lucia"", ""LCA"", 662, ""1"", ""1758"", """"],
                                [""Sint Maarten"", ""SXM"", 534, ""1"", ""1721"", """"],
                                [""American Samoa"", ""ASM"", 16, ""1"", ""1684"", """"],
                                [""Guam"", ""GUM"", 316, ""1"", ""1671"", """"],
                                [""Northern Mariana Islands"", ""MNP"", 580, ""1"", ""1670"", """"],
                                [""Montserrat"", ""MSR"", 500, ""1"", ""1664"", """"],
                                [""Turks and Caicos Islands"", ""TCA"", 796, ""1"", ""1649"", """"],
                                [""Grenada"", ""GRD"", 308, ""1"", ""1473"", """"],
                                [""Bermuda"", ""BMU"", 60, ""1"", ""1441"", """"],
                                [""Cayman Islands"", ""CYM"", 136, ""1"", ""1345"", """"],
                                [""US Virgin Islands"", ""VIR"", 850, ""1"", ""1340"", """"],
                                [""British Virgin Islands"", ""VGB"", 92, ""1"", ""1284"", """"],
                                [""Antigua and Barbuda"", ""ATG"", 28, ""1"", ""1268"", """"],
                                [""Anguilla"", ""AIA"", 660, ""1"", ""1264"", """"],
                                [""Barbados"", ""BRB"", 52, ""1"", ""1246"", """"],
                                [""Bahamas"", ""BHS"", 44, ""1"", ""1242"", """"],
                                [""Uzbekistan"", ""UZB"", 860, ""998"", ""998"", """"],
                                [""Kyrgyzstan"", ""KGZ"", 417, ""996"", ""996"", """"],
                                [""Georgia"", ""GEO"", 268, ""995"", ""995"", """"],
                                [""Azerbaijan"", ""AZE"", 31, ""994"", ""994"", """"],
                                [""Turkmenistan"", ""TKM"", 795, ""993"", ""993"", """"],
                                [""Tajikistan"", ""TJK"", 762, ""992"", ""992"", """"],
                                [""Nepal"", ""NPL"", 524, ""977"", ""977"", """"],
                                [""Mongolia"", ""MNG"", 496, ""976"", ""976"", """"],
                                [""Bhutan"", ""BTN"", 64, ""975"", ""975"", """"],
                                [""Qatar"", ""QAT"", 634, ""974"", ""974"", """"],
                                [""Bahrain"", ""BHR"", 48, ""973"", ""973"", """"],
                                [""Israel"", ""ISR"", 376, ""972"", ""972"", """"],
                                [""United Arab Emirates"", ""ARE"", 784, ""971"", ""971"", """"],
                                [""Palestine"", ""PSE"", 275, ""970"", ""970"", """"],
                                [""Oman"", ""OMN"", 512, ""968"", ""968"", """"],
                                [""Yemen"", ""YEM"", 887, ""967"", ""967"", """"],
                                [""Saudi Arabia"", ""SAU"", 682, ""966"", ""966"", """"],
                                [""Kuwait"", ""KWT"", 414, ""965"", ""965"", """"],
                                [""Iraq"", ""IRQ"", 368, ""964"", ""964"", """"],
                                [""Syria"", ""SYR"", 760, ""963"", ""963"", """"],
                                [""Jordan"", ""JOR"", 400, ""962"", ""962"", """"],
                                [""Lebanon"", ""LBN"", 422, ""961"", ""961"", """"],
                                [""Maldives"", ""MDV"", 462, ""960"", ""960"", """"],
                                [""Taiwan"", ""TWN"", 158, ""886"", ""886"", """"],
                                [""Bangladesh"", ""BGD"", 50, ""880"", ""880"", """"],
                                [""Laos"", ""LAO"", 418, ""856"", ""856"", """"],
                                [""Cambodia"", ""KHM"", 116, ""855"", ""855"", """"],
                                [""Macau"", ""MAC"", 446, ""853"", ""853"", """"],
                                [""Hong Kong"", ""HKG"", 344, ""852"", ""852"", """"],
                                [""North Korea"", ""PRK"", 408, ""850"", ""850"", """"],
                                [""Marshall Islands"", ""MHL"", 584, ""692"", ""692"", """"],
                                [""Micronesia"", ""FSM"", 583, ""691"", ""691"", """"],
                                [""Tokelau"", ""TKL"", 772, ""690"", ""690"", """"],
                                [""French Polynesia"", ""PYF"", 258, ""689"", ""689"", """"],
                                [""Tuvalu"", ""TUV"", 798, ""688"", ""688"", """"],
                                [""New Caledonia"", ""NCL"", 540, ""687"", ""687"", """"],
                                [""Kiribati"", ""KIR"", 296, ""686"", ""686"", """"],
                                [""Samoa"", ""WSM"", 882, ""685"", ""685"", """"],
                                [""Niue"", ""NIU"", 570, ""683"", ""683"", """"],
                                [""Cook Islands"", ""COK"", 184, ""682"", ""682"", """"],
                                [""Wallis and Futuna"", ""WLF"", 876, ""681"", ""681"", """"],
                                [""Palau"", ""PLW"", 585, ""680"", ""680"", """"],
                                [""Fiji"", ""FJI"", 242, ""679"", ""679"", """"],
                                [""Vanuatu"", ""VUT"", 548, ""678"", ""678"", """"],
                                [""Solomon Islands"", ""SLB"", 90, ""677"", ""677"", """"],
                                [""Tonga"", ""TON"", 776, ""676"", ""676"", """"],
                                [""Papua New Guinea"", ""PNG"", 598, ""675"", ""675"", """"],
                                [""Nauru"", ""NRU"", 520, ""674"", ""674"", """"],
                                [""Brunei"", ""BRN"", 96, ""673"", ""673"", """"],
                                [""Antarctica"", ""ATA"", 10, ""672"", ""672"", """"],
                                [""East Timor"", ""TLS"", 626, ""670"", ""670"", """"],
                                [""Curacao"", ""CUW"", 531, ""599"", ""599"", """"],
                                [""Netherlands Antilles"", ""ANT"", 530, ""599"", ""599"", """"],
                                [""Uruguay"", ""URY"", 858, ""598"", ""598"", """"],
                                [""Suriname"", ""SUR"", 740, ""597"", ""597"", """"],
                                [""Paraguay"", ""PRY"", 600, ""595"", ""595"", """"],
                                [""Ecuador"", ""ECU"", 218, ""593"", ""593"", """"],
                                [""Guyana"", ""GUY"", 328, ""592"", ""592"", """"],
                                [""Bolivia"", ""BOL"", 68, ""591"", ""591"", """"],
                                [""Saint Barthelemy"", ""BLM"", 652, ""590"", ""590"", """"],
                                [""Saint Martin"", ""MAF"", 663, ""1"", ""590"", """"],
                                [""Haiti"", ""HTI"", 332, ""509"", ""509"", """"],
                                [""Saint Pierre and Miquelon"", ""SPM"", 666, ""508"", ""508"", """"],
                                [""Panama"", ""PAN"", 591, ""507"", ""507"", """"],
                                [""Costa Rica"", ""CRI"", 188, ""506"", ""506"", """"],
                                [""Nicaragua"", ""NIC"", 558, ""505"", ""505"", """"],
                                [""Honduras"", ""HND"", 340, ""504"", ""504"", """"],
                                [""El Salvador"", ""SLV"", 222, ""503"", ""503"", """"],
                                [""Guatemala"", ""GTM"", 320, ""502"", ""502"", """"],
                                [""Belize"", ""BLZ"", 84, ""501"", ""501"", """"],
                                [""Falkland Islands"", ""FLK"", 238, ""500"", ""500"", """"],
                                [""Liechtenstein"", ""LIE"", 438, ""423"", ""423"", """"],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""421"", """"],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42190"", ""Mobile operator""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42191"", ""Mobile operator""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42192"", ""Mobile operator""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42193"", ""Mobile operator""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42194"", ""Mobile operator""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42195"", ""Mobile operator""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""4212"", ""Bratislava""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42131"", ""Dunajská Streda""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42132"", ""Trenčín""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42133"", ""Trnava""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42134"", ""Senica""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42135"", ""Nové Zámky""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42136"", ""Levice""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42137"", ""Nitra""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42138"", ""Topoľčany""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42141"", ""Žilina""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42142"", ""Považská Bystrica""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42143"", ""Martin""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42144"", ""Liptovský Mikuláš""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42145"", ""Zvolen""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42146"", ""Prievidza""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42147"", ""Lučenec""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42148"", ""Banská Bystrica""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42151"", ""Prešov""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42152"", ""Poprad""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42153"", ""Spišská Nová Ves""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42154"", ""Bardejov""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42155"", ""Košice""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42156"", ""Michalovce""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42157"", ""Humenné""],
                                [""Slovakia"", ""SVK"", 703, ""421"", ""42158"", ""Rožňava""],
                                [""Macedonia"", ""MKD"", 807, ""389"", ""389"", """"],
                                [""Bosnia and Herzegovina"", ""BIH"", 70, ""387"", ""387"", """"],
                                [""Slovenia"", ""SVN"", 705, ""386"", ""386"", """"],
                                [""Croatia"", ""HRV"", 191, ""385"", ""385"", """"],
                                [""Kosovo"", ""XKX"", 0, ""383"", ""383"", """"],
                                [""Montenegro"", ""MNE"", 499, ""382"", ""382"", """"],
                                [""Serbia"", ""SRB"", 688, ""381"", ""381"", """"],
                                [""Ukraine"", ""UKR"", 804, ""380"", ""380"", """"],
                                [""Vatican"", ""VAT"", 336, ""39"", ""379"", """"],
                                [""San Marino"", ""SMR"", 674, ""378"", ""378"", """"],
                                [""Monaco"", ""MCO"", 492, ""377"", ""377"", """"],
                                [""Andorra"", ""AND"", 20, ""376"", ""376"", """"],
                                [""Belarus"", ""BLR"", 112, ""375"", ""375"", """"],
                                [""Armenia"", ""ARM"", 51, ""374"", ""374"", """"],
                                [""Moldova"", ""MDA"", 498, ""373"", ""373"", """"],
                                [""Estonia"", ""EST"", 233, ""372"", ""372"", """"],
                                [""Latvia"", ""LVA"", 428, ""371"", ""371"", """"],
                                [""Lithuania"", ""LTU"", 440, ""370"", ""370"", """"],
                                [""Bulgaria"", ""BGR"", 100, ""359"", ""359"", """"],
                                [""Finland"", ""FIN"", 246, ""358"", ""358"", """"],
                                [""Cyprus"", ""CYP"", 196, ""357"", ""357"", """"],
                                [""Malta"", ""MLT"", 470, ""356"", ""356"", """"],
                                [""Albania"", ""ALB"", 8, ""355"", ""355"", """"],
                                [""Iceland"", ""ISL"", 352, ""354"", ""354"", """"],
                                [""Ireland"", ""IRL"", 372, ""353"", ""353"", """"],
                                [""Luxembourg"", ""LUX"", 442, ""352"", ""352"", """"],
                                [""Portugal"", ""PRT"", 620, ""351"", ""351"", """"],
                                [""Gibraltar"", ""GIB"", 292, ""350"", ""350"", """"],
                                [""Greenland"", ""GRL"", 304, ""299"", ""299"", """"],
                                [""Faroe Islands"", ""FRO"", 234, ""298"", ""298"", """"],
                                [""Aruba"", ""ABW"", 533, ""297"", ""297"", """"],
                                [""Eritrea"", ""ERI"", 232, ""291"", ""291"", """"],
                                [""Saint Helena"", ""SHN"", 654, ""290"", ""290"", """"],
                                [""Comoros"", ""COM"", 174, ""269"", ""269"", """"],
                                [""Swaziland"", ""SWZ"", 748, ""268"", ""268"", """"],
                                [""Botswana"", ""BWA"", 72, ""267"", ""267"", """"],
                                [""Lesotho"", ""LSO"", 426, ""266"", ""266"", """"],
                                [""Malawi"", ""MWI"", 454, ""265"", ""265"", """"],
                                [""Namibia"", ""NAM"", 516, ""264"", ""264"", """"],
                                [""Zimbabwe"", ""ZWE"", 716, ""263"", ""263"", """"],
                                [""Mayotte"", ""MYT"", 175, ""262"", ""262"", """"],
                                [""Reunion"", ""REU"", 638, ""262"", ""262"", """"],
                                [""Madagascar"", ""MDG"", 450, ""261"", ""261"", """"],
                                [""Zambia"", ""ZMB"", 894, ""260"", ""260"", """"],
                                [""Mozambique"", ""MOZ"", 508, ""258"", ""258"", """"],
                                [""Burundi"", ""BDI"", 108, ""257"", ""257"", """"],
                                [""Uganda"", ""UGA"", 800, ""256"", ""256"", """"],
                                [""Tanzania"", ""TZA"", 834, ""255"", ""255"", """"],
                                [""Isle of Man"", ""IMN"", 833, ""44"", ""441624"", """"],
                                [""Jersey"", ""JEY"", 832, ""44"", ""441534"", """"],
                                [""Guernsey"", ""GGY"", 831, ""44"", ""441481"", """"],
                                [""Kenya"", ""KEN"", 404, ""254"", ""254"", """"],
                                [""Djibouti"", ""DJI"", 262, ""253"", ""253"", """"],
                                [""Somalia"", ""SOM"", 706, ""252"", ""252"", """"],
                                [""Ethiopia"", ""ETH"", 231, ""251"", ""251"", """"],
                                [""Rwanda"", ""RWA"", 646, ""250"", ""250"", """"],
                                [""Sudan"", ""SDN"", 729, ""249"", ""249"", """"],
                                [""Seychelles"", ""SYC"", 690, ""248"", ""248"", """"],   
                                [""British Indian Ocean Territory"", ""IOT"", 86, ""246"", ""246"", """"],
                                [""Guinea-Bissau"", ""GNB"", 624, ""245"", ""245"", """"],
                                [""Angola"", ""AGO"", 24, ""244"", ""244"", """"],
                                [""Democratic Republic of the Congo"", ""COD"", 180, ""243"", ""243"", """"],
                                [""Republic of the Congo"", ""COG"", 178, ""242"", ""242"", """"],
                                [""Gabon"", ""GAB"", 266, ""241"", ""241"", """"],
                                [""Equatorial Guinea"", ""GNQ"", 226, ""240"", ""240"", """"],
                                [""Sao Tome and Principe"", ""STP"", 678, ""239"", ""239"", """"],
                                [""Cape Verde"", ""CPV"", 132, ""238"", ""238"", """"],
                                [""Cameroon"", ""CMR"", 120, ""237"", ""237"", """"],
                                [""Central African Republic"", ""CAF"", 140, ""236"", ""236"", """"],
                                [""Chad"", ""TCD"", 148, ""235"", ""235"", """"],
                                [""Nigeria"", ""NGA"", 566, ""234"", ""234"", """"],
                                [""Ghana"", ""GHA"", 288, ""233"", ""233"", """"],
                                [""Sierra Leone"", ""SLE"", 694, ""232"", ""232"", """"],
                                [""Liberia"", ""LBR"", 430, ""231"", ""231"", """"],
                                [""Mauritius"", ""MUS"", 480, ""230"", ""230"", """"],
                                [""Benin"", ""BEN"", 204, ""229"", ""229"", """"],
                                [""Togo"", ""TGO"", 768, ""228"", ""228"", """"],
                                [""Niger"", ""NER"", 562, ""227"", ""227"", """"],
                                [""Burkina Faso"", ""BFA"", 854, ""226"", ""226"", """"],
                                [""Ivory Coast"", ""CIV"", 384, ""225"", ""225"", """"],
                                [""Guinea"", ""GIN"", 324, ""224"", ""224"", """"],
                                [""Mali"", ""MLI"", 466, ""223"", ""223"", """"],
                                [""Mauritania"", ""MRT"", 478, ""222"", ""222"", """"],
                                [""Senegal"", ""SEN"", 686, ""221"", ""221"", """"],
                                [""Gambia"", ""GMB"", 270, ""220"", ""220"", """"],
                                [""Libya"", ""LBY"", 434, ""218"", ""218"", """"],
                                [""Tunisia"", ""TUN"", 788, ""216"", ""216"", """"],
                                [""Algeria"", ""DZA"", 12, ""213"", ""213"", """"],
                                [""Morocco"", ""MAR"", 504, ""212"", ""212"", """"],
                                [""Western Sahara"", ""ESH"", 732, ""212"", ""212"", """"],
                                [""South Sudan"", ""SSD"", 728, ""211"", ""211"", """"],
                                [""Iran"", ""IRN"", 364, ""98"", ""98"", """"],
                                [""Myanmar"", ""MMR"", 104, ""95"", ""95"", """"],
                                [""Sri Lanka"", ""LKA"", 144, ""94"", ""94"", """"],
                                [""Afghanistan"", ""AFG"", 4, ""93"", ""93"", """"],
                                [""Pakistan"", ""PAK"", 586, ""92"", ""92"", """"],
                                [""India"", ""IND"", 356, ""91"", ""91"", """"],
                                [""Turkey"", ""TUR"", 792, ""90"", ""90"", """"],
                                [""China"", ""CHN"", 156, ""86"", ""86"", """"],
                                [""Vietnam"", ""VNM"", 704, ""84"", ""84"", """"],
                                [""South Korea"", ""KOR"", 410, ""82"", ""82"", """"],
                                [""Japan"", ""JPN"", 392, ""81"", ""81"", """"],
                                [""Thailand"", ""THA"", 764, ""66"", ""66"", """"],
                                [""Singapore"", ""SGP"", 702, ""65"", ""65"", """"],
                                [""New Zealand"", ""NZL"", 554, ""64"", ""64"", """"],
                                [""Pitcairn"", ""PCN"", 612, ""64"", ""64"", """"],
                                [""Philippines"", ""PHL"", 608, ""63"", ""63"", """"],
                                [""Indonesia"", ""IDN"", 360, ""62"", ""62"", """"],
                                [""Australia"", ""AUS"", 36, ""61"", ""61"", """"],
                                [""Christmas Island"", ""CXR"", 162, ""61"", ""61"", """"],
                                [""Cocos Islands"", ""CCK"", 166, ""61"", ""61"", """"],
                                [""Malaysia"", ""MYS"", 458, ""60"", ""60"", """"],
                                [""Venezuela"", ""VEN"", 862, ""58"", ""58"", """"],
                                [""Colombia"", ""COL"", 170, ""57"", ""57"", """"],
                                [""Chile"", ""CHL"", 152, ""56"", ""56"", """"],
                                [""Brazil"", ""BRA"", 76, ""55"", ""55"", """"],
                                [""Argentina"", ""ARG"", 32, ""54"", ""54"", """"],
                                [""Cuba"", ""CUB"", 192, ""53"", ""53"", """"],
                                [""Mexico"", ""MEX"", 484, ""52"", ""52"", """"],
                                [""Peru"", ""PER"", 604, ""51"", ""51"", """"],
                                [""Germany"", ""DEU"", 276, ""49"", ""49"", """"],
                                [""Poland"", ""POL"", 616, ""48"", ""48"", """"],
                                [""Norway"", ""NOR"", 578, ""47"", ""47"", """"],
                                [""Svalbard and Jan Mayen"", ""SJM"", 744, ""47"", ""47"", """"],
                                [""Sweden"", ""SWE"", 752, ""46"", ""46"", """"],
                                [""Denmark"", ""DNK"", 208, ""45"", ""45"", """"],
                                [""United Kingdom"", ""GBR"", 826, ""44"", ""44"", """"],
                                [""Austria"", ""AUT"", 40, ""43"", ""43"", """"],
                                [""Switzerland"", ""CHE"", 756, ""41"", ""41"", """"],
                                [""Romania"", ""ROU"", 642, ""40"", ""40"", """"],
                                [""Italy"", ""ITA"", 380, ""39"", ""39"", """"],
                                [""Hungary"", ""HUN"", 348, ""36"", ""36"", """"],
                                [""Spain"", ""ESP"", 724, ""34"", ""34"", """"],
                                [""France"", ""FRA"", 250, ""33"", ""33"", """"],
                                [""Belgium"", ""BEL"", 56, ""32"", ""32"", """"],
                                [""Netherlands"", ""NLD"", 528, ""31"", ""31"", """"],
                                [""Greece"", ""GRC"", 300, ""30"", ""30"", """"],
                                [""South Africa"", ""ZAF"", 710, ""27"", ""27"", """"],
                                [""Egypt"", ""EGY"", 818, ""20"", ""20"", """"],
                                [""Kazakhstan"", ""KAZ"", 398, ""7"", ""7"", """"],
                                [""Russia"", ""RUS"", 643, ""7"", ""7"", """"],
                                [""Canada"", ""CAN"", 124, ""1"", ""1"", """"],
                                [""United States"", ""USA"", 840, ""1"", ""1"", """"]]"
                    .Replace("\r\n", "")
                    .Replace(" ", "");
            }
        }

        /// <summary>
        /// Row chosen by GetRegion from FullPhoneNumber, or null when no prefix in the table
        /// matches.
        /// </summary>
        public TelefonRegion Region { get; }

        /// <summary>
        /// Plus sign followed by the region's country-level code, e.g. "+420"; null without a
        /// region.
        /// </summary>
        public string Prefix { get; }
        /// <summary>
        /// The normalized + form when it has at most 13 characters, otherwise the
        /// whitespace-stripped raw input; it is set on every successful construction.
        /// </summary>
        public string FullPhoneNumber { get; }
        /// <summary>
        /// Digits that follow the country code in the normalized number, e.g. "777123456"; null
        /// without a region.
        /// </summary>
        public string PhoneNumberWithoutPrefix { get; }
        public string FullPhoneNumberWithNormalizedPrefix { get; }
        public string DbFormatedPhoneNumber { get; }



        /// <summary>
        /// Seřazení volby regionu podle nejlepší shody
        /// </summary>
        public static TelefonRegion GetRegion(string phone)
        {
            // Only plain spaces are removed here, unlike the constructor's whitespace regex. The
            // constructor passes a value that already has no whitespace, and a null phone fails at
            // this Replace call.
            phone = phone.Replace(" ", "");
            TelefonRegion res = null;
            // Parses the full table on each call; lookups share no state.
            List<TelefonRegion> regions = GetAllRegions();
            // A row matches when the number starts with its PredvolbaDlouha preceded by +, by 00,
            // or by nothing. So "+420777123456", "00420777123456" and "420777123456" all match
            // both the 420777 row and the 420 row. The bare form also lets an unprefixed number
            // match any country code its first digits happen to equal.
            List<TelefonRegion> founded = regions.FindAll(x => phone.StartsWith("+" + x.PredvolbaDlouha) || phone.StartsWith("00" + x.PredvolbaDlouha) || phone.StartsWith(x.PredvolbaDlouha));
            if (founded.Count > 0)
            {
                // The longest prefix wins, so operator row 420777 beats country row 420. Ties on
                // length are ordered by prefix text, and identical prefixes keep table order
                // because LINQ ordering is stable. For "+18761234567" the candidates are the rows
                // with 1 and the 1876 row, giving the Jamaica row.
                res = founded.OrderByDescending(x => x.PredvolbaDlouha.Length).ThenBy(x => x.PredvolbaDlouha).First();
            }
            else
            {
                // Fallback when no longer prefix matched: the same three forms are tried against
                // the country-level Predvolba instead.
                founded = regions.FindAll(x => phone.StartsWith("+" + x.Predvolba) || phone.StartsWith("00" + x.Predvolba) || phone.StartsWith(x.Predvolba));
                if (founded.Count > 0)
                {
                    // Prefers a row whose two prefixes are equal, that is a country-level row,
                    // taking the first such row in table order.
                    var drzavnaE164 = founded.FirstOrDefault(x => x.PredvolbaDlouha == x.Predvolba);
                    // Without a country-level row among the matches, the shortest PredvolbaDlouha
                    // is taken, with ties broken by its text.
                    if (drzavnaE164 == null) drzavnaE164 = founded.OrderBy(x => x.PredvolbaDlouha.Length).ThenBy(x => x.PredvolbaDlouha).First();
                    res = drzavnaE164;
                }
            }

            // Null when neither pass found a row; the constructor then skips the prefix split.
            return res;
        }

        /// <summary>
        /// Builds one TelefonRegion per inner array of _jsonRegions, keeping table order, which
        /// decides identical-prefix ties in GetRegion.
        /// </summary>
        public static List<TelefonRegion> GetAllRegions()
        {
            List<TelefonRegion> res = new List<TelefonRegion>();
            //https://stackoverflow.com/questions/804200/parsing-json-with-net-3-5
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The deserialized value is walked as a sequence of inner arrays whose entries are
            // read by position, not by name.
            dynamic x = oSerializer.Deserialize<dynamic>(_jsonRegions);
            foreach (var item in x)
            {
                // Positions 0 to 5 map in order to Stat, KodZeme, KodZemeCiselny, Predvolba,
                // PredvolbaDlouha and Operator. Convert.ToInt32 turns whatever numeric type the
                // serializer produced for the third column into an int.
                TelefonRegion reg = new TelefonRegion
                {
                    Stat = item[0],
                    KodZeme = item[1],
                    KodZemeCiselny = Convert.ToInt32(item[2]),
                    Predvolba = item[3],
                    PredvolbaDlouha = item[4],
                    Operator = item[5]
                };

                res.Add(reg);
            }

            return res;
        }

        /// <summary>
        /// Short form for callers that need only the verdict and message; it delegates to the full
        /// overload and discards the region details, so telefon is still rewritten.
        /// </summary>
        public static bool Validate(ref string telefon, out string message)
        {
            return Validate(ref telefon, out message, out string _, out _, out _, out _, out _);
        }

        /// <summary>
        /// Validates and reformats in one call: telefon is replaced by the spaced database form,
        /// and the out values describe the matched table row.
        /// </summary>
        public static bool Validate(ref string telefon, out string message, out string kodZeme, out string zeme,
            out string predvolbaZeme, out string predvolbaRegion, out string region)
        {
            // A null telefon throws ArgumentNullException from the constructor before any out
            // value is assigned.
            var telefonniCislo = new TelefonniCislo(telefon);

            var isValid = telefonniCislo.IsValid(out message);

            // Assigned whatever IsValid returned, so an invalid but matched number still comes
            // back as e.g. "+420 123456789". When no row matched, this writes null into telefon.
            telefon = telefonniCislo.DbFormatedPhoneNumber;

            // All five details come from the matched row and are null when Region is null. The
            // region output receives the Operator label, which is empty for country-level rows and
            // has no spaces because the table's spaces are removed.
            kodZeme = telefonniCislo.Region?.KodZeme;
            predvolbaZeme = telefonniCislo.Region?.Predvolba;
            predvolbaRegion = telefonniCislo.Region?.PredvolbaDlouha;
            zeme = telefonniCislo.Region?.Stat;
            region = telefonniCislo.Region?.Operator;

            return isValid;
        }

        /// <summary>
        /// Runs every check and accumulates messages, so one call can report both a length problem
        /// and a prefix problem. The message is empty exactly when the result is true.
        /// </summary>
        public bool IsValid(out string message)
        {
            bool isValid = true;
            message = "";
            // Accepts 9 to 13 characters including the leading +; "+420777123456" has 13. The
            // first message is assigned and later ones are appended, each ending with a space.
            if (this.FullPhoneNumber.Length < 9 || this.FullPhoneNumber.Length > 13)
            {
                message = "Délka čísla je nesprávná. ";
                isValid = false;
            }

            // The region checks form one else-if chain, so at most one region message is added
            // after the length message.
            if (this.Region == null)
            {
                message += "Předčíslí neodpovídá formátu žádné země. ";
                isValid = false;
            }
            else if (this.Region.KodZemeCiselny == 203 && this.Region.Predvolba == this.Region.PredvolbaDlouha)
            {
                // A Czech number that matched only the country-level 420 row (KodZemeCiselny 203
                // in the table) has no known operator or area prefix and is rejected. For example,
                // "+420123456789" matches no longer 420 prefix.
                message += "Číslo s českou předvolbou neodpovídá žádnému známému operátoru / regionu. ";
                isValid = false;
            }
            else if (this.Region.KodZemeCiselny == 703 && this.Region.Predvolba == this.Region.PredvolbaDlouha)
            {
                // Applies the same rule to Slovakia, whose rows carry KodZemeCiselny 703: only an
                // area or mobile prefix such as 42190 or 4212 makes the number acceptable.
                message += "Číslo se slovenskou předvolbou neodpovídá žádnému známému operátoru / regionu. ";
                isValid = false;
            }
            else if (!this.FullPhoneNumber.StartsWith("+" + this.Region.PredvolbaDlouha))
            {
                // Reached for every matched row not caught above. It requires FullPhoneNumber to
                // begin with + followed by the row's PredvolbaDlouha, so a FullPhoneNumber left in
                // raw form, without a leading +, always fails here.
                message += "Číslo neodpovídá žádnému známému regionu. ";
                isValid = false;
            }


            return isValid;
        }
    }
}
