/*
 * Holds the application server's process-wide state and helpers. Init reads SMTP sending settings
 * and OAuth values from parameters into static fields. InitNotifInfos loads the notification
 * definitions from cis_notifikaci into a static array, which the GetNotifikaceSKodem and
 * GetPrioritaNotifikaceSKodem lookups then search by code. Because these are plain static fields,
 * Init and InitNotifInfos must run before anything reads them; only the enum overload of
 * GetNotifikaceSKodem loads the array on its own when it is still null, while the other lookups
 * simply report "not found". An instance pair, BeginSwitchDomain and EndSwitchDomain, loads
 * RazorTo.dll into a separate AppDomain and unloads it again. The remaining members are small
 * conversions: date strings, six-digit times, plain text to HTML line breaks, password masking in
 * connection strings, and an Oracle session optimizer switch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AlriDor.Data;
using AlriDor.AS.WCF;
using AlriDor.AS.ASClasses;
using System.Data;
using System.Data.OracleClient;
using System.Reflection;
using System.Security.Permissions;
using AlriDor.Zpravy;
using Microsoft.Practices.EnterpriseLibrary.Data;
using RazorTo;
using System.Text;

using Syncfusion.XlsIO;
using WCFLib;
using Confluent.Kafka;
using System.Security.Policy;
using Confluent.SchemaRegistry.Serdes;
using AlriDor.Funkce;

namespace ASServer
{
    /// <summary>
    /// Everything here is static except BeginSwitchDomain and EndSwitchDomain, so only those two
    /// need an instance of the class.
    /// </summary>
    public class Objects
    {
        /// <summary>
        /// Folder that BeginSwitchDomain searches for RazorTo.dll when calledFromService is true;
        /// with false it uses the current directory instead.
        /// </summary>
        public static string ServicePath;
        public static bool isInit;
        /// <summary>
        /// Init resets this and sendFromName to null and then fills them. The address comes from
        /// AS_E_Odesilatel or, when that is blank or missing, from AS_odesilatel.
        /// </summary>
        public static string sendFromAdr;
        public static string sendFromName;
        public static string sendHost;
        public static string sendPort;
        /// <summary>
        /// Holds sendPort parsed as a short by Init. Any value that fails the parse, including null
        /// or a number above 32767, becomes 25.
        /// </summary>
        public static short smtpPort;
        public static string sendUser;
        public static string sendPassword;
        public static bool sendSSL;
        /// <summary>
        /// Chosen by Init from AS_E_CharSet: "1" selects code page 28592, "2" selects code page
        /// 1250, and a blank value, any other value or a failure selects UTF-8.
        /// </summary>
        public static System.Text.Encoding sendEncoding;
        public static bool bitUseDefaultCredential;

        public static string SslProtocols;
        public static int SslOption;
        /// <summary>
        /// Init converts the SMTP_OA parameter into this value through
        /// MailKitClient.GetOAuthMethodValue. ClientId, ClientSecret, TenantId and Scopes are
        /// stored exactly as read, without trimming.
        /// </summary>
        public static int OauthMethod;
        public static string ClientId;
        public static string ClientSecret;
        public static string TenantId;
        public static string Scopes;

        /// <summary>Kinds of the messages a task writes for its own run.</summary>
        public enum ENotifZpravaTyp
        {
            /// <summary>
            /// Takes its number straight from Zprava.TypZpravy, so casting between the two enums
            /// keeps the same value.
            /// </summary>
            Zprava = (int)AlriDor.Zpravy.Zprava.TypZpravy.Zprava,
        }

        /// <summary>States of a zpravy row (zpravy.stav); 0 is a finished message.</summary>
        public enum ZPRAVY_STAVY : short
        {
            NEPRECTENO = 1,
        }

        /// <summary>
        /// Each value is compared as an int with NotifikaceInfo.Kod, which is read from the kod
        /// column of cis_notifikaci. Renumbering a member therefore changes which row the lookups
        /// find.
        /// </summary>
        public enum ENotifikaceInfoKod
        {
            N001VyplatniListky                = 1,
            N002HodnoceniZamestnancu          = 2,
            N003VyhodnoceniSkoleni            = 3,
            N004UkonceniPracovnichPomeru      = 4,
            N005PrenosUchazecuZlmc            = 5,
            N006SestavaUchazecuZPortalu       = 6,
            N007PrenosNakladovychTransakciMezdDoAx = 7,
            N008PrenosPlatebnihoPrikazuMzdovychTransakciDoAx = 8,
            N009PrenosEvidencnichUdajuZamestnancuDoAx = 9,
            N010TestEmailu = 10,
            N011ProdlouzeniSouhlasuSeZpracOsUdaju = 11,
            N012NoviUchazeciPresWebSestava = 12,
            N013PrenosDoAttis = 13,
            N014PrenosDoSap = 14,
            N015                              = 15,
            N016                              = 16,
            N017                              = 17,
            N018VystupZamestnancu             = 18,
            N019KonecZkusebniDoby             = 19,
            N020                              = 20,
            N021                              = 21,
            N022                              = 22,
            N023                              = 23,
            N024                              = 24,
            N025                              = 25,
            N026                              = 26,
            N027                              = 27,
            N028                              = 28,
            N029                              = 29,
            N030                              = 30,
            N031                              = 31,
            N032                              = 32,
            N033                              = 33,
            N034KonciPlatnostVzdelavaciAktivity = 34,
            N035SouhrnKvalifikacnichPozadavku = 35,
            N036KonciPlatnostLekarskeProhlidky = 36,
            N037                              = 37,
            N038                              = 38,
            N039                              = 39,
            N040                              = 40,
            N041                              = 41,
            N042                              = 42,
            N043                              = 43,
            N044                              = 44,
            N045                              = 45,
            N046                              = 46,
            N047                              = 47,
            N048                              = 48,
            N049                              = 49,
            N050                              = 50,
            N051                              = 51,
            N052                              = 52,
            N053                              = 53,
            N054                              = 54,
            N055                              = 55,
            N056                              = 56,
            N057                              = 57,
            N058                              = 58,
            N059                              = 59,
            N060                              = 60,
            N061                              = 61,
            N062PrenosSAPSuccessFactors       = 62,
            N063NevyrizeneWorkflowVTerminu    = 63,    
            N064PrenosDoAxAlvoNor               = 64,
            N065KonecZkusebniDobyPodrizeneho  = 65,
            N066NastupNovehoPodrizeneho       = 66,
            N067KonecDobyUrcite               = 67,
            N068TestBehuAS                    = 68,
            N069VypisZInsolvencnihoRejstriku  = 69,
            N070AktualizaceKurzu              = 70,
            N071ImportDochazky                = 71,
            N072Prenos2AlvoNor                  = 72,
            CyviLor                          = 73,
            N074BlahopraniNarozeniny          = 74,
            N075DistribuceELDP                = 75,
            N076SynchronizaceKalendare        = 76,
            N077TestBehuASEmailem             = 77,
            N078DokumentyVysteveneSK          = 78,
            N079SluzCestyKmZam                = 79,
            N080SluzCestyKmEmail              = 80,
            N081FTPHromadnyPrikaz             = 81,
            N082ImportProduktivity            = 82,
            N083WSMobApp                      = 83,
            N084ImportSapJalrebex                = 84,
            N085UkonceniPPV                   = 85,
            N086PruchodySalto                 = 86,
            N087ImportPersonalnichDat         = 87,
            N088ImportVyrobyDoKSDochazky      = 88,
            N089SynchronizaceDatDoGIRITON     = 89,
            N090VyveskaZmenaNaplnePrace       = 90,
            N091VyveskaNovaUdalost            = 91,
            N092ImportPersonalnichDat         = 92,
            N093AutomatickeUzavreniPozadavku  = 93,
            N094ProhlaseniDodrzovaniPredpisu  = 94,
            N095NovaAnketa                    = 95,
            N096VystupZamestnanceDotaznik     = 96,
            N097PruchodyKafka                 = 97,
            N098GenerovaniDochazkyKafka       = 98,
            N099SablonovaciSystem             = 99,
            N100ObecnaNotifikace              = 100,
            N101DokumentyVysteveneCZ          = 101,
            N102ImportPersonalnichDat         = 102,
            N103ImportZMezd                   = 103,
            N104ImportPruchodu                = 104,
            N105NarozeninyZamestnancu         = 105,
            N106SouhrnKvalifikacnichPozadavkuZam = 106,
            N107KSdochazka                    = 107,
            N108KontrolaZalPozPlanDoch        = 108,
            N109ExportDatEvravan               = 109, 
            N110KlicovaCinnost                = 110,
            N114PruchodyRealEstate            = 114,
            N115ImportDochazkyRON             = 115,
            N116ImportDochazkyRON             = 116,
            N117ImportAbsenciRON              = 117,
            N118KonciPlatnostLekarskeProhlidkyZam = 118,
            N119TSARazitka                    = 119,
            N120ImportCipovychKaretRON        = 120,
            N121TCarsImportVozidel            = 121,
            N122KontrolaExternihoPodepisovaniDokumentu = 122,
            N123ImportPruchoduPelberex          = 123
        }

        /// <summary>
        /// Třída obsahuje informace o dané notifikaci.
        /// Jsou obsaženy v tabulce CIS_NOTIFIKACI.
        /// </summary>
        public class NotifikaceInfo
        {
            /// <summary>
            /// Informace o notifikaci. Tato varianta neobsahuje informace o frekvenci spouštění.
            /// </summary>
            /// <param name="kod"></param>
            /// <param name="nazev"></param>
            /// <param name="aplikace"></param>
            /// <param name="druh_odezvy"></param>
            /// <param name="datum_od"></param>
            /// <param name="datum_do"></param>
            /// <param name="priorita"></param>
            /// <param name="specifikum_1"></param>
            /// <param name="specifikum_2"></param>
            /// <param name="specifikum_3"></param>
            /// <param name="specifikum_4"></param>
            /// <param name="specifikum_5"></param>
            /// <param name="specifikum_6"></param>
            /// <param name="specifikum_7"></param>
            /// <param name="specifikum_8"></param>
            /// <param name="specifikum_9"></param>
            /// <param name="specifikum_10"></param>
            /// <param name="aSkupina"></param>
            /// <param name="aCilMazani"></param>
            public NotifikaceInfo(int kod, string nazev, string aplikace, string druh_odezvy, string datum_od, string datum_do,
                int priorita, string specifikum_1, string specifikum_2, string specifikum_3, string specifikum_4,
                string specifikum_5, string specifikum_6, string specifikum_7, string specifikum_8, string specifikum_9, string specifikum_10,
                string aSkupina, short aCilMazani) :
                this(kod, nazev, aplikace, druh_odezvy, datum_od, datum_do,null,null, null,priorita, specifikum_1, specifikum_2, specifikum_3, specifikum_4,
                specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10,aSkupina, aCilMazani)
            {
                // The chained constructor has already set this to true and left the interval,
                // count and first-run fields null. Resetting it marks objects built by the
                // fallback pass of InitNotifInfos, which has no period data.
                ExtendedProperties = false;
            }

            /// <summary>
            /// Informace o notifikaci.
            /// </summary>
            /// <param name="kod"></param>
            /// <param name="nazev"></param>
            /// <param name="aplikace"></param>
            /// <param name="druh_odezvy"></param>
            /// <param name="datum_od"></param>
            /// <param name="datum_do"></param>
            /// <param name="jednotka_intervalu"></param>
            /// <param name="pocet_jednotek"></param>
            /// <param name="prvni_spusteni"></param>
            /// <param name="priorita"></param>
            /// <param name="specifikum_1"></param>
            /// <param name="specifikum_2"></param>
            /// <param name="specifikum_3"></param>
            /// <param name="specifikum_4"></param>
            /// <param name="specifikum_5"></param>
            /// <param name="specifikum_6"></param>
            /// <param name="specifikum_7"></param>
            /// <param name="specifikum_8"></param>
            /// <param name="specifikum_9"></param>
            /// <param name="specifikum_10"></param>
            public NotifikaceInfo(int kod, string nazev, string aplikace, string druh_odezvy, string datum_od, string datum_do,
                string jednotka_intervalu, decimal ? pocet_jednotek, DateTime ? prvni_spusteni, int priorita,
                      string specifikum_1, string specifikum_2, string specifikum_3, string specifikum_4,
                      string specifikum_5, string specifikum_6, string specifikum_7, string specifikum_8, string specifikum_9, string specifikum_10,string aSkupina,
                short aCilMazani)
            {
                ExtendedProperties = true;
                Kod = kod;
                Nazev = nazev;
                // Only the first character of aplikace and druh_odezvy is kept, and a null value
                // becomes '0'.
                Aplikace = aplikace == null ? '0' : aplikace[0];
                DruhOdezvy = druh_odezvy == null ? '0' : druh_odezvy[0];
                // datum_od must be exactly 10 characters long. The year is taken from characters
                // 0–3, the month from 5–6 and the day from 8–9; characters 4 and 7 are not
                // checked, so any separator works. A null value, another length or a non-numeric
                // part gives MinValue, which leaves the validity window open at the start.
                if (datum_od == null)
                {
                    DatumOd = DateTime.MinValue;
                }
                else
                {
                    if (datum_od.Length != 10)
                    {
                        DatumOd = DateTime.MinValue;
                    }
                    else
                    {
                        Int32 temp_year;
                        Int32 temp_month = -1;
                        Int32 temp_day = -1;
                        // If the parts parse as numbers but form no real date, such as month 13,
                        // the DateTime constructor throws ArgumentOutOfRangeException to the
                        // caller. In InitNotifInfos that lands in the per-row catch.
                        if (Int32.TryParse(datum_od.Substring(0, 4), out temp_year) && Int32.TryParse(datum_od.Substring(5, 2), out temp_month) && Int32.TryParse(datum_od.Substring(8, 2), out temp_day))
                        {
                            DatumOd = new DateTime(temp_year, temp_month, temp_day);
                        }
                        else
                        {
                            DatumOd = DateTime.MinValue;
                        }
                    }
                }

                // datum_do follows the same parsing rules, but falls back to MaxValue, so a
                // missing or malformed end date means the entry never expires.
                if (datum_do == null)
                {
                    DatumDo = DateTime.MaxValue;
                }
                else
                {
                    if (datum_do.Length != 10)
                    {
                        DatumDo = DateTime.MaxValue;
                    }
                    else
                    {
                        Int32 temp_year;
                        Int32 temp_month = -1;
                        Int32 temp_day = -1;
                        if (Int32.TryParse(datum_do.Substring(0, 4), out temp_year) && Int32.TryParse(datum_do.Substring(5, 2), out temp_month) && Int32.TryParse(datum_do.Substring(8, 2), out temp_day))
                        {
                            DatumDo = new DateTime(temp_year, temp_month, temp_day);
                        }
                        else
                        {
                            DatumDo = DateTime.MaxValue;
                        }
                    }
                }

                // The interval fields are stored as given; through the short constructor they are
                // all null.
                JednotkaIntevalu = jednotka_intervalu;
                PocetJednotek = pocet_jednotek;
                PrvniSpusteni = prvni_spusteni;
                Priorita = priorita;
                Specifikum1 = specifikum_1;
                Specifikum2 = specifikum_2;
                Specifikum3 = specifikum_3;
                Specifikum4 = specifikum_4;
                Specifikum5 = specifikum_5;
                Specifikum6 = specifikum_6;
                Specifikum7 = specifikum_7;
                Specifikum8 = specifikum_8;
                Specifikum9 = specifikum_9;
                Specifikum10 = specifikum_10;
                Skupina = aSkupina;
                CilMazani = aCilMazani; 
            }

        

            public int Kod { get; set; }
            public string Nazev { get; set; }
            public char Aplikace { get; set; }
            public char DruhOdezvy { get; set; }
            public DateTime DatumOd { get; set; }
            public DateTime DatumDo { get; set; }
            public string JednotkaIntevalu { get; set; }
            public decimal? PocetJednotek { get; set; }
            public DateTime? PrvniSpusteni { get; set; }
            /// <summary>
            /// True only for objects built by the full constructor, which means the first,
            /// period-aware pass of InitNotifInfos.
            /// </summary>
            public bool ExtendedProperties { get; set; }
            /// <summary>
            /// InitNotifInfos forces this to 10 for codes 10 and 68. Otherwise it comes from the
            /// priorita column, or is -1 when that column is null.
            /// </summary>
            public int Priorita { get; set; }
            public string Skupina { get; set; }
            /// <summary>
            /// Read from cil_mazani, or 0 when that column is null.
            /// </summary>
            public short CilMazani { get; set; }
            public string Specifikum1 { get; set; }
            public string Specifikum2 { get; set; }
            public string Specifikum3 { get; set; }
            public string Specifikum4 { get; set; }
            public string Specifikum5 { get; set; }
            public string Specifikum6 { get; set; }
            public string Specifikum7 { get; set; }
            public string Specifikum8 { get; set; }
            public string Specifikum9 { get; set; }
            public string Specifikum10 { get; set; }
        }

        /// <summary>
        /// Shared cache filled by InitNotifInfos, with one slot per cis_notifikaci row in reader
        /// order. A slot stays null when converting its row threw, and the lookup methods search
        /// this array.
        /// </summary>
        public static NotifikaceInfo[] listNotifInfos;

        /// <summary>
        /// The caller owns the returned child domain and should hand it to EndSwitchDomain once it
        /// has finished with remoteRazor. On an exception, null is returned and remoteRazor stays
        /// null, because it is cleared first.
        /// </summary>
        public AppDomain BeginSwitchDomain(out RazorToClass remoteRazor, bool calledFromService = true)
        {
            remoteRazor = null;
            try
            {
                AppDomain parentDomain = AppDomain.CurrentDomain;
                // No assembly is listed as fully trusted; the grant set passed to CreateDomain is
                // unrestricted in any case.
                StrongName[] NON_PRIVILEGED_STRONG_NAMES = new StrongName[0];
                // The GUID suffix gives each child domain its own friendly name.
                String childDomainName = String.Format("KsAsDomain-{0}", Guid.NewGuid());
                if (parentDomain == null)
                {
                    return null;
                }
                // The child copies the parent's setup information, so it probes for assemblies
                // from the same base directory and configuration.
                AppDomain childDomain = AppDomain.CreateDomain(childDomainName, null, parentDomain.SetupInformation, new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted), NON_PRIVILEGED_STRONG_NAMES);
                string razorDllPath = "";
                if (calledFromService)
                {
                    razorDllPath = System.IO.Path.Combine(Objects.ServicePath, "RazorTo.dll");
                }
                else
                {
                    razorDllPath = System.IO.Path.Combine(Environment.CurrentDirectory, "RazorTo.dll");
                }
                // LoadFrom also loads RazorTo.dll into the current domain. Only its FullName is
                // used afterwards, so the child can resolve the assembly by name through its
                // copied probing paths.
                Assembly loadedAssembly = Assembly.LoadFrom(razorDllPath);
                if (loadedAssembly == null)
                {
                    AsServerException aex = new AsServerException("Nedošlo k načtení knihovny 'RazorTo.dll'.");
                    return parentDomain;
                }
                childDomain.Load(loadedAssembly.FullName);

                // The RazorToClass instance is created inside the child domain, and the reference
                // is handed back to the parent. The type name string must match the class defined
                // in RazorTo.dll.
                remoteRazor = (RazorToClass)childDomain.CreateInstanceAndUnwrap
                               (typeof(RazorToClass).Assembly.FullName,
                               "RazorTo.RazorToClass");
                return childDomain;
            }
            catch (Exception e)
            {
                // The exception is wrapped in AsServerException at Warning level and is not
                // rethrown.
                AsServerException exc = new AsServerException(e, EventLogEntryType.Warning);
            }
            return null;
        }

        /// <summary>
        /// A null domain is ignored. Only AppDomainUnloadedException, raised when the domain is
        /// already gone, is reported at Warning level; other unload errors, such as
        /// CannotUnloadAppDomainException, reach the caller.
        /// </summary>
        public void EndSwitchDomain(AppDomain domain)
        {
            if (domain != null)
            {
                try
                {
                    AppDomain.Unload(domain);
                }
                catch (AppDomainUnloadedException exc)
                {
                    AsServerException ex = new AsServerException(exc, EventLogEntryType.Warning);
                }
            }
        }

        public static void OpimizeOra(string provider)
        {
            // The provider names are compared case-insensitively through ToUpper on both sides;
            // for any other provider the method does nothing.
            if (provider.ToUpper() == "System.Data.OracleClient".ToUpper())
            {
                string rule = Parametr_cti.Get("ora_optimizer")?.Trim();
                if (string.IsNullOrWhiteSpace(rule))
                {
                    return;
                }
                // The value is concatenated into SQL text, so anything other than digits and dots
                // stops the method before the statement is built. For example, "1.2.3" passes,
                // while "1.2 a" or a quote is rejected; outer spaces were already trimmed away.
                foreach (char c in rule)
                {
                    if (!(Char.IsDigit(c) || c == '.'))
                    {
                        return;
                    }
                }
                // ALTER SESSION changes the optimizer feature level only for the Oracle session
                // this statement runs on.
                SqlPrikaz.ExecuteNonQuery("ALTER SESSION SET optimizer_features_enable = '" + rule + "'", true);
            }
        }


        /// <summary>
        /// Vrátí prioritu notifikace (== počet poběhů krát) se zadaným kódem v případě, že je pouze jedna.
        /// </summary>
        /// <param name="kod"></param>
        /// <returns></returns>
        public static int GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod kod)
        {
            try
            {
                if (listNotifInfos == null)
                {
                    return -1;
                }
                if (listNotifInfos.Count() < 1)
                {
                    return -1;
                }
                // Selects entries with a matching code whose DatumOd..DatumDo window contains the
                // current time. The query is deferred, so Count and FirstOrDefault each run it
                // again and read DateTime.Now again.
                var listKodu = from x in listNotifInfos
                               where (x.Kod == (int)kod && x.DatumOd <= DateTime.Now && DateTime.Now <= x.DatumDo)
                               select (x.Priorita);
                if (listKodu != null)
                {
                    // Exactly one active match is required, so -1 means none, ambiguous, or cache
                    // not loaded. After a successful InitNotifInfos there can be at most one,
                    // because duplicate codes make that load stop.
                    if (listKodu.Count() == 1)
                    {
                        return listKodu.DefaultIfEmpty(-1).FirstOrDefault();
                    }
                    return -1;
                }
                return -1;
            }
            catch (Exception exKodu)
            {
                // This catch is also reached when the array holds a null slot left by a failed
                // row, because x.Kod then throws NullReferenceException. The code is written to
                // the event log at Information level, and -1 is returned.
                EventLogWorker.PutToLog(exKodu.Message + " pro kod = " + ((int)kod).ToString(), EventLogEntryType.Information);
                AsServerException exNew = new AsServerException(exKodu);
                return -1;
            }
        }
        /// <summary>
        /// Vrátí prioritu notifikace (== počet poběhů krát) se zadaným kódem v případě, že je pouze jedna.
        /// </summary>
        /// <param name="kod"></param>
        /// <returns></returns>
        public static int GetPrioritaNotifikaceSKodem(Int16 kod)
        {
            // Works like the enum overload but compares the raw number with Kod. It never loads
            // the cache, so a null listNotifInfos gives -1.
            try
            {
                if (listNotifInfos == null)
                {
                    return -1;
                }
                if (listNotifInfos.Count() < 1)
                {
                    return -1;
                }
                var listKodu = from x in listNotifInfos
                               where (x.Kod == kod && x.DatumOd <= DateTime.Now && DateTime.Now <= x.DatumDo)
                               select (x.Priorita);
                if (listKodu != null)
                {
                    if (listKodu.Count() == 1)
                    {
                        return listKodu.DefaultIfEmpty(-1).FirstOrDefault();
                    }
                    return -1;
                }
                return -1;

            }
            catch (Exception exKodu)
            {
                EventLogWorker.PutToLog(exKodu.Message + " pro kod = " + kod, EventLogEntryType.Information);
                AsServerException exNew = new AsServerException(exKodu);
                return -1;
            }
        }

        /// <summary>
        /// Vrátí notifikační informace se zadaným kódem v případě, že je pouze jedna.
        /// </summary>
        /// <param name="kod"></param>
        /// <returns></returns>
        public static NotifikaceInfo GetNotifikaceSKodem(Objects.ENotifikaceInfoKod kod)
        {
            // Loads the cache lazily through InitNotifInfos when it is null. If that load fails
            // before the array is allocated, the array stays null and null is returned; a partly
            // filled array is still searched.
            try
            {
                if (listNotifInfos == null)
                {
                    InitNotifInfos();
                }
                if (listNotifInfos == null)
                {
                    return null;
                }
                var listKodu = from x in listNotifInfos
                               where (x.Kod == (int)kod && x.DatumOd <= DateTime.Now && DateTime.Now <= x.DatumDo)
                               select (x);
                if (listKodu.ToList() != null)
                {
                    // Exactly one active entry with the code must exist, otherwise null is
                    // returned, the same rule the priority lookup applies.
                    if ((listKodu.ToList()).Count == 1)
                    {
                        return listKodu.DefaultIfEmpty(null).FirstOrDefault();
                    }
                    return null;
                }
                return null;
            }
            catch (Exception exKodu)
            {
                AsServerException exNew = new AsServerException(exKodu);
                return null;
            }
        }

        /// <summary>
        /// Vrátí notifikační informace se zadaným kódem v případě, že je pouze jedna.
        /// </summary>
        /// <param name="kod"></param>
        /// <returns></returns>
        public static NotifikaceInfo GetNotifikaceSKodem(Int16 kod)
        {
            // Unlike the enum overload, this one does not call InitNotifInfos, so it returns null
            // until something else has loaded the cache.
            try
            {
                if (listNotifInfos == null)
                {
                    return null;
                }
                var listKodu = from x in listNotifInfos
                               where (x.Kod == kod && x.DatumOd <= DateTime.Now && DateTime.Now <= x.DatumDo)
                               select (x);
                if (listKodu.ToList() != null)
                {
                    if ((listKodu.ToList()).Count == 1)
                    {
                        return listKodu.DefaultIfEmpty(null).FirstOrDefault();
                    }
                    return null;
                }
                return null;
            }
            catch (Exception exKodu)
            {
                AsServerException exNew = new AsServerException(exKodu);
                return null;
            }
        }


        /// <summary>
        /// Vrátí string (6/15/17 znaků) převeden na nullable datum (není-li nullable, pak je minDate).
        /// Metoda byla dříve v deskovém Common.DatumACas.
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static DateTime? GetNullableDateTimeFromString(string dateStr)
        {
            try
            {
                if (dateStr == null)
                {
                    return null;
                }
                dateStr = dateStr.Trim();
                // The trimmed length selects the parser: 6, 15 or 17 characters go to the matching
                // F_DateTime conversion, and any other length gives null. A parser exception is
                // wrapped in AsServerException, and null is returned.
                switch (dateStr.Length)
                {

                    case 6:
                        return AlriDor.Funkce.F_DateTime.String6ToDateTime(dateStr);
                    case 15:
                        return AlriDor.Funkce.F_DateTime.String15ToDateTime(dateStr);
                    case 17:
                        return AlriDor.Funkce.F_DateTime.String17ToDateTime(dateStr);
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                AsServerException exx = new AsServerException(e);
                return null;
            }
        }


        public static void Init()
        {
            // Clearing both first means values from an earlier call do not survive when the sender
            // parameters are now missing.
            sendFromAdr = null;
            sendFromName = null;
            try
            {
                string encStr = Parametr_cti.Get("AS_E_CharSet");
                if (string.IsNullOrWhiteSpace(encStr))
                {
                    sendEncoding = System.Text.Encoding.UTF8;
                }
                else
                {
                    switch(encStr)
                    {
                        case "1":
                            sendEncoding = System.Text.Encoding.GetEncoding(28592);
                            break;
                        case "2":
                            sendEncoding = System.Text.Encoding.GetEncoding(1250);
                            break;
                        default:
                            sendEncoding = System.Text.Encoding.UTF8;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                sendEncoding = System.Text.Encoding.UTF8;
            }
            try
            {
                // AS_E_Jmeno may be absent thanks to the null-conditional operator. A missing
                // AS_E_Odesilatel throws on Trim, so the catch clears only the address, and the
                // name that was read stays.
                sendFromName = Parametr_cti.Get("AS_E_Jmeno")?.Trim();
                sendFromAdr = Parametr_cti.Get("AS_E_Odesilatel").Trim();
            }
            catch (Exception)
            {
                sendFromAdr = null;
            }
            try
            {
                if (string.IsNullOrWhiteSpace(sendFromAdr))
                {
                    sendFromAdr = Parametr_cti.Get("AS_odesilatel").Trim();
                }
                // Each of these reads calls Trim directly, so a missing parameter throws and
                // silently ends the block. The settings after it (port, user, password, SSL) then
                // keep their previous values.
                sendHost = Parametr_cti.Get("AS_SMTP").Trim();
                sendPort = Parametr_cti.Get("AS_SMTP_Port").Trim();
                sendUser = Parametr_cti.Get("AS_SMTP_User").Trim();
                string sendPass = Parametr_cti.Get("AS_SMTP_Pass");
                if (sendPass == null)
                {
                    sendPass = "";
                }
                if (sendPass.Trim().Length > 0)
                {
                    sendPassword = OLENotifikace.Code(sendPass, 0);
                }
                // SSL is enabled only when AS_SMTP_SSL equals "A", ignoring case and outer spaces;
                // a missing parameter means false.
                sendSSL = (Parametr_cti.Get("AS_SMTP_SSL") == null) ? false : (Parametr_cti.Get("AS_SMTP_SSL").ToUpper().Trim() == "A" ? true : false);
            }
            catch (Exception)
            {
            }
            // The isLogged flag makes LogInit run once per process, so later Init calls with
            // changed parameters are not logged. It runs before the SSL protocol and OAuth values
            // are read, so those never appear in the log line.
            if (!isLogged)
            {
                isLogged = true;
                LogInit();
            }
            if (!short.TryParse(sendPort, out smtpPort))
            {
                smtpPort = 25;
            }

            SslProtocols = Parametr_cti.Get("AS_SMTP_SSL_PRS");

            SslOption = 0;
            Int32 testSO;
            string sslStr = Parametr_cti.Get("AS_SMTP").Trim();
            if (Int32.TryParse(sslStr, out testSO))
            {
                SslOption = testSO;
            }

            // The OAuth values are read after the SMTP block, so a missing SMTP parameter does not
            // stop them from loading.
            OauthMethod = AlriDor.Email.MailKitClient.GetOAuthMethodValue(Parametr_cti.Get("SMTP_OA"));

            ClientId = Parametr_cti.Get("SMTP_OA_CLIENT");
            ClientSecret = Parametr_cti.Get("SMTP_OA_SECRET");
            TenantId = Parametr_cti.Get("SMTP_OA_TENANT");
            Scopes = Parametr_cti.Get("SMTP_OA_SCOPES");
        }

        public static bool isLogged = false;
        /// <summary>
        /// Builds one line describing the SMTP settings. The password appears as one asterisk per
        /// character of OLENotifikace.Code(sendPassword, 22), so an 8-character result shows as
        /// "********" and an empty password as nothing. Any exception is caught and reported at
        /// Information level.
        /// </summary>
        private static void LogInit()
        {
            try
            {
                var psswrd = "";
                var stmpPassword = "";
                if (sendPassword != null && sendPassword.Trim().Length > 0)
                {
                    psswrd = OLENotifikace.Code(sendPassword, 22);
                }
                if (psswrd != null)
                {
                    for (var p_charix = 0; p_charix < psswrd.Length; p_charix++)
                    {
                        stmpPassword += "*";
                    }
                }
                var loginfo = "SMTP server =" + sendHost + "; Port =" + sendPort + "; Odesílatel adresa =" + sendFromAdr + "; Odesílatel jméno ="
                + sendFromName + "; Uživatel =" + sendUser + "; Heslo =" + stmpPassword + "; SSL =" + ((sendSSL) ? "Ano" : "Ne") + "; Kódování ="
                + sendEncoding.EncodingName;

                // Reported through AsServerException at Information level; nothing is thrown.
                new AsServerException("Přejato nastavení SMTP: " + loginfo, null, null, System.Diagnostics.EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                new AsServerException("Chyba v metodě LogInit", ex, null, System.Diagnostics.EventLogEntryType.Information);
            }
        }

        public static string proxyUrl;
        public static string proxyPort;
        public static string proxyUsername;
        public static string proxyPassword;

        /// <summary>
        /// Reads every e_param row without a filter. Text columns go through ToString, so a
        /// database null becomes an empty string. syskod, skupina and id_podniku use TryParse and
        /// fall back to 0 when the value is empty or unparsable; for example, an empty skupina
        /// gives 0.
        /// </summary>
        public static List<EParam> GetEp()
        {
            List<EParam> param = new List<EParam>();
            var dt = SqlPrikaz.ExecuteReader("SELECT polozka, hodnota, plati_od, plati_do, uzivatel, datum, syskod, skupina, id_podniku FROM e_param");
            while (dt.Read())
            {
                EParam par = new EParam();
                par.Polozka = dt["polozka"].ToString();
                par.Hodnota = dt["hodnota"].ToString();
                par.PlatiOd = dt["plati_od"].ToString();
                par.PlatiDo = dt["plati_do"].ToString();
                par.Uzivatel = dt["uzivatel"].ToString();
                par.Datum = dt["datum"].ToString();
                short syskod;
                short.TryParse(dt["syskod"].ToString(), out syskod);
                par.Sysko = syskod;
                decimal skupina;
                decimal.TryParse(dt["skupina"].ToString(), out skupina);
                par.Skupina = skupina;
                int id_podniku;
                int.TryParse(dt["id_podniku"].ToString(), out id_podniku);
                par.IdPodniku = id_podniku;

                param.Add(par);
            }
            return param;
        }

        // Metoda byla z deskovky Common.Notifikace.InitNotifInfos
        /// <summary>
        /// Inicializuje pole objektů, které se používají k inicializaci notifikací.
        /// </summary>
        public static bool InitNotifInfos()
        {
            bool jeOK = true;
            try
            {
                AlriDor.AS.ASClasses.SpolecnaCast.MakeCisNotifSpolecna();
                NotifInfoData.SetNotifInfo();
                // Compares the distinct and total counts of kod. If they differ, a duplicate code
                // exists, and the method returns false after reporting it, leaving the previous
                // listNotifInfos untouched.
                string getPocetPolUniKodu = "SELECT COUNT(DISTINCT kod) FROM cis_notifikaci";
                string getPocetPol = "SELECT COUNT(kod) FROM cis_notifikaci";
                int pocetPolUniKodu = SqlPrikaz.ExecuteScalarInt32(getPocetPolUniKodu, 0);
                int pocetPol = SqlPrikaz.ExecuteScalarInt32(getPocetPol, 0);
                if (pocetPolUniKodu != pocetPol)
                {
                    new AsServerException("Nejednoznačnost v cis_notifikaci. Některé kódy jsou duplicitní.");
                    return false;
                }
                // The array is sized from the count before any row is read, and rows fill it in
                // reader order through counter.
                listNotifInfos = new NotifikaceInfo[pocetPolUniKodu];
                // First pass, including the period columns typ_periody, perioda and spustit; the
                // column order matters because spustit is read by position.
                string retrSql = "select kod, nazev, aplikace, druh_odezvy, datum_od, datum_do, typ_periody, perioda, spustit, priorita, skupina, cil_mazani, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10 FROM cis_notifikaci";
                try
                {
                    using (IDataReader reader = SqlPrikaz.ExecuteReader(retrSql))
                    {
                        Int32 counter = 0;
                        while (reader.Read())
                        {
                            try
                            {
                                int kod = GetNullOrData.GetInt32(reader, "kod", -1);
                                string nazev = GetNullOrData.GetString(reader, "nazev", true);
                                string aplikace = GetNullOrData.GetString(reader, "aplikace", true);
                                string druh_odezvy = GetNullOrData.GetString(reader, "druh_odezvy", true);
                                DateTime? datum_od = GetNullOrData.GetDateTime(reader, "datum_od");
                                DateTime? datum_do = GetNullOrData.GetDateTime(reader, "datum_do");
                                // Defaults apply when the columns are null: typ_periody becomes
                                // "D" and perioda becomes 1.
                                string typ_periody = GetNullOrData.GetString(reader, "typ_periody", "D", true);
                                decimal? perioda = GetNullOrData.GetDecimal(reader, "perioda", 1);
                                // Ordinal 8 is spustit in the select above, so adding or moving a
                                // column before it changes what is read here.
                                DateTime? spustit = GetNullOrData.GetDateTimeFromString17(reader, 8);
                                int priorita;
                                // Codes 10 (N010TestEmailu) and 68 (N068TestBehuAS) always get
                                // priorita 10, whatever the column holds.
                                switch (kod)
                                {
                                    case 10:
                                    case (int)ENotifikaceInfoKod.N068TestBehuAS:
                                        priorita = 10;
                                        break;
                                    default:
                                        priorita = GetNullOrData.GetInt32(reader, "priorita", -1);
                                        break;
                                }
                                string specifikum_1 = GetNullOrData.GetString(reader, "specifikum_1", true);
                                string specifikum_2 = GetNullOrData.GetString(reader, "specifikum_2", true);
                                string specifikum_3 = GetNullOrData.GetString(reader, "specifikum_3", true);
                                string specifikum_4 = GetNullOrData.GetString(reader, "specifikum_4", true);
                                string specifikum_5 = GetNullOrData.GetString(reader, "specifikum_5", true);
                                string specifikum_6 = GetNullOrData.GetString(reader, "specifikum_6", true);
                                string specifikum_7 = GetNullOrData.GetString(reader, "specifikum_7", true);
                                string specifikum_8 = GetNullOrData.GetString(reader, "specifikum_8", true);
                                string specifikum_9 = GetNullOrData.GetString(reader, "specifikum_9", true);
                                string specifikum_10 = GetNullOrData.GetString(reader, "specifikum_10", true);
                                string aSkupina = GetNullOrData.GetString(reader, "skupina", true);
                                Int16 aCilMazani = GetNullOrData.GetInt16(reader, "cil_mazani", 0);
                                // The DateTime values are turned back into 10-character strings
                                // because the constructor parses its dates from strings.
                                NotifikaceInfo nInfo = new NotifikaceInfo(kod, nazev, aplikace, druh_odezvy, ((datum_od == null) ? null : AlriDor.Funkce.F_DateTime.DateTimeToString10(datum_od.Value)), ((datum_do == null) ? null : AlriDor.Funkce.F_DateTime.DateTimeToString10(datum_do.Value)), typ_periody, perioda, spustit, priorita, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10, aSkupina, aCilMazani);
                                listNotifInfos[counter] = nInfo;
                            }
                            catch (Exception ex)
                            {
                                new AsServerException(ex);
                                jeOK = false;
                            }
                            // counter advances even when the row failed, so a failed row leaves a
                            // null slot and later rows keep their positions.
                            counter++;
                        }
                    }
                    // Only a pass in which every row converted returns true. One bad row, or a
                    // query error such as a missing column, falls through to the second pass.
                    if (jeOK)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    jeOK = false;
                }
                //Původní verze.
                if (!jeOK)
                {
                    // Fallback pass without the period columns. Dates are read as strings, and the
                    // short constructor builds objects with ExtendedProperties false and null
                    // interval data, overwriting slots from index 0.
                    retrSql = "select kod, nazev, aplikace, druh_odezvy, datum_od, datum_do, priorita, skupina, cil_mazani, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10 FROM cis_notifikaci";
                    using (IDataReader reader = SqlPrikaz.ExecuteReader(retrSql))
                    {
                        // jeOK is reset so the result reflects only this pass. A row that fails
                        // here keeps whatever the first pass stored in its slot.
                        jeOK = true;
                        Int32 counter = 0;
                        while (reader.Read())
                        {
                            try
                            {
                                int kod = GetNullOrData.GetInt32(reader, "kod", -1);
                                string nazev = GetNullOrData.GetString(reader, "nazev", true);
                                string aplikace = GetNullOrData.GetString(reader, "aplikace", true);
                                string druh_odezvy = GetNullOrData.GetString(reader, "druh_odezvy", true);
                                string datum_od = GetNullOrData.GetString(reader, "datum_od", true);
                                string datum_do = GetNullOrData.GetString(reader, "datum_do", true);
                                
                                int priorita;
                                switch (kod)
                                {
                                    case 10:
                                    case (int)ENotifikaceInfoKod.N068TestBehuAS:
                                        priorita = 10;
                                        break;
                                    default:
                                        priorita = GetNullOrData.GetInt32(reader, "priorita", -1);
                                        break;
                                }
                                string specifikum_1 = GetNullOrData.GetString(reader, "specifikum_1", true);
                                string specifikum_2 = GetNullOrData.GetString(reader, "specifikum_2", true);
                                string specifikum_3 = GetNullOrData.GetString(reader, "specifikum_3", true);
                                string specifikum_4 = GetNullOrData.GetString(reader, "specifikum_4", true);
                                string specifikum_5 = GetNullOrData.GetString(reader, "specifikum_5", true);
                                string specifikum_6 = GetNullOrData.GetString(reader, "specifikum_6", true);
                                string specifikum_7 = GetNullOrData.GetString(reader, "specifikum_7", true);
                                string specifikum_8 = GetNullOrData.GetString(reader, "specifikum_8", true);
                                string specifikum_9 = GetNullOrData.GetString(reader, "specifikum_9", true);
                                string specifikum_10  = GetNullOrData.GetString(reader, "specifikum_10", true);
                                string aSkupina = GetNullOrData.GetString(reader, "skupina", true);
                                Int16 aCilMazani = GetNullOrData.GetInt16(reader, "cil_mazani", 0);
                                NotifikaceInfo nInfo = new NotifikaceInfo(kod, nazev, aplikace, druh_odezvy, datum_od, datum_do, priorita, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10, aSkupina, aCilMazani);
                                listNotifInfos[counter] = nInfo;
                            }
                            catch (Exception ex)
                            {
                                new AsServerException(ex);
                                jeOK = false;
                            }
                            counter++;
                        }
                    }
                }
                return jeOK;
            }
            catch (Exception ex)
            {
                // Errors in the counting, the allocation or the second query end up here, and the
                // method returns false.
                new AsServerException(ex);
                return false;
            }
        }

        /// <summary>
        /// Splits the string on ';' and each item on '='. An item with exactly two parts whose key
        /// is "pwd" or "password", ignoring case but not surrounding spaces, gets its value
        /// replaced. For example, "User Id=u;Password=p" becomes "User Id=u;Password=***". A null
        /// argument throws on Split.
        /// </summary>
        public static string HidePasswordInConnectionString(string aConnectionString)
        {
            string vystup = String.Empty;
            string[] polozkyCS = aConnectionString.Split(new char[] { ';' });
            foreach (string polCS in polozkyCS)
            {
                // A separator is added before every item except the first, which rebuilds the
                // original layout, including empty items.
                if (vystup.Length > 0) { vystup = vystup + ";"; }
                string modifPolCS = polCS;
                string[] castPolCS = modifPolCS.Split(new char[] { '=' });
                if (castPolCS.Length == 2)
                {
                    if ((castPolCS[0].ToLower() == "pwd") || (castPolCS[0].ToLower() == "password"))
                    {
                        modifPolCS = castPolCS[0] + "=***";
                    }
                }
                vystup = vystup + modifPolCS;
            }
            return vystup;
        }
        /// <summary>
        /// Vrací dobu jako 6 čísel bez ohledu na nastavené znaky pro čas (tj. tečky/dvojtečky)
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static string dateTimeTo6DigitsString(DateTime datetime)
        {
            // Pads each part to two digits regardless of culture separators; for example, 9:05:07
            // gives "090507".
            return string.Format("{0}{1}{2}", timePartTo2DigitsString(datetime.Hour), timePartTo2DigitsString(datetime.Minute), timePartTo2DigitsString(datetime.Second));
        }

        /// <summary>
        /// Values 0–9 get a leading zero, 10–99 are returned as they are, and negative values or
        /// values of 100 and above give "00".
        /// </summary>
        private static string timePartTo2DigitsString(int partTime)
        {
            if (partTime < 0) { return "00"; }
            if (partTime < 10) { return string.Format("0{0}", partTime); }
            if (partTime < 100) { return partTime.ToString(); }
            return "00";
        }

        #region Skoleni
        public static Skoleni Osvedceni;
        #endregion

        /// <summary>
        /// Metoda byla z deskovky PoprisMailu.TransformTextEmailToHtmlEmail
        /// </summary>
        /// <param name="aText"></param>
        /// <returns></returns>
        internal static string TransformTextEmailToHtmlEmail(string aText)
        {
            string vysl = "";
            // Each of \r\n, \r and \n is first replaced by <br/>, so the Split finds nothing to
            // split and the loop adds a single trailing <br/>. For example, "a\r\nb" gives
            // "a<br/>b<br/>".
            string[] pole = aText.Replace("\r\n", "<br/>").Replace("\r", "<br/>").Replace("\n", "<br/>").Split(new char[] { '\r', '\n' });
            foreach (string p in pole)
            {
                vysl += p + "<br/>";
            }
            return vysl;
        }

        public static string razorPodminkaNotifikace;
        public static bool razorFormouNotifikace;
        public static List<string> razorAdresatiEmaily;
        public static List<decimal> razorAdresatiOC;
        public static AlriDor.AS.ASClasses.SpolecnaCast.EVztahyAdresatu razorAdresatiVztah;
        public static string razorSablona;
        public static string razorSql;
        public static string razorVariables;

        public static ICSStructure icsDefinition;
    }
}
