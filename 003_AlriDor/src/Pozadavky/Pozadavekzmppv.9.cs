/*
 * Defines the fields of a staff-record change or new-employee request and checks their stored
 * values. getPole builds a fixed list of zmppv_pole definitions, each with a caption, a data key,
 * a group, a settings key and two default display modes. When it is given a request id of a
 * matching type, it also reads each field's mode from the workflow UI settings and the field's
 * stored value. Validate takes the base class result and passes it through _Validate, which
 * rebuilds that list for the request and lets every field add its own error messages. The
 * remaining nested types are plain data holders.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Web.Security;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Summary description for Pozadavek
    /// </summary>
    public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Plain holder pairing a request id with a name and two nullable dates; the parameterless
        /// constructor allows creation through property setters alone.
        /// </summary>
        public class cache_radek
        {
            public cache_radek() { }

            public cache_radek(int id_poz, string jmeno, DateTime? plati_od, DateTime? zapsan_od)
            {
                this.id_poz = id_poz;
                this.jmeno = jmeno;
                this.plati_od = plati_od;
                this.zapsan_od = zapsan_od;
            }

            public int id_poz { get; set; }
            public string jmeno { get; set; }
            public DateTime? plati_od { get; set; }
            public DateTime? zapsan_od { get; set; }
        }

        /// <summary>
        /// One allowance row; because castka_old carries JsonIgnore, the JSON form holds only the
        /// form amount castka, while the database amount stays server-side for comparison.
        /// </summary>
        public class priplatek
        {
            /// <summary>
            /// kod priplatku APP.t_priplatky
            /// </summary>
            public short kod { get; set; }
            /// <summary>
            /// castka z db
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public decimal? castka_old { get; set; }
            /// <summary>
            /// castka v udajich formulare
            /// </summary>
            public decimal? castka { get; set; }
            /// <summary>
            /// Datum začátku priplatku.
            /// </summary>
            public DateTime? plati_od { get; set; }
            public DateTime? plati_do { get; set; }
            /// <summary>
            /// edit/insert/delete podle toho co provest s  priplatkem do Abry
            /// </summary>
            public string zmena { get; set; }
        }

        public enum TypEditace
        {
            Insert,
            Update
        }

        public enum TypZadosti { NovyZamestnanec, ZmenaPPV, dleUMisto }

        /// <summary>
        /// Document attachment record: the nullable ids may be absent for a document not yet
        /// stored, md5 is kept as a string and informace carries the raw file bytes.
        /// </summary>
        public class dokument_p
        {
            public int? id_blob { get; set; }
            public int? id { get; set; }
            public string typ { get; set; }
            public string nazev { get; set; }
            public string pripona { get; set; }
            public string md5 { get; set; }
            public byte[] informace { get; set; }
        }

        /// <summary>
        /// One form field: data_field matches the key of a stored workflow value, nastaveni is the
        /// control key looked up in the UI settings, and default0 / default1 are the fallback modes
        /// for the nastupzam and zmppv request types respectively.
        /// </summary>
        public class zmppv_pole
        {
            public string nadpis { get; set; }
            public string data_field { get; set; }
            public string skupina { get; set; }
            public string nastaveni { get; set; }
            public string default0 { get; set; }
            public string default1 { get; set; }

            /// <summary>
            /// Loaded from WorkflowMaster / WorkflUISettings
            /// </summary>
            public string UN { get; set; }

            /// <summary>
            /// Raw DB value for this field
            /// </summary>
            public string dbValue { get; set; }

            /// <summary>
            /// Validators collection: vrací null pro valid, nebo chybovou hlášku
            /// </summary>
            public IList<Func<string, string>> Validators { get; private set; } = new List<Func<string, string>>();

            /// <summary>
            /// Leaves UN, dbValue and the validator list empty; until getPole loads data for a
            /// request, UN is null, so Validate's required check never fires on a freshly built
            /// field.
            /// </summary>
            public zmppv_pole(string nadpis, string data_field, string skupina, string nastaveni, string default0, string default1)
            {
                this.nadpis = nadpis;
                this.data_field = data_field;
                this.skupina = skupina;
                this.nastaveni = nastaveni;
                this.default0 = default0;
                this.default1 = default1;
            }

            /// <summary>
            /// Fluent helper to add validators
            /// </summary>
            public zmppv_pole AddValidator(Func<string, string> validator)
            {
                // Rejecting null here lets Validate invoke every stored entry without a null check
                // of its own.
                if (validator == null) throw new ArgumentNullException(nameof(validator));
                Validators.Add(validator);
                // Returning the same instance lets getPole chain the call straight onto the
                // constructor inside ret.Add.
                return this;
            }

            /// <summary>
            /// Validate this field using UN mode and validators.
            /// Returns true if OK.
            /// </summary>
            public bool Validate(ref ValidacePozadavku validace)
            {
                // Starts as valid and is only ever cleared; failures append messages but never
                // stop the method, so one call reports every problem of the field.
                bool ok = true;

                // Required check with decorator-friendly key
                if ((UN?.ToLower() == "required") && string.IsNullOrEmpty(dbValue))
                {
                    // UN is lowered before comparing, so a default of "Required" assigned
                    // unchanged in getPole still matches; a value of "  " was trimmed to "" when
                    // loaded, so it counts as missing here.
                    validace.AddErrorMessage(ReadGlobalResource.ZmenaTextu(nadpis + " [%je povinný údaj%]"));
                    ok = false;
                }

                // Additional validators
                if (Validators != null && Validators.Count > 0)
                {
                    // Validators run even after the required check failed; the built-in ones
                    // return null on empty input, so an empty required field yields only the
                    // required message.
                    for (int i = 0; i < Validators.Count; i++)
                    {
                        var val = Validators[i];
                        string res;
                        try
                        {
                            // dbValue may be null when no stored value matched this field; the
                            // built-in validators treat null as empty and pass it.
                            res = val(dbValue);
                        }
                        catch (Exception ex)
                        {
                            // if a validator itself throws, surface that as an error to be safe
                            validace.AddErrorMessage(ReadGlobalResource.ZmenaTextu(nadpis + " [%chyba validátoru%] " + ex.Message));
                            // res is never assigned on this path, so continue skips the result
                            // check below and moves to the next validator.
                            ok = false;
                            continue;
                        }

                        // Null or empty means the validator accepted the value; any other text is
                        // treated as a message key and run through ZmenaTextu before being added.
                        if (!string.IsNullOrEmpty(res))
                        {
                            // produce decorator-friendly message -> uses ReadGlobalResource.ZmenaTextu so translations can be applied
                            validace.AddErrorMessage(ReadGlobalResource.ZmenaTextu(res));
                            ok = false;
                        }
                    }
                }

                return ok;
            }

            // -------------------------------
            // Built-in validator factories
            // -------------------------------
            public static Func<string, string> EmailValidator(string message = "[%E-mail není platný%]")
            {
                // The returned closure captures message, so every field gets its own text;
                // whitespace-only input counts as empty and is left to the required check.
                return (value) =>
                {
                    if (string.IsNullOrWhiteSpace(value)) return null; // empty allowed (Required handled separately)
                    try
                    {
                        var addr = new System.Net.Mail.MailAddress(value.Trim());
                        // MailAddress throws if invalid
                        return null;
                    }
                    catch
                    {
                        return message;
                    }
                };
            }

            public static Func<string, string> CisloUctuValidator(string message = "[%Číslo účtu není platné%]")
            {
                // Unlike the e-mail check, the value is passed on untrimmed; only null, empty or
                // whitespace-only input is skipped before the shared account-number check.
                return (value) =>
                {
                    if (string.IsNullOrWhiteSpace(value)) return null;
                    // použijeme stávající Funkce.Validatory.ValidateCisloUctu
                    if (!AlriDor.Funkce.Validatory.ValidateCisloUctu(value)) return message;
                    return null;
                };
            }

            public static Func<string, string> IbanValidator(string message = "[%IBAN není platný%]")
            {
                return (value) =>
                {
                    // Same pattern as the other factories: empty input passes, anything else must
                    // satisfy the shared IBAN check or the given message is returned.
                    if (string.IsNullOrWhiteSpace(value)) return null;
                    if (!AlriDor.Funkce.Validatory.ValidateIban(value)) return message;
                    return null;
                };
            }

            public static Func<string, string> TelefonValidator(string message = "[%Telefonní číslo není platné%]")
            {
                return (value) =>
                {
                    // The phone number goes to the shared helper as stored; a null result from the
                    // lambda means valid.
                    if (string.IsNullOrWhiteSpace(value)) return null;
                    if (!AlriDor.Funkce.Validatory.ValidateTelefon(value)) return message;
                    return null;
                };
            }

            public static Func<string, string> RodneCisloValidator(string message = "[%Rodné číslo není platné%]")
            {
                return (value) =>
                {
                    // Birth-number checking is delegated whole to the shared helper; empty values
                    // return null so only UN decides whether the field is required.
                    if (string.IsNullOrWhiteSpace(value)) return null;
                    // používá centrální helper
                    if (!AlriDor.Funkce.Validatory.ValidateRodneCislo(value)) return message;
                    return null;
                };
            }
        }

        /// <summary>
        /// Without an id, or for a request of another type, the list is returned with UN and
        /// dbValue left null, which gives plain definitions in display order, grouped by skupina.
        /// </summary>
        public static List<zmppv_pole> getPole(int? id_poz = null)
        {
            var ret = new List<zmppv_pole>();
            
            // --- Basic Info ---
            ret.Add(new zmppv_pole("[%Rodné číslo%]", "rodne_cislo", "Zaměstnanec", "Rodné č", "Required", "ReadOnly")
                .AddValidator(zmppv_pole.RodneCisloValidator("[%Rodné číslo není platné%]")));
                
            // A null settings key sends this field down the branch in getPole that does not
            // consult the UI settings.
            ret.Add(new zmppv_pole("[%Osobní číslo%]", "os_cislo", "Zaměstnanec", null, "Hidden", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Jméno%]", "k_jmeno", "Zaměstnanec", "Jméno", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Příjmení%]", "prijmeni", "Zaměstnanec", "Jméno", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Titul před%]", "titul", "Zaměstnanec", "Titul", "Optional", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Titul za%]", "titul_za", "Zaměstnanec", "Titul", "Optional", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Rodné příjmení%]", "rodne_jmeno", "Zaměstnanec", "Rodné přijm", "Optional", "Hidden"));
            ret.Add(new zmppv_pole("[%Dřívější příjmení%]", "vsechna_prij", "Zaměstnanec", "Jiná přijm", "Optional", "Hidden"));

            // --- Contact ---
            ret.Add(new zmppv_pole("[%Telefon%]", "telefon", "Kontakt", "Tel", "Hidden", "Hidden")
                .AddValidator(zmppv_pole.TelefonValidator("[%Telefonní číslo není platné%]")));
                
            // Only the contact fields, the birth number and the IBAN/account fields carry format
            // validators; every other field is checked only for presence.
            ret.Add(new zmppv_pole("[%E-mail%]", "email", "Kontakt", "Email", "Hidden", "Hidden")
                .AddValidator(zmppv_pole.EmailValidator("[%E-mail není platný%]")));
                
            ret.Add(new zmppv_pole("[%Číslo účtu%]", "cislo_uctu", "Kontakt", "Účet", "Hidden", "Hidden")
                .AddValidator(zmppv_pole.CisloUctuValidator("[%Číslo účtu není platné%]")));
                
            ret.Add(new zmppv_pole("[%Kód banky%]", "kod_banky", "Kontakt", "Účet", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%IBAN%]", "iban", "Kontakt", "Iban", "Hidden", "Hidden")
                .AddValidator(zmppv_pole.IbanValidator("[%IBAN není platný%]")));
                
            ret.Add(new zmppv_pole("[%SWIFT%]", "swift", "Kontakt", "Iban", "Hidden", "Hidden"));

            // --- Education ---
            ret.Add(new zmppv_pole("[%Stupeň%]", "vzd_stupen", "Vzdělání", "Vzděl", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Obor%]", "vzd_obor", "Vzdělání", "Vzděl", "Hidden", "Hidden"));

            // --- Address (Trvale) ---
            ret.Add(new zmppv_pole("[%Ulice%]", "tr_ulice", "Bydliště", "Bydliště", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Č.P.%]", "tr_cislo", "Bydliště", "Bydliště", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Obec%]", "misto_trv", "Bydliště", "Bydliště", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Stát%]", "stat_adr", "Bydliště", "Bydl stat", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%PSČ%]", "psc_trv", "Bydliště", "Bydl psc", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Post Code%]", "trv_postcode", "Bydliště", "Bydl post", "Hidden", "Hidden"));

            // --- Address (Korespondence) ---
            ret.Add(new zmppv_pole("[%Ulice%]", "pr_ulice", "Doručovací", "Doručovací", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Č.P.%]", "pr_cislo", "Doručovací", "Doručovací", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Obec%]", "misto_prech", "Doručovací", "Doručovací", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Stát%]", "prech_stat_adr", "Doručovací", "Dor stat", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%PSČ%]", "psc_prech", "Doručovací", "Dor psc", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Post Code%]", "prech_postcode", "Doručovací", "Dor post", "Hidden", "Hidden"));

            // --- Evidence ---
            ret.Add(new zmppv_pole("[%Místo narození%]", "misto_narozeni", "Evidenční", "Místo nar", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Stát narození%]", "stat_nar", "Evidenční", "Stát nar", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Rodinný stav%]", "rodin_stav", "Evidenční", "Stav", "Required", "ReadOnly"));
            // Required for a new employee but hidden for a change: default0 serves nastupzam
            // requests and default1 serves zmppv requests.
            ret.Add(new zmppv_pole("[%Počet dětí%]", "deti_pro_duch", "Evidenční", "Pocet deti", "Required", "Hidden"));
            ret.Add(new zmppv_pole("[%Sátní příslušnost%]", "st_prisl", "Evidenční", "Stát", "Required", "ReadOnly"));

            ret.Add(new zmppv_pole("[%Číslo OP%]", "cislo_op", "Evidenční", "OP", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Číslo pasu%]", "cislo_pasu", "Evidenční", "Pas", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Č. dokladu k pobytu%]", "c_pov_pobytu", "Evidenční", "Č pobytu", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Povolení k pobytu%]", "vydal_povol_pobyt", "Evidenční", "Č pobytu", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Řidičský průkaz B%]", "rp", "Evidenční", "ŘP", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Zdr. pojišťovna%]", "zdrav_poj", "Evidenční", "Zdr poj", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Supeň invalidity%]", "inv_stupen", "Evidenční", "Invalid", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Invalidita od%]", "inv_od", "Evidenční", "Invalid", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Exekuce / Insolvence%]", "exekuce", "Evidenční", "Exekuce", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Kmenové středisko%]", "kmen_str", "Evidenční", "Kmen stř", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Datum nástupu%]", "datum_nastupu", "Evidenční", "Datum nást", "Required", "ReadOnly"));
            ret.Add(new zmppv_pole("[%Platnost změny od%]", "plati_od", "Evidenční", "Plati od", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Zdravotní postižení%]", "postizeni", "Evidenční", "Postizeni", "Hidden", "Hidden"));

            // --- Job ---
            ret.Add(new zmppv_pole("[%Pracovní místo%]", "id_pracmist", "Poměr", "Prac místo", "Required", "Optional"));
            ret.Add(new zmppv_pole("[%Přímý nadřízený%]", "primy_nadrizeny", "Poměr", "Přímý nad", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Pracovní středisko%]", "prac_str", "Poměr", "Prac stř", "Required", "Optional"));
            
            ret.Add(new zmppv_pole("[%Kmenové středisko%]", "kmen_str_p", "Poměr", "Kmen stř změna", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Divize%]", "divize", "Poměr", "Divize", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Skupina Středisek%]", "skup_str", "Poměr", "Skup str", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Druh poměru%]", "druh_pom_j", "Poměr", "Druh pom", "Required", "Hidden"));
            ret.Add(new zmppv_pole("[%Místo výkonu%]", "misto_vykonu", "Poměr", "Místo výkonu", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Skupina pracujících%]", "skup_prac", "Poměr", "Skup prac", "Optional", "Optional"));

            // Like os_cislo, this field has no settings key, so it never takes a mode from the UI
            // settings.
            ret.Add(new zmppv_pole("[%Typ tarifní tabulky%]", "typ_tt", "Poměr", null, "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Typ mzdy%]", "typ_mzdy", "Poměr", "Typ mzdy", "Required", "Optional"));
            ret.Add(new zmppv_pole("[%Třída%]", "trida", "Poměr", "Trida", "Optional", "Optional"));
            ret.Add(new zmppv_pole("[%Stupeň%]", "mzd_stup", "Poměr", "Stupen", "Optional", "Optional"));
            ret.Add(new zmppv_pole("[%Tarif%]", "tarif", "Poměr", "Tarif", "Required", "Optional"));
            
            ret.Add(new zmppv_pole("[%Osobní příplatek%]", "os_hodn", "Poměr", "Přípl", "Hidden", "Hidden"));
            // The caption is picked on each call by the current-customer check; the data key
            // prem_cast stays the same either way.
            ret.Add(new zmppv_pole(Zakaznik.IsCurrent("RALVAREX") ? "[%Bonus%]" : "[%Sazba prémií%]", "prem_cast", "Poměr", "Prémie", "Hidden", "Hidden"));
            // Helper row for Premium Type
            ret.Add(new zmppv_pole("[%Typ prémií%]", "typ_premii", "Poměr", "Typ prémií", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Příplatek za vedení%]", "pripl_vedeni", "Poměr", "Přípl Vedení", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Příplatek zvláštní%]", "pripl_zvlastni", "Poměr", "Přípl Zvláštní", "Hidden", "Hidden"));

            ret.Add(new zmppv_pole("[%Zahájení prac. poměru%]", "pp_datum_nastupu", "Poměr", "Zahájení p p", "Required", "Optional"));
            ret.Add(new zmppv_pole("[%Datum skutečného nástupu%]", "datum_skut_nast", "Poměr", "Skut nást", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Ukončení prac. poměru%]", "datum_ukonc", "Poměr", "Ukonč p p", "Hidden", "Hidden"));
            
            ret.Add(new zmppv_pole("[%Pracovní kategorie%]", "prac_kateg", "Poměr", "Prac kateg", "Required", "Optional"));
            ret.Add(new zmppv_pole("[%Kalendář%]", "typ_kal", "Poměr", "Kalendář", "Required", "Optional"));
            ret.Add(new zmppv_pole("[%Rozvrh%]", "smena", "Poměr", "Rozvrh", "Required", "Optional"));
            
            // Required in both defaults, so with no UI setting this daily workload must be filled
            // for both request types.
            ret.Add(new zmppv_pole("[%Skutečný denní úvazek%]", "hod_uvazek", "Poměr", "Skut úvazek", "Required", "Required"));
            ret.Add(new zmppv_pole("[%Zákonný denní úvazek%]", "zak_uvazek", "Poměr", "Zák úvazek", "Hidden", "Hidden"));
            ret.Add(new zmppv_pole("[%Smluvní podíl úvazku%]", "smluv_pom_uv", "Poměr", "Skut úvazek", "Required", "Required"));
            
            ret.Add(new zmppv_pole("[%Délka úvazku%]", "doba_uvazku", "Poměr", "Délka úvazku", "Required", "Optional"));
            ret.Add(new zmppv_pole("[%Zkušební doba%]", "zk_doba", "Poměr", "Zk doba", "Required", "Optional"));
            
            ret.Add(new zmppv_pole("[%CZ-ISCO%]", "jkz", "Poměr", "CZ-ISCO", "Optional", "Optional"));
            ret.Add(new zmppv_pole("[%Důvod nástupu%]", "duvod_nastupu", "Poměr", "Důvod nást", "Optional", "Optional"));

            // Special Editable Grids
            ret.Add(new zmppv_pole("[%Příplatky%]", "priplatky", "Příplatky", "Příplatky", "Edit", "Hidden"));
            ret.Add(new zmppv_pole("[%Dokumenty%]", "dokumenty", "Dokumenty", "Dokumenty", "Optional", "Hidden"));

            // --- Load Data from Database if ID is provided ---
            if (id_poz.HasValue)
            {
                // Get workflow type first
                workfl_hl wfHl = new workfl_hl();
                // The header is read first because its type decides whether modes and values are
                // loaded at all; a zero id in the result stops loading and leaves the definitions
                // bare.
                Str_workfl_hl hlStr = wfHl.NaplnStrukturu(id_poz.Value);
                
                if (hlStr.id_poz != 0 && (hlStr.typ == "zmppv" || hlStr.typ == "nastupzam"))
                {
                    // Load UN settings from WorkflUISettings
                    WorkflowMaster workflow = new WorkflowMaster(id_poz.Value, hlStr.typ);
                    // The settings are fetched once and then searched per field, which avoids one
                    // lookup round per field.
                    var uns = workflow.Get_UN();
                    
                    // Assign UN modes to each field
                    ret.ForEach(i => 
                    {
                        // Example: rodne_cislo resolves to "ReadOnly" for a zmppv request and to
                        // "Required" for a nastupzam request when no setting overrides it.
                        bool isZmena = hlStr.typ == "zmppv";
                        if (String.IsNullOrEmpty(i.nastaveni))
                        {
                            // Field has no setting key - use defaults
                            i.nastaveni = isZmena ? i.default1 : i.default0;
                        }
                        else
                        {
                            // Reads the "Mode" property of control nastaveni on page ""; a found
                            // value is lowered, while an empty result falls back to the unlowered
                            // default, which is why Validate lowers UN again.
                            string un = WorkflUISettings.GetValue(uns, "", i.nastaveni, "Mode")?.ToLower();
                            i.UN = String.IsNullOrEmpty(un) ? (isZmena ? i.default1 : i.default0) : un;
                        }
                    });
                    
                    // Load database values
                    var values = workfl_hodnoty.GetAllValues(id_poz.Value);
                    
                    // Special handling: "jmeno" → "k_jmeno" alias
                    var jmenoField = values.FirstOrDefault(x => x.klic == "jmeno");
                    // Only the first stored "jmeno" entry is renamed; this makes it land on the
                    // k_jmeno field, whose key differs from the stored one.
                    if (jmenoField != null)
                    {
                        // The rename changes the loaded value object itself before the matching
                        // loop runs, so the lookup below sees "k_jmeno".
                        jmenoField.klic = "k_jmeno";
                    }
                    
                    // Assign database values to UI fields
                    values.ForEach(h => 
                    {
                        // Matching is by exact key, so stored values without a field are dropped
                        // and kmen_str and kmen_str_p stay separate; if a key appears twice, the
                        // later value overwrites the earlier one.
                        zmppv_pole target = ret.FirstOrDefault(p => p.data_field == h.klic);
                        if (target != null)
                        {
                            // Trimming makes whitespace-only values empty for the required check,
                            // while a null value stays null.
                            target.dbValue = h.hodnota?.Trim();
                        }
                    });
                }
            }
            
            // The same list object that received the modes and values is returned, so callers see
            // everything loaded for the request.
            return ret;
        }

        /// <summary>
        /// Validace
        /// </summary>
        public override ValidacePozadavku Validate(string stav)
        {
            // Field checks are appended to the base result, so a caller gets the base messages and
            // the field messages in one object.
            ValidacePozadavku Validace = base.Validate(stav);
            // centrální validace logic
            _Validate(this.IdPoz, stav, ref Validace);

            return Validace;
        }

        /// <summary>
        /// Validates the values stored for the request, not any in-memory form state: getPole
        /// reloads everything by id, and messages appear in field-list order.
        /// </summary>
        public static void _Validate(int id_poz, string stav, ref ValidacePozadavku validace)
        {
            // Fields keep their null mode and value when the request type is neither zmppv nor
            // nastupzam, and then this loop adds no messages.
            var polePpv = getPole(id_poz: id_poz);

            // Each field's boolean result is ignored; failure shows only as messages accumulated
            // in validace, which is passed by reference to every field.
            foreach (var field in polePpv)
            {
                // Use self-validation code from zmppv_pole.Validate()
                // Validate returns true if valid; message added via ReadGlobalResource inside Validate()
                field.Validate(ref validace);
            }
        }
        
        public static List<string> getKeys()
        {
            // Holds the same 32 data keys that getPole assigns to the Poměr group, in a different
            // order; adding a Poměr field to getPole does not add it here.
            return new List<string>() { "id_pracmist", "primy_nadrizeny", "prac_str", "kmen_str_p", "divize", "skup_str", "skup_prac", "druh_pom_j", "misto_vykonu", "prac_kateg", "typ_kal", "smena", "zak_uvazek", "hod_uvazek", "smluv_pom_uv", "doba_uvazku", "typ_tt", "typ_mzdy", "trida", "mzd_stup", "tarif", "os_hodn", "prem_cast", "typ_premii", "pripl_vedeni", "pripl_zvlastni", "pp_datum_nastupu", "datum_skut_nast", "zk_doba", "datum_ukonc", "jkz", "duvod_nastupu" };
        }
        
        /// <summary>
        /// A null status selects the Get_UN overload without a status argument; otherwise the
        /// status value is passed through unchanged.
        /// </summary>
        public static string GetUNProperty(WorkflowMaster wf, string page, string control, string property, WorkflowMaster.WorkflowStatutPrihlaseneho? workflowStatut)
        {
            if (!workflowStatut.HasValue)
                return wf.Get_UN(page, control, property);
            else
                return wf.Get_UN(page, control, property, workflowStatut.Value);
        }
    }
}
