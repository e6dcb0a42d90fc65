/*
 * Shared static helpers that seed the cis_notifikaci code table, give WebAPI users marked '?' the
 * default connector and a hash, run the external MaP\MAIN.EXE and report its exit state and output
 * file, split the column list out of a SELECT statement, and expand personal numbers along the
 * organisation structure. MakeCisNotifSpolecna drives MakeOneCisNotifikace, RunMaP relies on
 * GetFilename to pick the /OUT argument out of its parameters, and GetOsCisla calls GetOsCislo
 * once per input number. Besides these it holds KSAS tag constants, two public module arrays and
 * an obsolete attribute and enum. The only shared state is the public static arrays; RunMaP is the
 * one instance method, and the other methods are static.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor;
using AlriDor.Obecne;
using AlriDor.Systemizace;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor.AS.ASClasses
{
    /// <summary>
    /// Has no instance fields; RunMaP is its only instance member, so an instance is needed just to
    /// call that method.
    /// </summary>
    public class SpolecnaCast
    {
        #region HelpDescription

        /// <summary>
        /// Attribute carrying a free help text; in this class it annotates NadrizeniVlastnostPM,
        /// and Value hands the text back unchanged.
        /// </summary>
        [Obsolete("Nově by se měl používat stejnomenný atribut ve 'NotificationsRecipients.cs'")]
        public class HelpDescription : Attribute
        {
            /// <summary>
            /// Set once in the constructor and only readable afterwards through Value.
            /// </summary>
            readonly string _value;
            public HelpDescription(string aText)
            {
                _value = aText;
            }
            public string Value
            {
                get
                {
                    return _value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Počet notifikací
        /// </summary>
        private const int POCET_NOTIFIKACI = 78;

        /// <summary>
        /// Paired start and end markers for KSAS, KSAS_HEAD, KSAS_HTML, KSAS_BODY and KSAS_FOOT and
        /// for HTML_HEAD, HTML_BODY and HTML_FOOT; every start constant has an end constant with
        /// the same tag name.
        /// </summary>
        public const string ksasEnd = "</KSAS>";
        public const string ksasStart = "<KSAS>";
        public const string ksasHeadStart = "<KSAS_HEAD>";
        public const string ksasHtmlStart = "<KSAS_HTML>";
        public const string ksasHtmlEnd = "</KSAS_HTML>";
        public const string ksasHeadEnd = "</KSAS_HEAD>";
        public const string ksasHtmlHeadStart = "<HTML_HEAD>";
        public const string ksasHtmlHeadEnd = "</HTML_HEAD>";
        public const string ksasBodyStart = "<KSAS_BODY>";
        public const string ksasBodyEnd = "</KSAS_BODY>";
        public const string ksasHtmlBodyStart = "<HTML_BODY>";
        public const string ksasHtmlBodyEnd = "</HTML_BODY>";
        public const string ksasFootStart = "<KSAS_FOOT>";
        public const string ksasFootEnd = "</KSAS_FOOT>";
        public const string ksasHtmlFootStart = "<HTML_FOOT>";
        public const string ksasHtmlFootEnd = "</HTML_FOOT>";

        /// <summary>
        /// Prvkovy enum pro reprezentaci vztahu adresátů vůči filtru
        /// </summary>
        [Obsolete("Nově by se mělo používat stejnomenné enum ve 'NotificationsRecipients.cs'")]
        public enum EVztahyAdresatu
        {
            /// <summary>
            /// Members 0 to 5 and NadrizeniVlastnostPM carry explicit values and a Description
            /// text; no member has 6, 7 or 8.
            /// </summary>
            [Description("Žádný")] Zadny = 0,
            [Description("Nadřízení")] Nadrizeni = 1,
            [Description("Přímí nadřízení")] PrimiNadrizeni = 2,
            [Description("Zaměstnanec")] Zamestnanec = 3,
            [Description("Přímí podřízení")] PrimiPodrizeni = 4,
            [Description("Podřízení")] Podrizeni = 5,
            [Description("Nadřízení s vlastností PM")]
            [HelpDescription(
                "Nejbližší nadřízený jež má (nebo nemá) určitou hodnotu vlastnosti pracovního místa. (např. 106:ano, 106!přeskočit).")]
            NadrizeniVlastnostPM = 9,
            /// <summary>
            /// These five take no explicit value, so they continue from NadrizeniVlastnostPM = 9:
            /// Osoba = 10, Podrizeny = 11, Dohlednost = 12, Nadrizeny = 13, Nadrizovany = 14;
            /// adding or reordering members above them shifts those numbers.
            /// </summary>
            Osoba, Podrizeny, Dohlednost, Nadrizeny, Nadrizovany,
        }

        // také modulyIntKDispozici a SpolecnaCast.PouzitNovouLogikuSpousteni
        public static readonly int[]
            PouzitNovouLogikuSpousteni =
            {
                3, 5, 6, 11, 13, 14, 18, 19, 34, 35, 36, 63, 64, 65, 66, 67, 69, 70, 71, 72, 74, 75, 77, 78, 79, 80, 81,
                82, 84, 85, 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 99, 101, 102, 103, 104, 105, 106, 107, 108,
                109, 110, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123
            };

        /// <summary>
        /// Public and not readonly, so any caller can replace the array or change its elements.
        /// </summary>
        public static string[] modulyKDispozici =
        {
            "HodnoceniSkoleni",
            "KonciPlatnostLekarskeProhlidky",
            "KonciZkusebniDoba",
            "NevyrizenePozadavkyVTerminu",
            "KonciZkusebniDobaPodrizeneho",
            "VystupZamestnance",
            "NastupNovehoPodrizeneho",
            "KonciDobaUrcita",
            "ISIR", // výpis z ISIRu
            "ImportDochazky",
            "WEBAPI",// nejedna se o modul ale o operace s WebAPI
            "WEBAPI_READER",// nejedna se o modul ale o operace s WebAPI režim čtení
            "WEBAPI_WRITER",// nejedna se o modul ale o operace s WebAPI režim zápisu
            "KonciPlatnostVzdelAktiv"
        };

        /// <summary>
        /// Fourteen entries, the same count as modulyKDispozici; read side by side by index, the
        /// three consecutive 73 entries line up with the three WEBAPI names. Like modulyKDispozici
        /// it is public and not readonly.
        /// </summary>
        public static int[]
            modulyIntKDispozici =
            {
                3,
                36,
                19,
                63,
                65,
                18,
                66,
                67,
                69,
                71,
                73,
                73,
                73,
                34
            };

        /// <summary>
        /// Updates every WebAPI user whose konektor column holds the literal '?' and who has at
        /// least one row in webapi_permissions, setting konektor to the default connector key and
        /// ch to Connectors.GetHash of that key and the user name. DISTINCT keeps a user with
        /// several permission rows to a single update. Users that already have another connector
        /// are not touched.
        /// </summary>
        public static void CyviLor_GenerateDefaultConnector()
        {
            try
            {
                // The '?' in this SELECT is a quoted literal, not a parameter placeholder; the
                // reader stays open while each UPDATE inside the loop runs.
                using (IDataReader reader =
                    SqlPrikaz.ExecuteReader(
                        "SELECT DISTINCT u.uzivatel, u.pws FROM webapi_users u, webapi_permissions p WHERE u.konektor = '?' AND u.uzivatel = p.uzivatel"))
                {
                    while (reader.Read())
                    {
                        string userName = GetNullOrData.GetString(reader, "uzivatel");
                        string pws = GetNullOrData.GetString(reader, "pws");
                        string ch = Connectors.GetHash(Connectors.DefautConnector.Key, userName);
                        // @connector, @ch and @userName in the UPDATE bind to these three values
                        // by name.
                        ParametryPrikazu pars = new ParametryPrikazu
                        {
                            new VelmeZo("userName", userName),
                            new VelmeZo("ch", ch),
                            new VelmeZo("connector", Connectors.DefautConnector.Key)
                        };
                        // Each user is written by its own statement, one per row read.
                        SqlPrikaz.ExecuteNonQuery(
                            "UPDATE webapi_users SET konektor = @connector, ch = @ch WHERE uzivatel = @userName", false, pars);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception whose Message is null or empty fails this check and is not
                // rethrown, so the method then returns normally.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    // Errors naming 'konektor' are rethrown with a shortened message; the new
                    // exception keeps the original's InnerException, not the original exception
                    // itself.
                    int i = ex.Message.IndexOf("'konektor'");
                    if (i >= 0)
                    {
                        // Example: "Invalid column name 'konektor'. more text" gives i at the
                        // quote, and the new message is "Invalid column name 'konektor'.".
                        throw new Exception(ex.Message.Substring(0, i) + "'konektor'.", ex.InnerException);
                    }
                    else
                    {
                        // Any other error is rethrown as the same exception object.
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Ensures codes 1 to POCET_NOTIFIKACI (78) and code 99 each have a row in cis_notifikaci.
        /// A missing code gets its default row from MakeOneCisNotifikace; a code with more than one
        /// row only produces an AsServerException carrying the count. Rows that already exist are
        /// never changed or deleted here, so the method can be called again without adding
        /// duplicates.
        /// </summary>
        public static void MakeCisNotifSpolecna()
        {
            try
            {
                // Codes 75 to 78 lie in this range but have no case in MakeOneCisNotifikace, so a
                // missing row for them stays missing.
                for (int i = 1; i <= POCET_NOTIFIKACI; i++)
                {
                    int iPocet = (int)SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(kod) FROM cis_notifikaci WHERE kod = " + i);
                    // Inserting only when the count is zero is what keeps a repeated run from
                    // adding a second row for a code. The AsServerException objects in this loop
                    // are created but not thrown, so the loop goes on to the next code in every
                    // branch.
                    if (iPocet == 0)
                    {
                        // dojde ke předání standardních hodnot číselníku
                        new AsServerException("Dojde k nastavení číselníků 'cis_notifikaci'", null, null, EventLogEntryType.Information);
                        MakeOneCisNotifikace(i);
                    }
                    else if (iPocet > 1)
                    {
                        // dojde k vyvolání chyby
                        new AsServerException(string.Format("Počet záznamů pro kod {0} v tabulce cis_notifikaci = {1}", i.ToString(), iPocet.ToString()));
                    }
                }

                // kód 99
                int iPocet99 = (int)SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(kod) FROM cis_notifikaci WHERE kod = 99");
                // Code 99 lies outside the 1..78 loop, so it is checked the same way on its own.
                if (iPocet99 == 0)
                {
                    // dojde ke předání standardních hodnot číselníku
                    new AsServerException("Dojde k nastavení číselníků 'cis_notifikaci'", null, null, EventLogEntryType.Information);
                    MakeOneCisNotifikace(99);
                }
                else if (iPocet99 > 1)
                {
                    // dojde k vyvolání chyby
                    new AsServerException(string.Format("Počet záznamů pro kod 99 v tabulce cis_notifikaci = {0}", iPocet99.ToString()));
                }

            }
            catch (Exception e)
            {
                // A failing query or insert ends the run at that code; later codes are not checked
                // until the next call, and nothing propagates to the caller.
                new AsServerException(e, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Maps a code to the INSERT for its default row and runs it. Every case fills kod, nazev,
        /// aplikace, druh_odezvy and priorita; some also fill specifikum_ columns. A code with no
        /// case leaves v null, so nothing is executed.
        /// </summary>
        private static void MakeOneCisNotifikace(int i)
        {
            string v = null;
            // Codes with no named row, from 15 up to 72, insert placeholder rows titled 'Extenze'
            // plus the code padded to three digits, e.g. 37 gives 'Extenze 037'.
            switch (i)
            {
                case 1:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita, specifikum_4) VALUES (1, 'Výplatní lístky', 'C', 'E', 7, '0')";
                    break;
                case 2:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (2, 'Hodnocení zaměstnanců', '2', 'E', -30)";
                    break;
                case 3:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (3, 'Vyhodnocení školení', '2', 'E', -18000)";
                    break;
                case 4:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (4, 'Ukončení pracovních poměrů a zkušební doby', '2', 'E', -86400)";
                    break;
                case 5:
                    // Přenos uchazečů z LMC                                   
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (5, 'Přenos uchazečů z LMC', '0', 'L', -600)";
                    break;

                case 6:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (6, 'Sestava uchazečů z portálu', '0', 'L', -1)";
                    break;
                case 7:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita, specifikum_1) VALUES (7, 'Přenos nákladových transakcí do AX', '0', 'L', -1, '15')";
                    break;
                case 8:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita, specifikum_1) VALUES (8, 'Přenos plat. příkazu mzdových transakcí do AX', '0', 'L', -1, '16')";
                    break;
                case 9:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita, specifikum_1) VALUES (9, 'Přenos evidenčních údajů zaměstnaců do AX', '0', 'L', -1, '0')";
                    break;
                case 10:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (10, 'Test e-mailu', 'C', 'E', -1)";
                    break;
                case 11:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (11, 'Noví uchazeči přes web - detail', '0', 'L', -1)";
                    break;
                case 12:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (12, 'Noví uchazečí přes web - sestava', '0', 'L', -1)";
                    break;
                case 13:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (13, 'Přenos do ATTIS', '0', 'L', -120)";
                    break;
                case 14:
                    // Code 14 is the only row that sets all of specifikum_1 to specifikum_5.
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5) VALUES (14, 'Přenos do SAP', '0', 'L', -1, '', '', '', '', '0')";
                    break;
                case 15:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (15, 'Extenze 015', '0', 'L', -1)";
                    break;
                case 16:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (16, 'Extenze 016', '0', 'L', -1)";
                    break;
                case 17:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (17, 'Extenze 017', '0', 'L', -1)";
                    break;
                case 18:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (18, 'Extenze 018', '0', 'L', -1)";
                    break;
                case 19:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (19, 'Ukončení zkušební doby', '0', 'E', -1)";
                    break;
                case 20:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (20, 'Extenze 020', '0', 'L', -1)";
                    break;
                case 21:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (21, 'Extenze 021', '0', 'L', -1)";
                    break;
                case 22:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (22, 'Extenze 022', '0', 'L', -1)";
                    break;
                case 23:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (23, 'Extenze 023', '0', 'L', -1)";
                    break;
                case 24:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (24, 'Extenze 024', '0', 'L', -1)";
                    break;
                case 25:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (25, 'Extenze 025', '0', 'L', -1)";
                    break;
                case 26:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (26, 'Extenze 026', '0', 'L', -1)";
                    break;
                case 27:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (27, 'Extenze 027', '0', 'L', -1)";
                    break;
                case 28:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (28, 'Extenze 028', '0', 'L', -1)";
                    break;
                case 29:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (29, 'Extenze 029', '0', 'L', -1)";
                    break;
                case 30:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (30, 'Extenze 030', '0', 'L', -1)";
                    break;
                case 31:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (31, 'Extenze 031', '0', 'L', -1)";
                    break;
                case 32:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (32, 'Extenze 032', '0', 'L', -1)";
                    break;
                case 33:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (33, 'Extenze 033', '0', 'L', -1)";
                    break;
                case 34:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (34, 'Extenze 034', '0', 'L', -1)";
                    break;
                case 35:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (35, 'Extenze 035', '0', 'L', -1)";
                    break;
                case 36:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (36, 'Končí platnost lékařských prohlídek', '0', 'E', -480)";
                    break;
                case 37:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (37, 'Extenze 037', '0', 'L', -1)";
                    break;
                case 38:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (38, 'Extenze 038', '0', 'L', -1)";
                    break;
                case 39:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (39, 'Extenze 039', '0', 'L', -1)";
                    break;
                case 40:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (40, 'Extenze 040', '0', 'L', -1)";
                    break;
                case 41:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (41, 'Extenze 041', '0', 'L', -1)";
                    break;
                case 42:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (42, 'Extenze 042', '0', 'L', -1)";
                    break;
                case 43:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (43, 'Extenze 043', '0', 'L', -1)";
                    break;
                case 44:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (44, 'Extenze 044', '0', 'L', -1)";
                    break;
                case 45:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (45, 'Extenze 045', '0', 'L', -1)";
                    break;
                case 46:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (46, 'Extenze 046', '0', 'L', -1)";
                    break;
                case 47:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (47, 'Extenze 047', '0', 'L', -1)";
                    break;
                case 48:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (48, 'Extenze 048', '0', 'L', -1)";
                    break;
                case 49:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (49, 'Extenze 049', '0', 'L', -1)";
                    break;
                case 50:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (50, 'Extenze 050', '0', 'L', -1)";
                    break;
                case 51:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (51, 'Extenze 051', '0', 'L', -1)";
                    break;
                case 52:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (52, 'Extenze 052', '0', 'L', -1)";
                    break;
                case 53:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (53, 'Extenze 053', '0', 'L', -1)";
                    break;
                case 54:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (54, 'Extenze 054', '0', 'L', -1)";
                    break;
                case 55:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (55, 'Extenze 055', '0', 'L', -1)";
                    break;
                case 56:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (56, 'Extenze 056', '0', 'L', -1)";
                    break;
                case 57:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (57, 'Extenze 057', '0', 'L', -1)";
                    break;
                case 58:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (58, 'Extenze 058', '0', 'L', -1)";
                    break;
                case 59:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (59, 'Extenze 059', '0', 'L', -1)";
                    break;
                case 60:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (60, 'Extenze 060', '0', 'L', -1)";
                    break;
                case 61:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (61, 'Extenze 061', '0', 'L', -1)";
                    break;
                case 62:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (62, 'Extenze 062', '0', 'L', -1)";
                    break;
                case 63:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (63, 'Extenze 063', '0', 'L', -1)";
                    break;
                case 64:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (64, 'Extenze 064', '0', 'L', -1)";
                    break;
                case 65:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (65, 'Ukončení zkušební doby podřízeného', '0', 'E', -1)";
                    break;
                case 66:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (66, 'Nástup nového podřízeného', '0', 'E', -1)";
                    break;
                case 67:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (67, 'Ukončení doby určité', '0', 'E', -1)";
                    break;
                case 68:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (68, 'Test běhu AS', '0', 'E', -1)";
                    break;
                case 69:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (69, 'Výpis z insolvenčního rejstříku', '0', 'L', -1)";
                    break;

                case 70:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (70, 'Aktualizace kurzů', '2', 'L', -1)";
                    break;
                case 71:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (71, 'Import docházky', '0', 'L', -1)";
                    break;
                case 72:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (72, 'Extenze 072', '0', 'L', -1)";
                    break;
                case 73:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (73, 'Webová služba CyviLor', '0', 'L', -1)";
                    break;
                case 74:
                    v = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (74, 'Blahopřání k narozeninám', '0', 'L', -1)";
                    break;

                case 99:
                    v =
                        "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita) VALUES (99, 'Obecná notifikace', '0', 'E', -1)";
                    break;
            }

            // Only a code that matched a case reaches the database.
            if (v != null)
            {
                SqlPrikaz.ExecuteNonQuery(v);
            }
        }

        /// <summary>
        /// Runs MaP\MAIN.EXE from the folder of the executing assembly with pParams as its
        /// arguments, waits for it to exit and returns its process id and exit code. FileInfo is
        /// filled only when the exit code is 0 and pParams contains " /OUT " followed by a
        /// non-blank name; otherwise it stays null. Failures do not propagate: the catch returns
        /// result as it stood at that point.
        /// </summary>
        public ExitRunMaP RunMaP(string pParams)
        {
            // ProcessId stays -1 when no process was started, which tells a caller that ExitCode
            // was never read.
            ExitRunMaP result = new ExitRunMaP { ProcessId = -1, ExitCode = -1, FileInfo = null };
            bool isOk = false;
            string pathMaP = "";
            try
            {
                pathMaP = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase).Substring(@"file:\".Length), @"MaP"), @"MAIN.EXE");
                ProcessStartInfo info = new ProcessStartInfo { CreateNoWindow = false, UseShellExecute = false, FileName = pathMaP };
                info.Arguments = pParams ?? "";
                info.WindowStyle = ProcessWindowStyle.Hidden;
                using (var process = Process.Start(info))
                {
                    if (process != null)
                    {
                        // WaitForExit has no timeout, so the calling thread blocks for as long as
                        // MAIN.EXE runs; ExitCode is only readable once the process has exited,
                        // which is why it is read after the wait.
                        process.WaitForExit();

                        result.ProcessId = process.Id;
                        result.ExitCode = process.ExitCode;
                    }
                }

                // This information-level AsServerException is created even when the exit code is
                // non-zero.
                new AsServerException(string.Format("Byla úspěšně spuštěna '{0}' s ProcessId {1} a skončila s ExitCode {2}", "RunMaPInConsole", result.ProcessId, result.ExitCode),
                    null, null, EventLogEntryType.Information);
                string sOut = null;
                // The match needs a space on both sides of /OUT and ignores case. Example: pParams
                // = "-x /out report.txt -y" finds index 2, iStart = 2 + 5 = 7, and GetFilename
                // receives " report.txt -y".
                if (pParams.ToUpper().Contains(" /OUT "))
                {
                    // nalezení pněména "out"
                    int iStart = pParams.IndexOf(" /OUT ", StringComparison.OrdinalIgnoreCase) + " /OUT".Length;
                    sOut = GetFilename(pParams.Substring(iStart));
                    // A blank result, such as from an opening quote with no closing one, leaves
                    // isOk false and FileInfo null.
                    if (sOut.Trim().Length != 0)
                    {
                        isOk = true;
                    }
                }
                if (isOk && result.ExitCode == 0)
                {
                    // FileInfo only describes the path; constructing it does not check that the
                    // file exists.
                    result.FileInfo = new FileInfo(sOut);
                    return result;
                }
                return result;
            }
            catch (Exception e)
            {
                // pathMaP is still the empty string if the failure happened while the path was
                // being built.
                new AsServerException(pathMaP, e, e.StackTrace, true);
                return result;
            }
        }

        /// <summary>
        /// Returns the first token of the text that followed /OUT, after leading whitespace is
        /// dropped.
        /// </summary>
        private static string GetFilename(string pSubstring)
        {
            string s = pSubstring.TrimStart();
            int i;
            // A quoted name is returned with both quotes, e.g. " \"a b.txt\" /x" gives "\"a
            // b.txt\"".
            if (s.StartsWith("\""))
            {
                // If there is no closing quote, IndexOf gives -1 and Substring(0, 0) returns an
                // empty string.
                i = s.IndexOf("\"", 1, StringComparison.Ordinal);
                return s.Substring(0, i + 1);
            }
            if (s.StartsWith("'"))
            {
                i = s.IndexOf("'", 1, StringComparison.Ordinal);
                return s.Substring(0, i + 1);
            }
            // An unquoted name ends at the first space, and that space is kept: "report.txt -y"
            // gives "report.txt "; text without a space is returned whole.
            i = s.IndexOf(" ", 0, StringComparison.Ordinal);
            if (i >= 0)
            {
                return s.Substring(0, i + 1);
            }
            return s;
        }

        /// <summary>
        /// Returns the items of an SQL select list, lower-cased and trimmed, or null when "select"
        /// is missing or no "from" follows it. Pieces split on commas are joined back while their
        /// parentheses are unbalanced, so a function call with several arguments stays one item.
        /// </summary>
        public static List<string> SetListBColums(string sql)
        {
            List<string> result = new List<string>();

            string s = sql.ToLower();
            // Zúžíme SQL jen na jeho část za klíčem "select"
            string pat = "select";
            // When "select" is absent, IndexOf gives -1, so i = 5, which is less than pat.Length
            // (6); a real match always gives at least 6.
            int i = s.IndexOf(pat) + pat.Length;
            if (i < pat.Length)
            {
                return null;
            }
            s = s.Substring(i).Trim();

            // zúžíme SQL o vše co je za klíčovým slovem "from"
            string pat2 = "from";
            // The first "from" after the select keyword ends the list; it is matched as plain
            // text, anywhere in the remaining string.
            i = s.IndexOf(pat2);
            if (i < 0)
            {
                return null;
            }
            s = s.Substring(0, i).Trim();

            // rozdělíme celý řetěz dle jeho čárek
            string[] cells = s.Split(',');

            string colum = "";
            result.Clear();
            // Example: "select a, sum(b, c) x from t" splits into "a", " sum(b" and " c) x". "a"
            // is balanced and added; " sum(b" is not, so a comma is put back and the next piece
            // completes "sum(b, c) x".
            foreach (string s1 in cells)
            {
                colum += s1;
                // Balance is judged by the CountOfPattern counts of "(" and ")"; a last piece that
                // is still unbalanced when the loop ends is not added.
                if (colum.CountOfPattern("(") != colum.CountOfPattern(")"))
                {
                    colum += ",";
                    continue;
                }

                // odřezej zbytečnosti	vpravo
                string c = colum.Trim(new char[] { ',', ' ', '\t', '\r', '\n' });
                colum = "";
                result.Add(c);
            }

            return result;
        }

        /// <summary>
        /// Expands one personal number oc into the personal numbers related to it under vztahy.
        /// Zadny and Zamestnanec return oc itself; PrimiNadrizeni returns the numbers from
        /// NajdiPrimeNadrizene directly; the other cases fill nad, whose OsCislo values are
        /// returned at the end. Any value without a case leaves nad empty and returns an empty
        /// list. The result is not de-duplicated.
        /// </summary>
        public static List<decimal> GetOsCislo(NotificationsRecipients.EVztahyAdresatu vztahy, decimal oc)
        {
            List<decimal> result = new List<decimal>();

            List<StrPracPom> nad = new List<StrPracPom>();
            List<string> errors = new List<string>();

            switch (vztahy)
            {

                case NotificationsRecipients.EVztahyAdresatu.Zadny:
                case NotificationsRecipients.EVztahyAdresatu.Zamestnanec:
                    result.Add(oc);
                    break;

                // Walks upward level by level: nad starts with the superiors of oc, then each pass
                // asks for the superiors of every entry from the previous level and adds them both
                // to nad (the full answer) and to lstTemp (the next level). The walk stops when a
                // pass finds no new entries.
                case NotificationsRecipients.EVztahyAdresatu.Nadrizeni:
                    // načti všechny nadřízené osoby 
                    NajdiNadrizenaMista.GetNadrizeneZam(oc, null, DateTime.Now, nad);
                    List<StrPracPom> lstTemp = null;
                    while (true)
                    {
                        List<StrPracPom> acMList;
                        if (lstTemp == null)
                        {
                            // The first pass enumerates a copy because nad itself grows inside the
                            // foreach, and adding to a list while enumerating it throws.
                            acMList = new List<StrPracPom>(nad);
                            lstTemp = new List<StrPracPom>();
                        }
                        else
                        {
                            // From the second pass on, acMList is the level found in the previous
                            // pass.
                            acMList = lstTemp;
                        }

                        int i = 0;
                        if (acMList == null || acMList.Count == 0)
                        {
                            break;
                        }
                        // načti postupně dle načtených nadřízených, nadřízené k nim
                        foreach (StrPracPom acM in acMList)
                        {
                            if (i == 0)
                            {
                                // lstTemp gets a fresh list before the first entry is handled;
                                // acMList still refers to the previous list, so filling the new
                                // level does not disturb the foreach.
                                lstTemp = new List<StrPracPom>();
                            }
                            List<StrPracPom> nad2 = new List<StrPracPom>();
                            // Each lookup passes both OsCislo and CisloPom of the entry found, not
                            // just its personal number.
                            NajdiNadrizenaMista.GetNadrizeneZam(acM.OsCislo, acM.CisloPom, DateTime.Now, nad2);
                            nad.AddRange(nad2);
                            lstTemp.AddRange(nad2);

                            i++;
                        }
                    }
                    break;

                case NotificationsRecipients.EVztahyAdresatu.PrimiNadrizeni:
                    // This case returns straight from the switch, so nad and the copy loop below
                    // are not used.
                    StrukturaOrganizace so = new StrukturaOrganizace();
                    OSC_POMER osc = new OSC_POMER();
                    osc.Os_cislo = oc;
                    foreach (OSC_POMER osP in so.NajdiPrimeNadrizene(osc))
                    {
                        result.Add(osP.Os_cislo);
                    }
                    return result;

                case NotificationsRecipients.EVztahyAdresatu.PrimiPodrizeni:
                    // načti všechny podřízené osoby 
                    NajdiPodrizeneZam.get(oc, DateTime.Now, ref nad, false, ref errors, false, true, 0);
                    break;

                case NotificationsRecipients.EVztahyAdresatu.Podrizeni:
                    // načti všechny podřízené osoby 
                    NajdiPodrizeneZam.get(oc, DateTime.Now, ref nad, false, ref errors, false, false, 0);
                    break;
            }

            // Copies the personal number of every collected entry, in the order the entries were
            // collected.
            if (nad.Count > 0)
            {
                foreach (StrPracPom acN in nad)
                {
                    result.Add(acN.OsCislo);
                }
            }
            return result;
        }

        /// <summary>
        /// Concatenates GetOsCislo for each number in apoc, in input order; an empty apoc gives an
        /// empty list, and a number reached from several inputs appears once per input.
        /// </summary>
        public static List<decimal> GetOsCisla(List<decimal> apoc, NotificationsRecipients.EVztahyAdresatu vztahy)
        {
            List<decimal> result = new List<decimal>();

            foreach (decimal p in apoc)
            {
                result.AddRange(GetOsCislo(vztahy, p));
            }
            return result;
        }
    }
}
