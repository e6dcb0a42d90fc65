/*
 * Reads attendance settings and turns them into typed values: parameter texts from Parametry,
 * checks for the current customer through Zakaznik.IsCurrent, and features switched on through
 * Globals.RAActive. Most static properties read their source again on every access instead of
 * caching it. The instance methods classify attendance codes against the lists held in
 * Globals.DchKody, many of which are pipe-delimited strings. GetParametry builds a global ParDoch,
 * and GetParametryPrenosu fills the transfer codes. GetParametryPrenosuZam then copies those codes
 * into one employee's StrZam, overlays that employee's model row and applies customer overrides
 * last. A Select/Update pair serves a settings form.
 */
using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.PracovniMista;
using AlriDor.Sestavy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// DataObjectAttribute lets ASP.NET data-source designers offer this class, with the
    /// DataObjectMethod-marked methods below acting as its Select and Update.
    /// </summary>
    [DataObject()]
    public class ParametryDochazky
    {
        /// <summary>
        /// True when the DOCHAZKA_D4 feature is active. It also makes ExtraSvatkyAlaNay ignore its
        /// parameter and return an empty list.
        /// </summary>
        public static bool DochazkaD4 { get { return Globals.RAActive("DOCHAZKA_D4"); } }
        /// <summary>
        /// Depends only on the current customer; no parameter is read.
        /// </summary>
        public static bool RUZNE_PRESTAVKY { get { return Zakaznik.IsCurrent("NAY_AS") || Zakaznik.IsCurrent("IXROTO"); } }
        public static bool OREZAVAT_ABSENCE
        {
            get
            {
                // The comparison is exact and case-sensitive, so only "a" switches trimming on;
                // "A" or "ano" do not.
                bool lc_OrezavatAbsence = Parametry.ParametrCti("OrezavatAbsence") == "a" ? true : false;
                // Even with the parameter on, a PotlOrezAbsence flag of true switches trimming
                // off. A null flag counts as false through GetValueOrDefault, so for example "a"
                // with a null flag gives true, while "a" with true gives false.
                if (lc_OrezavatAbsence)
                    if (Globals.ParDochazky.PotlOrezAbsence.GetValueOrDefault())
                        lc_OrezavatAbsence = false;
                return lc_OrezavatAbsence;
            }
        }
        /// <summary>
        /// Fixed value: an entered break always interrupts the record.
        /// </summary>
        public static bool ZADANA_PREST_PRERUSUJE { get { return true; } }
        public static bool MESICNI_SUMACE_KOD_CELY_NAZEV
        {
            get
            {
                // The customer checks come first and short-circuit, so for those customers the
                // parameter is never read. For everyone else only an exact "a" enables full code
                // names.
                return Zakaznik.IsCurrent("MELBELOR") || Zakaznik.IsCurrent("OBVIRO") || Zakaznik.IsCurrent("SYLAVO GROUP") || Zakaznik.IsCurrent("JALRALIX") 
                    || Parametry.ParametrCti("Měs_Sumace_Kod_Nazev") == "a";
            }
        }
        /// <summary>
        /// Exact, case-sensitive match on "a".
        /// </summary>
        public static bool POZNAMKY_D4_ENABLED { get { return Parametry.ParametrCti("PoznamkaKPruchoduD4") == "a"; } }
        public static bool PRACOVNI_LIST_NAZEV_KODU
        {
            get
            {
                // This customer gets full code names whatever the parameter holds.
                if (Zakaznik.IsCurrent("ZALOZNA ELRINOR")) return true;
                string text = Parametry.ParametrCti("PL_cely_nazev_kodu");
                // Only the first character is tested, lower-cased, so "a", "A" or "ano" all enable
                // it. A null or empty value is guarded before Substring, so it yields false rather
                // than an exception.
                if (!string.IsNullOrEmpty(text) && text.Substring(0, 1).ToLower() == "a")
                    return true;
                return false;
            }
        }
        public static bool PRACOVNI_LIST_PRUCHOD_NA_RADEK
        {
            get
            {
                string parametr = Parametry.ParametrCti("PL_pruchod_na_radek");
                // Same first-character rule as PRACOVNI_LIST_NAZEV_KODU, written with an
                // OrdinalIgnoreCase comparison; "Ano" gives true and null or empty gives false.
                return !string.IsNullOrEmpty(parametr) && "a".Equals(parametr.Substring(0, 1), StringComparison.OrdinalIgnoreCase);
            }
        }
        public static MEZISMENNE_VOLNO_TYDENNI MezismenneVolno
        {
            get
            {
                // Exact, case-sensitive matching: "m" and "k" are the only accepted values.
                string WPocatek = Parametry.ParametrCti("TydenniVolnoPocatekOkna");
                if ("m".Equals(WPocatek))
                {
                    return MEZISMENNE_VOLNO_TYDENNI.OKNO_PO_MINUTACH;
                }
                if ("k".Equals(WPocatek))
                {
                    return MEZISMENNE_VOLNO_TYDENNI.OD_KONCE_VYKAZU;
                }
                // Any other value, including null or empty, is a configuration error, so this
                // throws instead of picking a default and reports the offending value in the
                // message.
                throw new Exception("Neplatná hodnota parametru 'TydenniVolnoPocatekOkna':" + WPocatek.ValueOrNullText());
            }
        }
        /// <summary>
        /// A method rather than a property, but it behaves the same way: it needs both the customer
        /// match and the parameter set to exactly "a".
        /// </summary>
        public static bool W_DCH_EXTDATA_EXITS() { return Zakaznik.IsCurrent("MELBELOR") && Parametry.ParametrCti("w_dch_extdata") == "a"; }
        /// <summary>
        /// Decides whether absences should be loaded for the range denOd..denDo, using the period
        /// stored in NacitatAbsObd. Any unreadable parameter makes it return false instead of
        /// throwing.
        /// </summary>
        public static bool AbsenceNacist(DateTime denOd, DateTime denDo)
        {
            string vstup = Parametry.ParametrCti("NacitatAbsObd");
            if (string.IsNullOrEmpty(vstup))
            {
                return false;
            }
            // Only the text before the first separator of either kind is kept as the period.
            string[] vstupNalezyDo = vstup.Split('|', '\u0001');
            if (vstupNalezyDo.Length > 0)
            {
                vstup = vstupNalezyDo[0];
            }
            string[] vstupCastiObdobi = vstup.Split('/');
            // Exactly one slash is required, so a value with a day part added, or with no slash at
            // all, is rejected.
            if (vstupCastiObdobi.Length != 2)
            {
                return false;
            }
            int rok;
            if (!int.TryParse(vstupCastiObdobi[0], out rok))
            {
                return false;
            }
            int mesic;
            if (!int.TryParse(vstupCastiObdobi[1], out mesic))
            {
                return false;
            }
            // Month is range-checked here. The year is not, so a year outside 1..9999 would make
            // the DateTime constructor below throw ArgumentOutOfRangeException.
            if (mesic < 1 || mesic > 12)
            {
                return false;
            }
            // The period is normalised to the first day of that month.
            DateTime vstupObdobi = new DateTime(rok, mesic, 1);
            // A multi-day range (denOd's date before denDo's date) qualifies when the period start
            // is no later than denOd plus one day. A single-day range qualifies only when the
            // period start is no later than denOd itself. For example, with a range starting on
            // the last day of the previous month: spanning several days it qualifies, because
            // denOd + 1 reaches the period start; as a single day it does not.
            if ((vstupObdobi <= denOd.AddDays(1) && denOd.Date < denDo.Date) || (vstupObdobi <= denOd && denOd.Date == denDo.Date))
            {
                return true;
            }
            return false;
        }
        public static bool EDIT_STRED
        {
            get
            {
                // Three customers always get the editable field; the parameter is read only for
                // others.
                if (Zakaznik.IsCurrent("MELBELOR")) return true;
                if (Zakaznik.IsCurrent("HAME_GROUP")) return true;
                if (Zakaznik.IsCurrent("JALRALIX")) return true;
                string text = Parametry.ParametrCti("EditStred");
                // Same first-character, case-insensitive "a" rule as the other text switches; null
                // or empty gives false.
                if (!string.IsNullOrEmpty(text) && text.Substring(0, 1).ToLower() == "a")
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool PRESCASY_PRAC_LIST_COLUMN { get { return Zakaznik.IsCurrent("SENAT"); } }
        /// <summary>
        /// Fixed value: code lists are never cached here.
        /// </summary>
        public static bool CacheCiselniky { get { return false; } }
        public static bool AUT_GENEROVANI_VISIBLE
        {
            get
            {
                string WParametr = Parametry.ParametrCti("GenPodleKal");
                // "a" shows the generation feature to everyone, while "s" shows it only when
                // Dochazka.SuperUser is true; both matches are case-sensitive.
                return ("a".Equals(WParametr) || ("s".Equals(WParametr) && Dochazka.SuperUser)) ? true : false;
            }
        }
        public static bool PoznamkyDenniBlobD4 { get { return Parametry.ParametrCti("PoznamkyDenniBlob") == "a"; } }
        public static bool ROZDEL_PRESCAS_ENABLE { get { return Parametry.ParametrCti("PrescasRucne") == "a"; } }
        /// <summary>
        /// Chooses the default period for reports.
        /// </summary>
        public static DateTime OBDOBI_PRO_SESTAVY
        {
            get
            {
                string parametr = Parametry.ParametrCti("ZobrazObdobi");
                if ("a".Equals(parametr))
                {
                    // "a" gives the first day of the current month by the server clock
                    // (DateTime.Now), with the time of day dropped.
                    return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                }
                if ("d".Equals(parametr))
                {
                    // "d" uses the attendance module's current period, which can differ from the
                    // general one.
                    return Globals.AktObdobiDochazka;
                }
                if ("m".Equals(parametr))
                {
                    return Globals.AktObdobi;
                }
                // "m" and every other value, including empty, fall back to the general current
                // period.
                return Globals.AktObdobi;
            }
        }
        public static bool HIDE_SIPKY
        {
            get
            {
                // Only this customer hides the arrows; every other customer gets false.
                if (Zakaznik.IsCurrent("MELBELOR")) return true;
                if (Zakaznik.IsCurrent("SENAT")) return false;
                return false;
            }
        }
        public static bool C_POLE1_VISIBLE
        {
            get
            {
                // Depends only on the current customer.
                if (Zakaznik.IsCurrent("HAME_GROUP")) return true;
                return false;
            }
        }
        public static bool CASTKA_VISIBLE
        {
            get
            {
                // Either this customer or the DCH_CASTKA_VISIBLE feature makes the amount visible.
                if (Zakaznik.IsCurrent("HAME_GROUP")) return true;
                else if (Globals.RAActive("DCH_CASTKA_VISIBLE")) return true;
                return false;
            }
        }
        /// <summary>
        /// Fixed value: the rate column is never visible.
        /// </summary>
        public static bool SAZBA_VISIBLE { get { return false; } }
        public static string SvatekTHP
        {
            get
            {
                // The raw parameter text is returned unchanged. A null or empty value is replaced
                // by "n", so callers always get a non-empty string.
                string texts = Parametry.ParametrCti("svatky_thp");
                if (!string.IsNullOrEmpty(texts))
                {
                    return texts;
                }
                return "n";
            }
        }
        /// <summary>
        /// Decides whether filling-in is skipped once at least one record exists.
        /// GetParametryPrenosuZam forces GenCastDne to true whenever this is false.
        /// </summary>
        public static bool NEDOPLNOVAT_POKUD_ALESPON_JEDEN_ZAZNAM
        {
            get
            {
                // These five customers always return false, so for them filling-in is never
                // suppressed.
                if (Zakaznik.IsCurrent("NORVAVIO")) return false;
                if (Zakaznik.IsCurrent("NONSTOP_RECRUITMENT")) return false;
                if (Zakaznik.IsCurrent("DALMEVIK")) return false;
                if (Zakaznik.IsCurrent("JALRALIX")) return false;
                if (Zakaznik.IsCurrent("ZALOZNA ELRINOR")) return false;
                // For everyone else, only a parameter equal to "n" after lower-casing returns
                // true.
                return Parametry.ParametrCti("DoplnIPriExistenciZazn").ToLower() == "n";
            }
        }
        /// <summary>
        /// Each access calls NacistUpravuHodin again and returns a fresh list, so callers that loop
        /// should read it once.
        /// </summary>
        public static List<AlriDor.Dochazka.UPRAVA_HODIN_TYP> UPRAVA_HODIN { get { return DochazkaFunkce.NacistUpravuHodin(); } }

        /// <summary>
        /// Reads the implementation code from the session. If the session does not hold it, the
        /// stored user setting is loaded and cached in the session, so later calls in the same
        /// session skip the settings store.
        /// </summary>
        public static string GetImplKod()
        {
            object lo_var = SessionInfo.GetVariable("dch_impl_kod");
            if (lo_var != null)
                return lo_var.ToString();
            else
            {
                // Stored under the "Dochazka" section with the same key as the session variable.
                var lc_impl_kod = UserSetting.LoadUserSetting("Dochazka", "dch_impl_kod");
                SessionInfo.SetVariable("dch_impl_kod", lc_impl_kod);
                return lc_impl_kod;
            }
        }
        /// <summary>
        /// Writes the value to the persistent user settings first, then mirrors it into the session
        /// so GetImplKod sees it at once.
        /// </summary>
        public static void SetImplKod(string kod)
        {
            UserSetting.SaveUserSetting("Dochazka", "dch_impl_kod", kod);
            // A null or empty code removes the session variable instead of storing it. The next
            // GetImplKod then reloads the value from the user settings, which now hold the same
            // value.
            if (string.IsNullOrEmpty(kod))
            {
                SessionInfo.RemoveVariable("dch_impl_kod");
            }
            else
            {
                SessionInfo.SetVariable("dch_impl_kod", kod);
            }
        }
        /// <summary>
        /// Lower-cased comparison, so "A" also counts.
        /// </summary>
        public static bool GenPrestVisible { get { return Parametry.ParametrCti("PracListPrestavka").ToLower() == "a"; } }
        public static bool PO_POMERECH
        {
            // Lower-cased comparison, so "A" also counts.
            get { return Parametry.ParametrCti("PoPoměrech").ToLower() == "a" ? true : false; }
        }
        public static bool DCH_MODEL_MIN_OBD_EXISTS
        {
            // Runs a COUNT query against dch_modely_zal on every access; it is true as soon as the
            // table has any row.
            get { return SqlPrikaz.ExecuteScalarInt32("SELECT count(*) from dch_modely_zal", 0) > 0; }
        }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool POZADAVAEK_FOND_BEZ_NAHRADNIHO_VOLNA { get { return Zakaznik.IsCurrent("JALRALIX"); } }
        public static bool AUT_ODCHOD
        {
            get
            {
                // One customer always gets automatic departure; others need the terminal parameter
                // set to exactly "a".
                if (Zakaznik.IsCurrent("PPU")) return true;
                if (Parametry.ParametrCti("TerminalAutUkoncIntervalu") == "a") return true;
                return false;
            }
        }
        public static int MES_V_EVIDENCI_PRO_NAROK_STRAV
        {
            get
            {
                // Convert.ToInt32 turns a null string into 0 and throws FormatException on
                // non-numeric text.
                return Convert.ToInt32(Parametry.ParametrCti("StravenkyOdprMes"));
            }
        }
        public static int MES_V_EVIDENCI_PRO_NAROK_STRAV_TOLERANCE_DNI
        {
            get
            {
                // Same conversion rules as MES_V_EVIDENCI_PRO_NAROK_STRAV: null gives 0,
                // non-numeric text throws.
                return Convert.ToInt32(Parametry.ParametrCti("StravOdprMesToleruj"));
            }
        }
        /// <summary>
        /// Decides whether a break at the end of a shift is disabled for the given day.
        /// </summary>
        public static bool PrestavkuNaKonciSmenyDisable(DateTime ad_den)
        {
            // This customer has it disabled for every day.
            if (Zakaznik.IsCurrent("JALRALIX")) return true;
            // For all other customers, every day from the first cutoff onward is disabled. This
            // comparison includes ad_den's time of day.
            if (ad_den >= new DateTime(2015, 1, 1)) return true;
            // One customer already has it disabled from an earlier cutoff. This test compares the
            // date part only.
            if (ad_den.Date >= new DateTime(2014, 4, 1) && Zakaznik.IsCurrent("SYLAVO GROUP")) return true;
            return false;
        }
        public static string ZDROJ_OJ
        {
            get
            {
                // Returns the name of the source used for organisational units: one customer uses
                // a different source, and everyone else uses "STRED".
                if (Zakaznik.IsCurrent("JALRALIX"))
                {
                    return "VYR_ZAKAZKY";
                }
                return "STRED";
            }
        }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool UpravaBramezo { get { return Zakaznik.IsCurrent("BRAMEZO"); } }
        public static ZPUSOB_PRENOSU_DOCHAZKY ZAPIS_DOCHAZKY
        {
            get
            {
                // Only an exact "v" selects the write mode; any other value means not specified.
                if (Parametry.ParametrCti("ZpůsobPrenosu") == "v")
                {
                    return ZPUSOB_PRENOSU_DOCHAZKY.ZapisDchSumaceVyrobak;
                }
                return ZPUSOB_PRENOSU_DOCHAZKY.Nespecifikovano;
            }
        }
        public static CELOMES_ROZDILY MES_SUMACE_CELOMESICNI_ROZDILY
        {
            get
            {
                // "a" or the JALRALIX customer give whole-month differences; "p" compares to the
                // previous day; anything else compares to the current day.
                if (Zakaznik.IsCurrent("JALRALIX") || Parametry.ParametrCti("PL_celoměs_rozdíly") == "a")
                {
                    return CELOMES_ROZDILY.Ano;
                }
                if (Parametry.ParametrCti("PL_celoměs_rozdíly") == "p")
                {
                    return CELOMES_ROZDILY.KPredchozimuDni;
                }
                return CELOMES_ROZDILY.KAktualnimuDni;
            }
        }
        /// <summary>
        /// Lower-cased comparison, so "A" also counts.
        /// </summary>
        public static bool STRAVNE_PAUSAL_ALA_OBROREN { get { return Parametry.ParametrCti("StravnéPaušál").ToLower() == "a"; } }
        /// <summary>
        /// The absence codes that may be pulled in from payroll. The parameter can only narrow this
        /// fixed list, never extend it.
        /// </summary>
        public static List<short> KodyAbsProNatazeniZMezd
        {
            get
            {
                var result = new List<short>() { 508, 509, 510, 511, 512, 540, 831, 842, 849, 852, 855 };
                string parametr = Parametry.ParametrCti("NacitatAbsObd");
                if (!string.IsNullOrEmpty(parametr) && parametr.Contains("|"))
                {
                    var skupiny = parametr.Split('|');
                    // Exactly two groups are needed. A value with a second '|' gives three groups
                    // and the full fixed list is returned.
                    if (skupiny.Length == 2)
                    {
                        // Empty items are skipped, but any other non-numeric item makes
                        // short.Parse throw FormatException.
                        List<short> customAbs = skupiny[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => short.Parse(x)).ToList();
                        // Intersect keeps only codes from the fixed list, in its order and without
                        // duplicates. For example, a code part of "508,900,508" yields just 508.
                        return result.Intersect(customAbs).ToList();
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Vrací jestli je kód absence povolen k zápisu do volného dne.
        /// Neplatí pro dovolenou!!!
        /// Kód musí ÚROVEŇ 1 a být sčítací kód
        /// </summary>
        public static bool KodAbsenceProZapisVeVolnyDen(int? kod)
        {
            // A missing code is never allowed.
            if (!kod.HasValue)
                return false;
            //Pokud není v absenci vrátí false
            ParametryDochazky lo_parDoch = new ParametryDochazky();
            // IsKodAbs and IsKodDovol are instance methods, so a temporary instance is created.
            // They read only Globals.DchKody, so no state of this object matters. Codes outside
            // the absence list, and all holiday codes, are rejected here.
            if (!lo_parDoch.IsKodAbs(kod.Value) || lo_parDoch.IsKodDovol(kod.Value))
                return false;
            //Pokud je v dovolené vrátí false
            int ai = Globals.DchKody.Polozky.FindIndex(aa => aa.Vyr_kod == kod && aa.Sumace == 1);
            if (ai > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Exact, case-sensitive match on "a".
        /// </summary>
        public static bool DOCHAZKA_VSEM { get { return Parametry.ParametrCti("DochazkaVsem") == "a"; } }
        public static bool POTLACOVANI_PRESTAVEK
        {
            get
            {
                // Either this customer or the DCH_POTLACOVANI_PRESTAVEK feature enables break
                // suppression.
                return Zakaznik.IsCurrent("MESTSKA_KNIHOVNA_PRAHA") || Globals.RAActive("DCH_POTLACOVANI_PRESTAVEK");
            }
        }
        /// <summary>
        /// The break length caused by an interruption is parsed on every access: null gives 0 and
        /// non-numeric text throws FormatException.
        /// </summary>
        public static int PRESTAVKA_PRERUSENIM_VYKAZU { get { return Convert.ToInt32(Parametry.ParametrCti("PřerušeniNaPřestavku")); } }
        /// <summary>
        /// Any of two customers or the DCH_SROVNAT_FOND_ENABLE feature enables it.
        /// </summary>
        public static bool SROVNAT_FOND_ENABLE { get { return Zakaznik.IsCurrent("MESTSKA_KNIHOVNA_PRAHA") || Zakaznik.IsCurrent("LORMENIA CZECH REPUBLIC") || Globals.RAActive("DCH_SROVNAT_FOND_ENABLE"); } }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool DIMENSIONS_VISIBLE { get { return Zakaznik.IsCurrent("BELTARIX"); } }
        public static DIM_CISELNIK DIMENSION1
        {
            get
            {
                // These four customers use the order register as dimension 1; everyone else has it
                // switched off.
                if (Zakaznik.IsCurrent("JALREBEX_GROUP") || Zakaznik.IsCurrent("SYDATIX_GROUP") || Zakaznik.IsCurrent("PSG_CONSTRUCTION")
                    || Zakaznik.IsCurrent("BLANKYT_VZOR")) return DIM_CISELNIK.CisZakazek;
                return DIM_CISELNIK.Nevyuzivat;
            }
        }
        /// <summary>
        /// Fixed as unused, so DIMENSION2_VISIBLE below evaluates to false.
        /// </summary>
        public static DIM_CISELNIK DIMENSION2 { get { return DIM_CISELNIK.Nevyuzivat; } }
        public static bool DIMENSION2_VISIBLE { get { return (DIMENSION2 == DIM_CISELNIK.Nevyuzivat) ? false : true; } }
        /// <summary>
        /// Takes the first character after lower-casing, so the parameter must be non-empty: an
        /// empty value makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static bool ROZD_PRESC_POZNAMKA { get { return Parametry.ParametrCti("RozdPrescPozn").ToLower().Substring(0, 1) == "a"; } }
        public static int? ZBYTEK_HODIN_DOVOLENE_KOD
        {
            get
            {
                // KodDovolHodiny is pipe-delimited, and empty pieces are dropped, so "|7|9|" gives
                // "7" and the result is 7. A list holding only pipes, or nothing, returns null.
                string[] kods = Globals.DchKody.KodDovolHodiny.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (kods.Length > 0)
                    return Convert.ToInt32(kods[0]);
                else
                    return null;
            }
        }
        /// <summary>
        /// Fixed value: business-trip entries are written without interruption.
        /// </summary>
        public static bool ZAPIS_SC_BEZ_PRERUSENI { get { return true; } }
        /// <summary>
        /// Lower-cased comparison, so "A" also counts.
        /// </summary>
        public static bool NEZPRAC_MIMOEV { get { return Parametry.ParametrCti("NezpracMimoev").ToLower() == "a"; } }
        /// <summary>
        /// Spaces are removed and empty items dropped before parsing, so "1, 2,,3" gives 1, 2 and
        /// 3. Any non-numeric item throws FormatException. Each value is wrapped as int? even
        /// though none is null.
        /// </summary>
        public static int?[] KOD_ODPRAC_DOB_ZAK_SVATEK { get { return Parametry.ParametrCti("OdpracKodBezSvatek").Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => new Nullable<int>(int.Parse(x))).ToArray(); } }
        /// <summary>
        /// Select method for the settings form. It returns a table with one row of current values.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static TDataTable ParametryFormularGet(int id_podniku)
        {
            // The columns are defined before the id check so that a bound form always gets the
            // full schema.
            TDataTable dt = new TDataTable();
            dt.Columns.Add("mes_zpet", typeof(System.Int16));
            dt.Columns.Add("mes_vpred", typeof(System.Int16));
            dt.Columns.Add("kod_nocni", typeof(System.Int16));
            dt.Columns.Add("kod_odpoledni", typeof(System.Int16));
            dt.Columns.Add("kod_sobota", typeof(System.Int16));
            dt.Columns.Add("kod_nedele", typeof(System.Int16));
            dt.Columns.Add("kod_prescb", typeof(System.Int16));
            dt.Columns.Add("kod_prescs", typeof(System.Int16));
            dt.Columns.Add("kod_prescn", typeof(System.Int16));
            dt.Columns.Add("kod_prescsv", typeof(System.Int16));
            dt.Columns.Add("kod_prescb_n", typeof(System.Int16));
            dt.Columns.Add("kod_prescs_n", typeof(System.Int16));
            dt.Columns.Add("kod_prescn_n", typeof(System.Int16));
            dt.Columns.Add("kod_prescsv_n", typeof(System.Int16));
            dt.Columns.Add("neplac_prescas", typeof(System.Int16));
            dt.Columns.Add("kod_priplsv", typeof(short));
            dt.Columns.Add("kod_stravneho", typeof(short));
            dt.Columns.Add("prenos_odprac_doby", typeof(System.Int16));
            // With no company id the table keeps its columns but has no rows, so the form shows
            // nothing to edit.
            if (id_podniku == 0) return dt;
            DataRow datRow = dt.Rows.Add();
            // The parameter strings are converted to Int16 by the DataColumn when assigned. A
            // value that is not numeric makes the assignment throw.
            datRow["mes_zpet"] = Parametry.ParametrCti("MesZpet");
            datRow["mes_vpred"] = Parametry.ParametrCti("MesVpred");
            // Only the first character, lower-cased, is used: "a" maps to 1, "d" to 2, "p" to 3
            // and anything else to 0. An empty parameter makes Substring throw.
            string W_Param = Parametry.ParametrCti("PrenosOdprDoby").Substring(0, 1).ToLower();
            int WParam = -1;
            if (W_Param == "a")
                WParam = 1;
            else if (W_Param == "d")
                WParam = 2;
            else if (W_Param == "p")
                WParam = 3;
            else
                WParam = 0;
            datRow["prenos_odprac_doby"] = WParam;
            // Several codes are read for the attendance period and the given company, while the
            // others come from GetInt32 without either. Changing which overload a column uses
            // changes the scope of the value shown.
            datRow["kod_nocni"] = AlriDor.Funkce.Parametr_cti.Get("kod_nocni", Globals.AktObdobiDochazka, id_podniku);
            datRow["kod_odpoledni"] = AlriDor.Funkce.Parametr_cti.Get("kod_odpoledni", Globals.AktObdobiDochazka, id_podniku);
            datRow["kod_sobota"] = AlriDor.Funkce.Parametr_cti.Get("kod_sobota", Globals.AktObdobiDochazka, id_podniku);
            datRow["kod_nedele"] = AlriDor.Funkce.Parametr_cti.Get("kod_nedele", Globals.AktObdobiDochazka, id_podniku);
            datRow["kod_prescb"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_prescb");
            datRow["kod_prescs"] = AlriDor.Funkce.Parametr_cti.Get("kod_prescs", Globals.AktObdobiDochazka, id_podniku);
            datRow["kod_prescn"] = AlriDor.Funkce.Parametr_cti.Get("kod_prescn", Globals.AktObdobiDochazka, id_podniku);
            datRow["kod_prescsv"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_prescsv");
            datRow["kod_prescb_n"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_prescb_n");
            datRow["kod_prescs_n"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_prescs_n");
            datRow["kod_prescn_n"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_prescn_n");
            datRow["kod_prescsv_n"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_prescsv_n");
            // The unpaid-overtime code does not come from the parameter table; KodNeplPresc
            // derives it from the terms register.
            datRow["neplac_prescas"] = ParametryDochazky.KodNeplPresc();
            datRow["kod_priplsv"] = AlriDor.Funkce.Parametr_cti.GetInt32("kod_pripl_svat");
            datRow["kod_stravneho"] = AlriDor.Funkce.Parametr_cti.GetInt32("kodstravneho");
            return dt;

        }
        /// <summary>
        /// Kód neplaceného prescasu
        /// </summary>
        /// <returns></returns>
        public static int KodNeplPresc()
        {
            int result = 0;
            string WText = CisPojmy.GetKody(CisPojmy.Pojmy.NeplacenyPrescas);
            if (!string.IsNullOrEmpty(WText))
            {
                // Empty items from repeated commas are removed before the scan.
                List<string> strings = new List<string>(WText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (string str in strings)
                {
                    // A literal "0" is skipped, so a leading zero placeholder does not hide a real
                    // code.
                    if (str == "0")
                        continue;
                    // The value is parsed as Int16, so non-numeric text or a value above 32767
                    // throws.
                    result = Convert.ToInt16(str);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Update method for the same form. ObjectDataSource binds its arguments by parameter name,
        /// so these names must match the column names returned by ParametryFormularGet.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, false)]
        public static void Update(Int16 mes_zpet
                                  , Int16 mes_vpred
                                  , Int16 typ_prav
                                  , Int16 kod_nocni
                                  , Int16 kod_odpoledni
                                  , Int16 kod_sobota
                                  , Int16 kod_nedele
                                  , Int16 kod_prescb
                                  , Int16 kod_prescs
                                  , Int16 kod_prescn
                                  , Int16 kod_prescsv
                                  , Int16 kod_prescb_n
                                  , Int16 kod_prescs_n
                                  , Int16 kod_prescn_n
                                  , Int16 kod_prescsv_n
                                  , Int16 neplac_prescas
                                  , Int16 prenos_odprac_doby
                                  , Int16 kod_priplsv
                                  , Int16 kod_stravneho
            )
        {
            // Months back and forward are stored as their decimal text.
            Parametry.ParametrUloz("MesZpet", mes_zpet.ToString(), null);
            Parametry.ParametrUloz("MesVpred", mes_vpred.ToString(), null);
            string prenOdpDoby;
            // Converts the form's number back to the stored letter: 0 stores "n", 2 stores "d",
            // and every other value stores "a".
            if (prenos_odprac_doby == 0)
                prenOdpDoby = "n";
            else if (prenos_odprac_doby == 1)
                prenOdpDoby = "a";
            else if (prenos_odprac_doby == 2)
                prenOdpDoby = "d";
            else if (prenos_odprac_doby == 3)
                prenOdpDoby = "a";
            else
                prenOdpDoby = "a";
            Parametry.ParametrUloz("PrenosOdprDoby", prenOdpDoby, null);
        }
        /// <summary>
        /// Builds the global attendance parameters that do not depend on an employee. Per-employee
        /// values are filled later by GetParametryPrenosuZam.
        /// </summary>
        public static ParDoch GetParametry()
        {
            ParDoch retval = new ParDoch();

            // Fields start at -1 so that a value not yet read is distinguishable during the try
            // block below. Most of them are set to 0 after it.
            retval.PrislusnostSmeny = 0;
            retval.Zac_smeny = -1;
            retval.Kon_smeny = -1;
            retval.Mes_zpet = -1;
            retval.Mes_vpred = -1;
            retval.Prestavka.Interval = -1;
            retval.Prestavka.Interval1 = -1;
            retval.Prestavka.Delka = -1;
            retval.Prestavka.Delka1 = -1;
            retval.Ranni_od = -1;
            retval.Odpol_od = -1;
            retval.Nocni_od = -1;
            retval.ParametryPrenosu = new StrParDochazkyPrenos();
            StrParDochazkyPrenos prenos = new StrParDochazkyPrenos();
            // Reads the transfer codes into a separate local; only the entitlement and
            // overtime-handling fields listed next are copied across. retval.ParametryPrenosu
            // stays the fresh instance created above.
            ParametryDochazky.GetParametryPrenosu(ref prenos);
            retval.NarokNaNocniPripl = prenos.NarokNaNocniPripl;
            retval.NarokNaOdpoledniPripl = prenos.NarokNaOdpoledniPripl;
            retval.NarokNaPriplZaPraciVeSvatek = prenos.NarokNaPriplZaPraciVeSvatek;
            retval.NarokNaPriplZaSobotu = prenos.NarokNaPriplZaSobotu;
            retval.NarokNaPriplZaNedeli = prenos.NarokNaPriplZaNedeli;
            retval.CoSHodinamiNadFond = prenos.CoSHodinamiNadFond;
            retval.ZpusobZpracPrescasu = prenos.ZpusobZpracPrescasu;

            retval.AutSvatek = false;
            retval.Stravne1Po = 0;
            retval.Stravne2Po = 0;
            retval.CenaStravneho = null;
            retval.FondExp = false;
            retval.GenCastDne = false;
            retval.AutGenNe = false;
            retval.SchvalNe = false;

            retval.Stav = 0;
            retval.Chyba = "";

            // Only this block is guarded. Any failure here, whether a non-numeric month count or
            // an empty PrenosOdprDoby breaking Substring, is replaced by one generic exception,
            // and the original error is not passed on.
            try
            {
                retval.Mes_zpet = Convert.ToInt16(Parametry.ParametrCti("MesZpet"));
                retval.Mes_vpred = Convert.ToInt16(Parametry.ParametrCti("MesVpred"));

                // The first letter, lower-cased, selects the transfer mode: "a" means yes, "d"
                // means agreements only, "p" means by item, and anything else means no.
                string prOd = Parametry.ParametrCti("PrenosOdprDoby").Substring(0, 1).ToLower();

                if (prOd == "a")
                {
                    retval.ParametryPrenosu.PrenasetOdpracDobu = PrenasetOdpracDobuType.ano;
                }
                else if (prOd == "d")
                {
                    retval.ParametryPrenosu.PrenasetOdpracDobu = PrenasetOdpracDobuType.jen_dohody;
                }
                else if (prOd == "p")
                {
                    retval.ParametryPrenosu.PrenasetOdpracDobu = PrenasetOdpracDobuType.podle_dch_polozky;
                }
                else
                {
                    retval.ParametryPrenosu.PrenasetOdpracDobu = PrenasetOdpracDobuType.ne;
                }

                // Stav becomes 1 only after both month counts and the transfer mode were read.
                retval.Stav = (short)1;
            }
            catch (Exception)
            {
                throw new Exception("Při zjištování parametrů z tabulky prtl_parametry nastala chyba");
            }

            // After a successful read, the remaining numeric settings drop from the -1 placeholder
            // to 0. They become real values only when employee data overlays them.
            retval.Zac_smeny = 0;
            retval.Kon_smeny = 0;
            retval.Prestavka.Interval = 0;
            retval.Prestavka.Interval1 = 0;
            retval.Ranni_od = 0;
            retval.Odpol_od = 0;
            retval.Nocni_od = 0;
            retval.Prestavka.Delka = 0;
            retval.Prestavka.Indikace = "";
            retval.AutSvatek = false;
            retval.Stravne1Po = 0;
            retval.Stravne2Po = 0;
            retval.KodStravneho = 0;
            retval.CenaStravneho = 0;
            retval.PrescasyPocetVyrovnavacichObdobi = 0;
            retval.Prescasy1mesicVyrovnavacihoObdobi = 0;
            retval.FondExp = false;

            // "n", "a" and "e" map to the three workflow modes. Any other value leaves
            // WorkflowDochazka at whatever ParDoch initialises it to.
            string workflow_dochazka = Parametry.ParametrCti("Dochazka");
            if (workflow_dochazka == "n")
                retval.WorkflowDochazka = WORKFLOW_DOCHAZKA.Nevyuzivat;
            else if (workflow_dochazka == "a")
                retval.WorkflowDochazka = WORKFLOW_DOCHAZKA.VsichniVcetneMimoEvicence;
            else if (workflow_dochazka == "e")
                retval.WorkflowDochazka = WORKFLOW_DOCHAZKA.JenProEvidenci;

            // The edit window defaults to 0 when the parameter is empty. Non-numeric text throws
            // FormatException here, outside the guarded block.
            retval.EditDnyZpet = 0;
            string edZpet = Parametry.ParametrCti("EditDnyZpet");
            if (!string.IsNullOrEmpty(edZpet))
            {
                retval.EditDnyZpet = Convert.ToInt32(edZpet);
            }
            return retval;
        }
        /// <summary>
        /// Like most checks below, this relies on the list being stored with '|' at both ends.
        /// Searching for "|5|" then matches 5 in "|5|15|" but never the 5 inside 15 or 51.
        /// </summary>
        public bool IsKodNV(int kod)
        {
            return (Globals.DchKody.KodNV.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodNVN(int kod)
        {
            return (Globals.DchKody.KodNVN.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodAbs(int kod)
        {
            return (Globals.DchKody.KodyAbs.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        /// <summary>
        /// Holiday codes come in two single values (full and half day) and two pipe-delimited lists
        /// (hours and interval); a match on any of them counts.
        /// </summary>
        public bool IsKodDovol(int kod)
        {
            return (Globals.DchKody.KodDovolCelyDen == kod ||
                Globals.DchKody.KodDovolPulDen == kod ||
                Globals.DchKody.KodDovolHodiny.IndexOf("|" + kod.ToString() + "|") > -1 ||
                Globals.DchKody.KodDovolInterval.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        /// <summary>
        /// Reads the attendance codes whose first, second or third payroll code falls in a fixed
        /// set of absence payroll codes, and skips rows without an attendance code.
        /// </summary>
        public static List<DefSestavy_dch003.Vyr_kod_mzd_kody> GetKodyDokladAbs()
        {
            List<DefSestavy_dch003.Vyr_kod_mzd_kody> retval = new List<DefSestavy_dch003.Vyr_kod_mzd_kody>();
            string sl = @"select vyr_kod, mzd_kod1, mzd_kod2, mzd_kod3 from dch_kody "
                        + " where (mzd_kod1 in(508,509,511, 512,843, 831, 855) or mzd_kod2 in(508,509,511, 512,843, 831, 855) or mzd_kod3 in(508,509,511, 512,843, 831, 855)) " +
                        " and vyr_kod IS NOT NULL";
            // The using block disposes the reader, and its connection handling, even if a row
            // fails to convert.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sl, null))
            {
                while (reader.Read())
                {
                    DefSestavy_dch003.Vyr_kod_mzd_kody item = new DefSestavy_dch003.Vyr_kod_mzd_kody();
                    // The attendance code is cast to short, while the three payroll codes keep
                    // whatever type GetNullOrData.GetInt16 returns.
                    item.kod = (short)GetNullOrData.GetInt16(reader, 0);
                    item.mzd_kod1 = GetNullOrData.GetInt16(reader, 1);
                    item.mzd_kod2 = GetNullOrData.GetInt16(reader, 2);
                    item.mzd_kod3 = GetNullOrData.GetInt16(reader, 3);
                    retval.Add(item);
                }
            }
            return retval;
        }
        /// <summary>
        /// Selects attendance codes for which any of the three ident columns lies in 500..599
        /// inclusive. Field&lt;short&gt; requires vyr_kod to be a non-null smallint.
        /// </summary>
        public static List<short> GetKodyAbsFromDb()
        {
            return SqlPrikaz.ExecuteCommand("select vyr_kod from dch_kody where ((ident >= 500 and ident <= 599) OR (ident2 >= 500 and ident2 <= 599) OR (ident3 >= 500 AND ident3 <= 599))")
                        .AsEnumerable().Select(aa => aa.Field<short>("vyr_kod")).ToList();
        }
        public static string GetKodyAbsFromDbString()
        {
            // Joins with commas and no spaces, for example "501,502"; an empty result gives "".
            return string.Join(",", GetKodyAbsFromDb());
        }
        public bool IsKodPrac(int kod)
        {
            // Matches the single work code or any code in the pipe-delimited work list.
            return (Globals.DchKody.KodPrac == kod || Globals.DchKody.KodyPrac.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodStravne(int kod)
        {
            return (Globals.DchKody.KodyStravne.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodGenPrest(int kod)
        {
            return (Globals.DchKody.KodyGenPrest.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodRanni(int kod)
        {
            // Only the one morning code is compared, not a list.
            return (kod == Globals.DchKody.Ranni.Vyr_kod);
        }
        public bool IsKodOdpol(int kod)
        {
            return (Globals.DchKody.Odpoledni.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodNocni(int kod)
        {
            return (Globals.DchKody.Nocni.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodPohot(int kod)
        {
            return (Globals.DchKody.KodyPohot.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodPrerusPrace(int kod)
        {
            // A code counts when any entry in the code list has Ident 13 and this Vyr_kod.
            return Globals.DchKody.Polozky.Where(aa => aa.Ident == 13).Any(aa => aa.Vyr_kod == kod);
        }
        public bool IsKodOdchod(int kod)
        {
            return (Globals.DchKody.KodOdchod == kod);
        }
        public bool IsKodPPD(int kod)
        {
            // Requires an entry with this code that has the PPD flag set and Zpusob exactly "i".
            return Globals.DchKody.Polozky.Count(aa => aa.Vyr_kod == kod && aa.PPD && aa.Zpusob == "i") > 0;
        }
        /// <summary>
        /// Looks up the attendance code by exact, case-sensitive abbreviation; the first match
        /// wins. -1 serves as the not-found marker.
        /// </summary>
        public int KodZeZkratky(string zkr)
        {
            int retval = -1;
            foreach (DchKod kody in Globals.DchKody.Polozky)
            {
                if (kody.Zkratka == zkr)
                {
                    retval = kody.Vyr_kod;
                    break;
                }
            }
            if (retval == -1)
            {
                // An unknown abbreviation throws instead of returning -1.
                throw new Exception("Nebyl nalezen kod ze zkratky:" + zkr);
            }
            return retval;
        }
        /// <summary>
        /// Unlike KodZeZkratky, an unknown code is not an error and returns an empty name.
        /// </summary>
        public string NazevZKodu(int kod)
        {
            string retval = "";
            foreach (DchKod kody in Globals.DchKody.Polozky)
            {
                if (kody.Vyr_kod == kod)
                {
                    retval = kody.Nazev;
                    break;
                }
            }
            return retval;
        }
        /// <summary>
        /// Same exact-match and throw-on-miss rules as KodZeZkratky, using the full name instead.
        /// </summary>
        public int KodZNazvu(string nazev)
        {
            int retval = -1;
            foreach (DchKod kody in Globals.DchKody.Polozky)
            {
                if (kody.Nazev == nazev)
                {
                    retval = kody.Vyr_kod;
                    break;
                }
            }
            if (retval == -1)
            {
                throw new Exception("Nebyl nalezen kod ze názvu:" + nazev);
            }
            return retval;
        }
        /// <summary>
        /// Looks up the abbreviation of the first entry with this code.
        /// </summary>
        public string ZkratkaZKodu(int kod)
        {
            string retval = "";
            foreach (DchKod kody in Globals.DchKody.Polozky)
            {
                if (kody.Vyr_kod == kod)
                {
                    retval = kody.Zkratka;
                    break;
                }
            }
            // An empty result means either no entry was found or the entry has an empty
            // abbreviation; both cases are treated the same.
            if (retval == "")
            {
                // Codes that may be pulled in from payroll need not exist in the code list, so
                // they yield an empty abbreviation instead of an error.
                if (ParametryDochazky.KodyAbsProNatazeniZMezd.Contains((short)kod)) {
                    return "";
                }

                throw new Exception("Nebyla nalezena zkratka z kodu " + kod);
            }
            return retval;
        }
        /// <summary>
        /// Pure delegation to CisDchKody, kept as an instance method alongside the other code
        /// checks.
        /// </summary>
        public int GetMzdovyKod1(int kod)
        {
            return CisDchKody.GetMzdovyKod1(kod);
        }
        public bool IsKodPrenos(int kod)
        {
            return CisDchKody.IsKodPrenos(kod);
        }

        public List<int> GetMzdoveKody(int kod)
        {
            return CisDchKody.GetMzdoveKody(kod);
        }
        /// <summary>
        /// Lists the codes of entries that carry ident 3 in any of their three ident slots; an
        /// entry matching more than once still appears once.
        /// </summary>
        public List<int> GetKodyOdchodu()
        {
            return Globals.DchKody.Polozky.Where(aa => aa.Ident == 3
                                     || aa.Ident2 == 3
                                     || aa.Ident3 == 3).Select(aa => aa.Vyr_kod).ToList();
        }
        /// <summary>
        /// Fills the transfer codes from the parameter table. TryParse leaves a field untouched
        /// when its parameter is missing or not numeric, so values already in parPrenos survive in
        /// that case.
        /// </summary>
        public static void GetParametryPrenosu(ref StrParDochazkyPrenos parPrenos)
        {
            int WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_nocni"), out WParam))
                parPrenos.KodNocni = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_odpoledni"), out WParam))
                parPrenos.KodOdpoledni = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_prescb"), out WParam))
                parPrenos.KodPriplPrescBezny = WParam;
            WParam = 217;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_prescsv"), out WParam))
                parPrenos.KodPriplPrescSvatek = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_prescb_n"), out WParam))
                parPrenos.KodPriplPrescBezny_n = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_prescs_n"), out WParam))
                parPrenos.KodPriplPrescSobota_n = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_prescn_n"), out WParam))
                parPrenos.KodPriplPrescNedele_n = WParam;
            WParam = 217;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_prescsv_n"), out WParam))
                parPrenos.KodPriplPrescSvatek_n = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_pripl_svat"), out WParam))
                parPrenos.KodPriplSvatek = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kodstravneho"), out WParam))
                parPrenos.KodStravneho = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kod_nad_fond"), out WParam))
                parPrenos.KodNadHodiny = WParam;
            WParam = 0;
            if (int.TryParse(AlriDor.Funkce.Parametr_cti.Get("kodprispevku"), out WParam))
                parPrenos.KodPrispStrav = WParam;
            // The unpaid-overtime code is always assigned, 0 included, since KodNeplPresc never
            // fails softly into "no value".
            WParam = ParametryDochazky.KodNeplPresc();
            parPrenos.KodPrescNepl = WParam;
            
        }
        /// <summary>
        /// Order matters: the model row is applied first, and the customer-specific overrides run
        /// afterwards, so an override always beats the model.
        /// </summary>
        public static void GetParametryPrenosuZam(DateTime obd, ref StrZam zam, ref StrParDochazkyPrenos parPrenos)
        {
            _getParametryPrenosuZam(obd, ref zam, ref parPrenos);
            _zakSpec(obd, ref zam, ref parPrenos);
        }
        /// <summary>
        /// For this customer the holiday-work entitlement is forced on, replacing the value read
        /// from the model's nar_svat column.
        /// </summary>
        private static void _zakSpec(DateTime obd, ref StrZam zam, ref StrParDochazkyPrenos parPrenos)
        {
            if (Zakaznik.IsCurrent("SYLAVO GROUP"))
            {
                zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek = NarokZaPraciVeSvatek.Ano;
            }
        }
        /// <summary>
        /// Applies the shared transfer codes and then the employee's model settings for period obd
        /// to zam. Fields whose columns are optional keep their previous value when the column is
        /// null, unless they are reset first below.
        /// </summary>
        private static void _getParametryPrenosuZam(DateTime obd, ref StrZam zam, ref StrParDochazkyPrenos parPrenos)
        {
            // The employee's own transfer mode is saved before the shared parameters replace
            // ParametryPrenosu, and put back right after, so only the codes come from parPrenos.
            var par_odpr_doby = zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu;
            zam.ParametryDochazky.ParametryPrenosu = parPrenos;
            zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu = par_odpr_doby;
            // The basic-wage code is derived from the employee record, after the shared codes were
            // applied.
            zam.ParametryDochazky.ParametryPrenosu.KodZaklMzdy = AlriDor.Funkce.UrciKodZaklMzdy.Get(ref zam);

            // Only the first model row is used. With no row, nothing from the model is applied and
            // zam keeps its earlier values.
            DataTable mdl = ModelyPdZam.ModelProZam(obd, zam.Os_cislo, zam.PracPom.Cislo_pom);
            if (mdl.Rows.Count > 0)
            {
                // These columns are unboxed directly, so each must be a non-null Int16. A DBNull
                // or another numeric type throws InvalidCastException.
                zam.ParametryDochazky.Nocni_od = (short)mdl.Rows[0]["nocni_od"];
                zam.ParametryDochazky.Odpol_od = (short)mdl.Rows[0]["odpol_od"];
                zam.ParametryDochazky.Ranni_od = (short)mdl.Rows[0]["ranni_od"];
                zam.ParametryDochazky.Prestavka.Delka = (short)mdl.Rows[0]["pres_delka"];
                zam.ParametryDochazky.Prestavka.Delka1 = (short)mdl.Rows[0]["pres_delka1"];
                zam.ParametryDochazky.Prestavka.Interval = (short)mdl.Rows[0]["pres_inter"];
                zam.ParametryDochazky.Prestavka.Interval1 = (short)mdl.Rows[0]["pres_inter1"];
                zam.ParametryDochazky.Prestavka.Indikace = (string)mdl.Rows[0]["pres_ic"];
                zam.ParametryDochazky.Zac_smeny = (short)mdl.Rows[0]["zac_smeny"];
                // The end of the shift is optional; when it is null, Kon_smeny keeps its previous
                // value.
                if (mdl.Rows[0]["kon_smeny"] != DBNull.Value)
                {
                    zam.ParametryDochazky.Kon_smeny = (short)mdl.Rows[0]["kon_smeny"];
                }
                zam.ParametryDochazky.NarokNaOdpoledniPripl = (Boolean)mdl.Rows[0]["nar_odpol"];
                // Reset before the optional read so that a value from an earlier call on the same
                // zam does not carry over.
                zam.ParametryDochazky.NarokNaOdpoledniPriplPoOdprac = 0;
                if (mdl.Rows[0]["nar_odpol_odpr"] != DBNull.Value)
                {
                    zam.ParametryDochazky.NarokNaOdpoledniPriplPoOdprac = (int)mdl.Rows[0]["nar_odpol_odpr"];
                }
                zam.ParametryDochazky.OdpoledniPriplDny = null;
                // Whitespace-only text is treated like a null, so the day list stays null rather
                // than empty.
                if (mdl.Rows[0]["odpol_dny"] != DBNull.Value && mdl.Rows[0]["odpol_dny"].ToString().SafeTrim() != String.Empty)
                {
                    zam.ParametryDochazky.OdpoledniPriplDny = mdl.Rows[0]["odpol_dny"].ToString().SafeTrim();
                }
                zam.ParametryDochazky.NarokNaNocniPripl = (Boolean)mdl.Rows[0]["nar_nocni"];
                zam.ParametryDochazky.NarokNaNocniPriplPoOdprac = 0;
                if (mdl.Rows[0]["nar_nocni_odpr"] != DBNull.Value)
                {
                    zam.ParametryDochazky.NarokNaNocniPriplPoOdprac = (int)mdl.Rows[0]["nar_nocni_odpr"];
                }
                zam.ParametryDochazky.NocniPriplDny = null;
                if (mdl.Rows[0]["nocni_dny"] != DBNull.Value && mdl.Rows[0]["nocni_dny"].ToString().SafeTrim() != String.Empty)
                {
                    zam.ParametryDochazky.NocniPriplDny = mdl.Rows[0]["nocni_dny"].ToString().SafeTrim();
                }
                // Enum.ToObject does not validate, so a number with no matching member still
                // yields an enum value.
                zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek = (NarokZaPraciVeSvatek)Enum.ToObject(typeof(NarokZaPraciVeSvatek), Convert.ToInt16(mdl.Rows[0]["nar_svat"]));
                zam.ParametryDochazky.NarokNaPriplZaSobotu = (Boolean)mdl.Rows[0]["nar_sobota"];
                zam.ParametryDochazky.NarokNaPriplZaNedeli = (Boolean)mdl.Rows[0]["nar_nedele"];
                //StravneTuzkou 1
                Int16 WHodiny = 0;
                Int16 WMinuty = 0;
                if (mdl.Rows[0]["stravne1_po_hod"] != DBNull.Value)
                {
                    WHodiny = (Int16)mdl.Rows[0]["stravne1_po_hod"];
                }
                if (mdl.Rows[0]["stravne1_po_min"] != DBNull.Value)
                {
                    WMinuty = (Int16)mdl.Rows[0]["stravne1_po_min"];
                }
                // Hours and minutes are combined into minutes: 4 h and 30 min give 270. A null
                // part counts as 0.
                zam.ParametryDochazky.Stravne1Po = (Int16)(WHodiny * 60 + WMinuty);
                //StravneTuzkou 2
                WHodiny = 0;
                WMinuty = 0;
                if (mdl.Rows[0]["stravne2_po_hod"] != DBNull.Value)
                {
                    WHodiny = (Int16)mdl.Rows[0]["stravne2_po_hod"];
                }
                if (mdl.Rows[0]["stravne2_po_min"] != DBNull.Value)
                {
                    WMinuty = (Int16)mdl.Rows[0]["stravne2_po_min"];
                }
                zam.ParametryDochazky.Stravne2Po = (Int16)(WHodiny * 60 + WMinuty);
                // The meal-allowance codes, prices, unpaid limit and related values are not reset
                // first, so a null column keeps the employee's previous value.
                if (mdl.Rows[0]["kod_stravneho"] != DBNull.Value)
                {
                    zam.ParametryDochazky.KodStravneho = Convert.ToInt32(mdl.Rows[0]["kod_stravneho"]);
                }
                if (mdl.Rows[0]["cena_stravneho"] != DBNull.Value)
                {
                    zam.ParametryDochazky.CenaStravneho = Convert.ToDecimal(mdl.Rows[0]["cena_stravneho"]);
                }
                if (mdl.Rows[0]["kod_strav_prisp"] != DBNull.Value)
                {
                    zam.ParametryDochazky.KodPrispStrav = Convert.ToInt32(mdl.Rows[0]["kod_strav_prisp"]);
                }
                if (mdl.Rows[0]["cena_strav_prisp"] != DBNull.Value)
                {
                    zam.ParametryDochazky.CenaPrispStrav = Convert.ToDecimal(mdl.Rows[0]["cena_strav_prisp"]);
                }
                if (mdl.Rows[0]["pr_nepl_limit"] != DBNull.Value)
                {
                    zam.ParametryDochazky.PrescasyLimitNeplacenych = Convert.ToInt32(mdl.Rows[0]["pr_nepl_limit"]);
                }

                //limit z pracoviste
                if (zam.PracPom.IdPracmist != null)
                {
                    if ((PracovniMista.PracMisto.AtributPM((int)zam.PracPom.IdPracmist, 60, Dch_Uzaverka.GetAktObdobi(zam.Os_cislo)) ?? "n")
                        .ToLower().Left(1) == "a" && mdl.Rows[0]["pr_nepl_limit_v"] != DBNull.Value)
                    {
                        zam.ParametryDochazky.PrescasyLimitNeplacenych = Convert.ToInt32(mdl.Rows[0]["pr_nepl_limit_v"]);
                    }
                }
                if (mdl.Rows[0]["pr_odecet_propl"] != DBNull.Value)
                {
                    // Only 1 means true; any other number means false.
                    zam.ParametryDochazky.PrescasyOdecetProplacenych = Convert.ToInt32(mdl.Rows[0]["pr_odecet_propl"]) == 1 ? true : false;
                }
                // The overtime code selects how hours above the fund are handled. Codes 0 to 8
                // also write CoSHodinamiNadFond into the caller's parPrenos through the ref
                // parameter. Codes 9 and 10 change only the employee, and codes with no branch
                // (such as 7) change nothing.
                Int16 prescas = ((Int16)mdl.Rows[0]["prescas"]);
                if (prescas == 0) // oriznout
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.OriznoutHodinyNadFond;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.Orezavat;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.OriznoutHodinyNadFond;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.Orezavat;
                }
                else if (prescas == 1) // proplatit
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekPrevest;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekPrevest;
                }
                else if (prescas == 2) // proplatit ve fondu
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekZahod;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VyberHodinZbytekZahod;
                }
                else if (prescas == 3) // proplatit vse
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescas;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescas;
                }
                else if (prescas == 31) // proplatit vse
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych;
                }
                else if (prescas == 4) // prevadet vse
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrevest;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.VsePrevest;
                }
                else if (prescas == 5) // prevadet vybere a na konci proplatit
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet;
                }
                else if (prescas == 6)
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit;
                }
                else if (prescas == 8)
                {
                    parPrenos.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl;
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl;
                }
                else if (prescas == 9)
                {
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.ProplaceniAPrevodPodleLimituNeplacenych;
                }
                else if (prescas == 10)
                {
                    zam.ParametryDochazky.CoSHodinamiNadFond = CoSHodinamiNadFond.Zpracovavat;
                    zam.ParametryDochazky.ZpusobZpracPrescasu = ZpusobZpracPrescasu.BezPrescasu;
                }
                // Reset first so that a null period count or a null starting month reads as 0.
                zam.ParametryDochazky.PrescasyPocetVyrovnavacichObdobi = 0;
                zam.ParametryDochazky.Prescasy1mesicVyrovnavacihoObdobi = 0;
                if (mdl.Rows[0]["pr_poc_obd"] != DBNull.Value)
                {
                    zam.ParametryDochazky.PrescasyPocetVyrovnavacichObdobi = Convert.ToInt32(mdl.Rows[0]["pr_poc_obd"]);
                }
                if (mdl.Rows[0]["pr_mes_od"] != DBNull.Value)
                {
                    zam.ParametryDochazky.Prescasy1mesicVyrovnavacihoObdobi = Convert.ToInt32(mdl.Rows[0]["pr_mes_od"]);
                }
                // Only "m" and "t" set the unit; other non-null values leave PrescasyJednotka
                // unchanged.
                if (mdl.Rows[0]["pr_jednotka"] != DBNull.Value)
                {
                    string pr_jednotka = Convert.ToString(mdl.Rows[0]["pr_jednotka"]);
                    if (pr_jednotka == "m")
                    {
                        zam.ParametryDochazky.PrescasyJednotka = VYROVNAVACI_OBDOBI_TYP.MESICNI;
                    }
                    else if (pr_jednotka == "t")
                    {
                        zam.ParametryDochazky.PrescasyJednotka = VYROVNAVACI_OBDOBI_TYP.TYDENNI;
                    }
                }
                if (mdl.Rows[0]["pr_start_datum"] != DBNull.Value)
                {
                    zam.ParametryDochazky.PrescasyStartDatum = Convert.ToDateTime(mdl.Rows[0]["pr_start_datum"]);
                }
                if (mdl.Rows[0]["pr_delka"] != DBNull.Value)
                {
                    zam.ParametryDochazky.PrescasyDelka = Convert.ToInt16(mdl.Rows[0]["pr_delka"]);
                }

                // Convert.ToBoolean throws on DBNull, so these three columns must be non-null.
                zam.ParametryDochazky.PrescasyNabizetVse = Convert.ToBoolean(mdl.Rows[0]["pr_nabizet_vse"]);
                zam.ParametryDochazky.PrescasyZkraceneUvazkyTydne = Convert.ToBoolean(mdl.Rows[0]["zkr_uv_tyden"]);
                zam.ParametryDochazky.AutSvatek = Convert.ToBoolean(mdl.Rows[0]["aut_svatek"]);
                zam.ParametryDochazky.FondExp = false;
                if (mdl.Rows[0]["fond_exp"] != DBNull.Value)
                {
                    zam.ParametryDochazky.FondExp = Convert.ToBoolean(mdl.Rows[0]["fond_exp"]);
                }
                zam.ParametryDochazky.GenCastDne = false;
                if (mdl.Rows[0]["gen_cast_dne"] != DBNull.Value)
                {
                    zam.ParametryDochazky.GenCastDne = Convert.ToBoolean(mdl.Rows[0]["gen_cast_dne"]);
                }
                // The model's GenCastDne is overridden to true whenever filling-in is not
                // suppressed by customer or parameter.
                if (!ParametryDochazky.NEDOPLNOVAT_POKUD_ALESPON_JEDEN_ZAZNAM)
                {
                    zam.ParametryDochazky.GenCastDne = true;
                }
                zam.ParametryDochazky.AutGenNe = false;
                if (mdl.Rows[0]["aut_gen_ne"] != DBNull.Value)
                {
                    zam.ParametryDochazky.AutGenNe = Convert.ToBoolean(mdl.Rows[0]["aut_gen_ne"]);
                }
                zam.ParametryDochazky.SchvalNe = false;
                if (mdl.Rows[0]["schval_ne"] != DBNull.Value)
                {
                    zam.ParametryDochazky.SchvalNe = Convert.ToBoolean(mdl.Rows[0]["schval_ne"]);
                }
                zam.ParametryDochazky.GenKod = null;
                if (mdl.Rows[0]["gen_kod"] != DBNull.Value)
                {
                    zam.ParametryDochazky.GenKod = Convert.ToInt32(mdl.Rows[0]["gen_kod"]);
                }
                zam.ParametryDochazky.Pf_jiny = 0;
                if (mdl.Rows[0]["pf_jiny"] != DBNull.Value)
                {
                    zam.ParametryDochazky.Pf_jiny = Convert.ToInt16(mdl.Rows[0]["pf_jiny"]);
                }
                zam.ParametryDochazky.Pf_delka = 0;
                if (mdl.Rows[0]["pf_delka"] != DBNull.Value)
                {
                    zam.ParametryDochazky.Pf_delka = Convert.ToInt16(mdl.Rows[0]["pf_delka"]);
                }
                zam.ParametryDochazky.Pf_jednotka = String.Empty;
                if (mdl.Rows[0]["pf_jednotka"] != DBNull.Value)
                {
                    zam.ParametryDochazky.Pf_jednotka = Convert.ToString(mdl.Rows[0]["pf_jednotka"]);
                }
                zam.ParametryDochazky.Pf_start_datum = null;
                if (mdl.Rows[0]["pf_start_datum"] != DBNull.Value)
                {
                    zam.ParametryDochazky.Pf_start_datum = Convert.ToDateTime(mdl.Rows[0]["pf_start_datum"]);
                }
                zam.ParametryDochazky.Slc_neorez = Convert.ToBoolean(mdl.Rows[0]["slc_neorez"]);
                zam.ParametryDochazky.RizikoPorizovaniEnabled = Convert.ToBoolean(mdl.Rows[0]["riziko"] ?? false);
                zam.ParametryDochazky.Ppd_od = null;
                zam.ParametryDochazky.Ppd_do = null;
                if (mdl.Rows[0]["ppd_od"] != DBNull.Value)
                    zam.ParametryDochazky.Ppd_od = Convert.ToInt16(mdl.Rows[0]["ppd_od"]);
                if (mdl.Rows[0]["ppd_do"] != DBNull.Value)
                    zam.ParametryDochazky.Ppd_do = Convert.ToInt16(mdl.Rows[0]["ppd_do"]);

                if (mdl.Rows[0]["mim_premie"] != DBNull.Value)
                {
                    zam.ParametryDochazky.KodMimoradneOdmenyMistoPrescasu = Convert.ToInt32(mdl.Rows[0]["mim_premie"]);
                }
                else
                {
                    zam.ParametryDochazky.KodMimoradneOdmenyMistoPrescasu = null;
                }
                if (mdl.Rows[0]["ext_terminal"] != DBNull.Value)
                {
                    zam.ParametryDochazky.ExterniTerminal = Convert.ToString(mdl.Rows[0]["ext_terminal"]);
                }
                else
                {
                    zam.ParametryDochazky.ExterniTerminal = null;
                }
                // Convert.ToString turns a DBNull into an empty string, so the parser always
                // receives a string.
                zam.ParametryDochazky.NestrukturovanaData = ModelyPdZam.ParseNestrukturData(Convert.ToString(mdl.Rows[0]["nestruktur_data"]));
                // A null rounding column means no rounding, held as null rather than 0.
                if (mdl.Rows[0]["prichod_zaokr"] != DBNull.Value)
                    zam.ParametryDochazky.PrichodZaokr = Convert.ToInt32(mdl.Rows[0]["prichod_zaokr"]);
                else zam.ParametryDochazky.PrichodZaokr = null;
                if (mdl.Rows[0]["odchod_zaokr"] != DBNull.Value)
                    zam.ParametryDochazky.OdchodZaokr = Convert.ToInt32(mdl.Rows[0]["odchod_zaokr"]);
                else zam.ParametryDochazky.OdchodZaokr = null;



            }
        }

        /// <summary>
        /// Returns the Sumace of the first entry with this code, or -1 when no entry matches. zam
        /// is not read.
        /// </summary>
        public short GetSumaci(ref StrZam zam, int kod)
        {
            short retval = -1;
            foreach (DchKod kody in Globals.DchKody.Polozky)
            {
                if (kody.Vyr_kod == kod)
                {
                    return kody.Sumace;
                }
            }
            return retval;
        }
        public bool IsKodPrest(int kod)
        {
            return (Globals.DchKody.KodyPrest.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodPrescasu(int kod)
        {
            return (Globals.DchKody.KodyPrescasu.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        internal bool IsKodSluzCesty(int aKod)
        {
            // The business-trip code is read from the parameter on every call. A null parameter
            // gives 0, so code 0 would then match.
            int sckod = Convert.ToInt32(Parametry.ParametrCti("ZapisSCKod"));
            return (aKod == sckod);
        }
        public bool IsKodPripl(int kod)
        {
            return (Globals.DchKody.KodyPriplatku.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodNS(int kod)
        {
            // Single-code comparisons, not list searches.
            return (Globals.DchKody.KodNS == kod);
        }
        public bool IsKodFondu(int kod)
        {
            return (Globals.DchKody.KodFondu == kod);
        }
        public bool IsKodNVS(int kod)
        {
            return (Globals.DchKody.KodyNVS.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        public bool IsKodNemoc(int kod)
        {
            // A code missing from the list gives ident 0 and so false, rather than an exception.
            DchKod polozkaKodu = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod);
            return (polozkaKodu?.Ident ?? 0) == 511;
        }
        public bool IsKodOCR(int kod)
        {
            DchKod polozkaKodu = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod);
            return (polozkaKodu?.Ident ?? 0) == 512;
        }
        public bool IsKodOsPrekazekSk(int kod)
        {
            return (Globals.DchKody.KodyOsPrekazekSk.IndexOf("|" + kod.ToString() + "|") > -1);
        }
        /// <summary>
        /// Exact, case-sensitive match on "a".
        /// </summary>
        public static bool TestujIntervalovyPruchod { get { return Parametry.ParametrCti("TestPruchodu") == "a"; } }
        public static PRISL_SMENY_TYP PRISL_SMENY
        {
            get
            {
                // Only "e" assigns a shift to the day on which it ends; any other value uses the
                // day on which it starts.
                if (AlriDor.Funkce.Parametr_cti.Get("prisl_noc_smeny") == "e") return PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY;
                return PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY;
            }
        }
        public static PRISL_SMENY_TYP PRISL_PRIPL_SVATEK
        {
            get
            {
                // When the general rule is end-of-shift, it overrides the holiday-bonus setting.
                // Only under the start-of-shift rule does "k" in prisl_pripl_svatek split the
                // bonus day by day.
                if (PRISL_SMENY == PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST) return PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST;
                if (PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY) return PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY;
                if (Parametry.ParametrCti("prisl_pripl_svatek") == "k") return PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST;
                return PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY;
            }
        }
        public static PRISL_SMENY_TYP PRISL_PRIPL_SOBOTA
        {
            get
            {
                // Same precedence as PRISL_PRIPL_SVATEK, using the Saturday parameter.
                if (PRISL_SMENY == PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST) return PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST;
                if (PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY) return PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY;
                if (Parametry.ParametrCti("prisl_pripl_sobota") == "k") return PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST;
                return PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY;
            }
        }
        public static PRISL_SMENY_TYP PRISL_PRIPL_NEDELE
        {
            get
            {
                // Same precedence as PRISL_PRIPL_SVATEK, using the Sunday parameter.
                if (PRISL_SMENY == PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST) return PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST;
                if (PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY) return PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY;
                if (Parametry.ParametrCti("prisl_pripl_nedele") == "k") return PRISL_SMENY_TYP.KAZDY_DEN_ZVLAST;
                return PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY;
            }
        }
        public static bool NOVY_VYPOCET_PRESTAVEK { get { return true; } }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool KONTROLA_PREKRYTI_INTERVALU => Zakaznik.IsCurrent("MESTSKA_KNIHOVNA_PRAHA") ? true : false;
        public static PrescasyMimoPlanSmenuType PRESCASY_MIMO_PLAN_SMENU
        {
            get
            {
                // One customer counts overtime outside the shift, another on weekends only, and
                // all others do not apply this rule.
                if (Zakaznik.IsCurrent("MESTSKA_KNIHOVNA_PRAHA")) return PrescasyMimoPlanSmenuType.MimoSmenu;
                if (Zakaznik.IsCurrent("JALRALIX")) return PrescasyMimoPlanSmenuType.JenVikend;
                return PrescasyMimoPlanSmenuType.Neaplikovat;
            }
        }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool PRESCAS_VEDOUCI_UMORUJ_JEN_VYSSI_SAZBU => Zakaznik.IsCurrent("MESTSKA_KNIHOVNA_PRAHA") ? true : false;
        public static bool PRESCAS_POCITAT_K_AKT_DNI => Zakaznik.IsCurrent("MESTSKA_KNIHOVNA_PRAHA") ? true : false;
        public static NvKontrolaCerpaniType NV_KONTROLA_CERPANI
        {
            get
            {
                // Exact matches: "v" checks against the higher overtime rate, "a" against all
                // overtime, and anything else, including empty, disables the check.
                switch (Parametry.ParametrCti("NVKontrolaCerp"))
                {
                    case "v": return NvKontrolaCerpaniType.VyssiSazbouPrescasu;
                    case "a": return NvKontrolaCerpaniType.VsechnyPrescasy;
                    default: return NvKontrolaCerpaniType.Neaplikovat;
                }
            }
        }
        /// <summary>
        /// Exact, case-sensitive match on "a".
        /// </summary>
        public static bool PRESTAVKY_ZADANE_I_VYPOCTENE => Parametry.ParametrCti("pre_zad_i_vyp") == "a";
        /// <summary>
        /// Photos need both the customer check in TerminalFotoZakaznik and the terminal_foto
        /// parameter.
        /// </summary>
        public static bool TerminalFoto { get { return TerminalFotoZakaznik && Parametry.ParametrCti("terminal_foto") == "a"; } }
        public static bool TerminalFotoZakaznik => Zakaznik.IsCurrent("LORMENIA CZECH REPUBLIC");
        public static bool WFKodyPovolVlozit => Parametry.ParametrCti("WFKodyPovolVlozit") == "a";

        /// <summary>
        /// Seznam prvku nastavenych v paratmetrech = kody absenci, zapis vykonu kod sluzebni cesty, ...,
        /// Neobsahuje kody nemoci a OCR.
        /// </summary>
        public static List<int> WFKodyAll
        {
            get
            {
                // Collection order is: business-trip code, unapproved code, the absence list, then
                // holiday codes. Duplicates are not removed. For example, "40", "0" and "501,502"
                // give 40, 501, 502, because the zero is skipped.
                var poslanePrvky = new List<int>();

                #region parametry
                // zapis vykonu
                _vytahniKod(ref poslanePrvky, "ZapisSCKod");
                // Neodsouhlaseno
                _vytahniKod(ref poslanePrvky, "ZapisNVKod");

                // Absence
                string kody = Parametry.ParametrCti("AbsenceKody");
                if (!string.IsNullOrEmpty(kody))
                {
                    // Every comma-separated item must be an integer: an empty item from ",," or a
                    // trailing comma makes int.Parse throw FormatException.
                    List<int> WAbsencekody = kody.Split(',').ToList().Select(int.Parse).ToList();
                    poslanePrvky.AddRange(WAbsencekody);
                }
                #endregion


                // Holiday codes are added only when action right 361 is granted and the code set
                // is loaded. Zero-valued single codes are skipped.
                if (PravaAkce.PristupPovolen(361))
                {
                    DchKodyPar dchKody = Globals.DchKody;
                    if (dchKody != null)
                    {
                        if (dchKody.KodDovolCelyDen != 0)
                        {
                            poslanePrvky.Add(dchKody.KodDovolCelyDen);
                        }
                        if (dchKody.KodDovolPulDen != 0)
                        {
                            poslanePrvky.Add(dchKody.KodDovolPulDen);
                        }
                        _vytahniKody(ref poslanePrvky, dchKody.KodDovolInterval);
                        _vytahniKody(ref poslanePrvky, dchKody.KodDovolHodiny);
                    }
                }
                return poslanePrvky;
            }
        }

        /// <summary>
        /// Accepts the pipe-delimited list format of the code set and strips one leading and one
        /// trailing pipe, so "|7|9|" gives 7 and 9. An empty string or a lone "|" adds nothing, but
        /// an empty inner item such as "7||9" makes int.Parse throw.
        /// </summary>
        private static void _vytahniKody(ref List<int> kody, string retez)
        {
            if (string.IsNullOrEmpty(retez) || (retez == "|")) return;
            if (retez.StartsWith("|")) retez = retez.Substring(1);
            if (retez.EndsWith("|")) retez = retez.Substring(0, retez.Length - 1);

            kody.AddRange(retez.Split('|').ToList().Select(int.Parse).ToList());
        }
        /// <summary>
        /// Adds a single code from a parameter only when it parses and is non-zero. Missing or
        /// non-numeric values are skipped silently.
        /// </summary>
        private static void _vytahniKod(ref List<int> kody, string parametr)
        {
            int WParam = 0;
            if (int.TryParse(Parametry.ParametrCti(parametr), out WParam))
                if (WParam != 0) kody.Add(WParam);
        }
        /// <summary>
        /// Exact, case-sensitive match on "a".
        /// </summary>
        public static bool KODY_PODLE_DRUHU_POM => Parametry.ParametrCti("KodyPodlePomeru") == "a";
        /// <summary>
        /// Lower-cased comparison, so "A" also counts.
        /// </summary>
        public static bool PROMAZAVAT_ROZDELENE_PRESCASY { get { return Parametry.ParametrCti("PromazavatRozdPresc").ToLower() == "a"; } }
        public static bool NV_DO_PRAC_LISTU { get { return Parametry.ParametrCti("NV_DoPracListu").ToLower() == "a"; } }
        public static bool PrestavkuNaKonciSmeny { get { return Parametry.ParametrCti("GenPrestNaKonciSmeny").ToLower() == "a"; } }
        /// <summary>
        /// When StrDecNum yields null, the limit is 0.
        /// </summary>
        public static decimal NegenerovatPriIntevaluDelsimNez { get { return Parametry.ParametrCti("NeGenPrestIntDelsiNez").StrDecNum() ?? 0.00m; } }
        /// <summary>
        /// The parsed number is truncated to an integer, so any value from 1 up to (but not
        /// including) 2 enables filling the entered break to full length. Everything else, or an
        /// unparsable value, leaves the option unused.
        /// </summary>
        public static ZadaneIGenerovanePrestavkyEnum ZadaneIGenerovanePrestavy { get { return (int)(Parametry.ParametrCti("PrestZadaneIGenerovane").StrDecNum() ?? 0.0m) == 1 ? ZadaneIGenerovanePrestavkyEnum.DoplnovatZadanouNaPlnouDelku : ZadaneIGenerovanePrestavkyEnum.Neaplikovat; } }
        /// <summary>
        /// Lower-cased comparison, so "A" also counts.
        /// </summary>
        public static bool DVA_STEJNE_KODY_PO_SOBE_JE_CHYBA => Parametry.ParametrCti("DvaStejneKodyChyba").ToLower() == "a";
        /// <summary>
        /// Fixed values rather than parameters.
        /// </summary>
        public static decimal LimitDPPHodin => 300m;
        public static int TydnyProDPC => 52;
        public static DRUHY_PULDEN_FLOATING DRUHY_PULDEN_FLOATING
        {
            get
            {
                // Four inputs are accepted: "a" and "1" mean the same thing, "2" means any time
                // and "0" means off.
                string parametr = Parametry.ParametrCti("FloatingPulden");
                if (parametr == "a" || parametr == "1")
                {
                    return DRUHY_PULDEN_FLOATING.JenPokudZacatekSpadaDoIntervaluDruhehoPulDne;
                }
                else if (parametr == "2")
                {
                    return DRUHY_PULDEN_FLOATING.Kdykoliv;
                }
                else if (parametr == "0")
                {
                    return DRUHY_PULDEN_FLOATING.Ne;
                }
                else throw new Exception("Neplatná hodnota parametru FloatingPulden: " + parametr);
            }
        }
        public static PRVNI_PULDEN_FLOATING PRVNI_PULDEN_FLOATING
        {
            get
            {
                string parametr = Parametry.ParametrCti("FloatingPulden1");
                PRVNI_PULDEN_FLOATING result;
                // Enum.TryParse accepts a case-sensitive member name or a number. A number with no
                // matching member still parses, so only non-matching text throws.
                if (Enum.TryParse(parametr.ToString(), out result)) return result;
                else throw new Exception("Neplatná hodnota parametru FloatingPulden1: " + parametr);
            }
        }
        /// <summary>
        /// Depends only on the current customer.
        /// </summary>
        public static bool WelnetixSKUprava => Zakaznik.IsCurrent("J&T SR");

        public static bool PELBEREX_VARIANTA => Zakaznik.IsCurrent("PELBEREX_GROUP");

        /// <summary>
        /// The risk shift payroll code comes from kod_smen_riz_3 and is converted with ToIntNull.
        /// </summary>
        public static int? RizikoPorizovaniMzdKod => AlriDor.Funkce.Parametr_cti.Get("kod_smen_riz_3").ToIntNull();

        public bool DenPrislZjistovatProtiPlanu
        {
            get
            {
                // Read from application configuration, not the parameter table; the default is
                // false when the key is missing.
                return AppConfiguration.GetAppSetting<bool>("DenPrislZjistovatProtiPlanu", false);
            }
        }

        /// <summary>
        /// The conditional operator binds more loosely than ||, so this is true when either
        /// customer matches or the parameter is exactly "a".
        /// </summary>
        public static bool TerminalovePruchodyZobrazit => Zakaznik.IsCurrent("ELTAVEL_GROUP") || Zakaznik.IsCurrent("SFDI") || Parametry.ParametrCti("TerminalovePruchody") == "a" ? true : false;


        /// <summary>
        /// Only one customer gets the two fixed codes; everyone else gets an empty list.
        /// </summary>
        public List<int> GetKodyWed()
        {
            var result = new List<int>();
            if (Zakaznik.IsCurrent("J&T GROUP"))
            {
                result.Add(61);
                result.Add(612);
            }
            return result;
        }
        public List<int> GetKodyProNenavazovaniWED()
        {
            // Empty items are dropped and an empty parameter gives an empty list. A non-numeric
            // item throws FormatException.
            return Parametry.ParametrCti("KodyNenavazovaniWED").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(aa => Convert.ToInt32(aa)).ToList();
        }
        public static List<int> DochazkaD4_KodyPoznamek()
        {
            // Same parsing as GetKodyProNenavazovaniWED: an empty parameter gives an empty list,
            // and non-numeric items throw.
            return Parametry.ParametrCti("DchKodyPoznamka").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?.ToList().Select(aa => Convert.ToInt32(aa))?.ToList() ?? new List<int>();
        }

        public static List<DateTime> ExtraSvatkyAlaNay
        {
            get
            {
                if (DochazkaD4)
                    return new List<DateTime>();//kdyz je dochazka d4, parametr se nebere v potaz
                // DateTime.Parse uses the current thread culture, so the stored dates must be
                // written in that culture's format; an unreadable item throws FormatException.
                return Parametry.ParametrCti("ExtraSvatekPřiplatek").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?.ToList().Select(aa => DateTime.Parse(aa)).ToList() ?? new List<DateTime>();
            }
        }
    }
}
