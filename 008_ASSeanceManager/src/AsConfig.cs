/*
 * Holds one connected server's settings and derives values from them: paths under ASPath to the
 * server executable and its config file, and two connection strings computed on first read, one
 * masked for display and one decrypted for connecting. SetCisNotificationConfig rebuilds
 * CisNotificationConfig by combining notification classes found by reflection with the
 * notification codebook from Objects, keeping only released entries. ToConnect uses the decrypted
 * string and ASProviderName to create the database object in Globals.Db, then reads the customer
 * name into NazevZakaznik. ASConnectionString and ASProviderName must be set before either getter
 * or ToConnect is used.
 */
using ASServer;
using AlriDor;
using AlriDor.AS.ASClasses;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ASSeanceManager
{
/// <summary>
    /// Třída AsConfig, která obsahuje nastavení připojeného serveru
    /// </summary>
    public class AsConfig
    {
        /// <summary>
        /// Relative path appended to ASPath by ASExePath; ASConfigPath builds the same path with
        /// ".config" added, as its own literal.
        /// </summary>
        private const string ASConfigFileLocation = "\\ASServer\\bin\\Release\\ASServer.exe";

        public int ASId { get; set; }
        public string ASName { get; set; }
        public string ASPath { get; set; }
        public string ASConnectionStringName { get; set; }
        public string ASConnectionString { get; set; }
        public string ASConnectionStringhiddenPassword
        {
            get
            {
                // The masked string is computed on the first read that finds the cache empty and
                // reused afterwards, so a later change to ASConnectionString does not update it.
                if (string.IsNullOrEmpty(_ASConnectionStringhiddenPassword)) { _ASConnectionStringhiddenPassword = Objects.HidePasswordInConnectionString(ASConnectionString); }
                return _ASConnectionStringhiddenPassword;
            }
        }
        private string _ASConnectionStringhiddenPassword = string.Empty;

        public string ASUncryptedConnectionString
        {
            get
            {
                // DecryptingPassword works by ref on a local copy, so ASConnectionString itself is
                // left unchanged; the result is cached like the masked version, so a later change
                // to ASConnectionString is not picked up.
                if (string.IsNullOrEmpty(_ASUncryptedConnectionString)) { string s = ASConnectionString; ASDatabase.DecryptingPassword(ref s); _ASUncryptedConnectionString = s; }
                return _ASUncryptedConnectionString;
            }
        }
        private string _ASUncryptedConnectionString = string.Empty;

        public string ASProviderName { get; set; }
        public string SqlNotifFiltr { get; set; }
        public string SqlAddressFiltr { get; set; }
        /// <summary>
        /// Only SetCisNotificationConfig fills this list, and it clears the list first; each entry
        /// is one released codebook notification.
        /// </summary>
        public List<CisNotificationConfig> CisNotificationConfig = new List<CisNotificationConfig>();

        /// <summary>
        /// Static, so one value is shared by all instances.
        /// </summary>
        public static bool FromExpertMaPSetup { get; set; }
        public string NazevZakaznik { get; set; }

        public string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so its path goes through UriBuilder and is unescaped (%20
                // back to a space) before the file name is stripped to leave the directory.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public string ASConfigPath
        {
            get { return ASPath + @"\ASServer\bin\Release\ASServer.exe.config"; }
        }

        /// <summary>
        /// For ASPath "C:\App" this gives "C:\App\ASServer\bin\Release\ASServer.exe"; an ASPath
        /// ending in a backslash yields a doubled separator.
        /// </summary>
        public string ASExePath
        {
            get { return ASPath + ASConfigFileLocation; }
        }

        #region SetCisNotificationConfig(bool vsechnyUdaje)
        /// <summary>
        /// Naplní seznam číselníku notifikací ze struktury codebooku NotifikaceID
        /// </summary>
        public void SetCisNotificationConfig(bool vsechnyUdaje)
        {
            // Clearing first makes each call a full rebuild; if an exception stops the method, the
            // list keeps only the entries added before it.
            CisNotificationConfig.Clear();
            try
            {
                List<NotifInfo> notifInfos = new List<NotifInfo>();

                // Reflection finds NotifInfo implementations; each non-abstract one is
                // instantiated below so its Kod and IsReleased can be consulted later.
                List<Type> notifTypes = ASServer.NotifInfoData.FindImplementedNotif<NotifInfo>();

                // The audit lines in this loop are written only for one specific customer.
                if (Zakaznik.IsCurrent("NORRENEX") && notifTypes != null && notifTypes.Count > 0) { ASSMAudit.Write($"Počet notifikací typu 'NotifInfo': {notifTypes.Count}.", false); }

                foreach (Type notifType in notifTypes)
                {
                    try
                    {
                        if (Zakaznik.IsCurrent("NORRENEX"))
                        {
                            if (notifType == null) { ASSMAudit.Write("type = NULL.", false); }
                            else { ASSMAudit.Write($"Název notifikace: {notifType.FullName}.", false); }
                        }
                        // Abstract types cannot be instantiated and are skipped; a failure on any
                        // single type is logged by the inner catch and the loop moves on.
                        if (notifType.IsAbstract) { continue; }
                        if (Zakaznik.IsCurrent("NORRENEX")) { ASSMAudit.Write($"Vytvoření instance.", false); }
                        NotifInfo notif = (NotifInfo)Activator.CreateInstance(notifType);
                        // Instances whose Kod is zero or below are dropped and never consulted.
                        if (notif.Kod > 0) { notifInfos.Add(notif); }
                    }
                    catch (Exception ex) { ASSMAudit.Write(ex); } //Lognu a budu se snažit zpracovat další notifikaci
                }

                // The codebook drives the result: only codes present in it can produce entries,
                // while the reflected classes only help decide release status.
                if (Objects.InitNotifInfos() && Objects.listNotifInfos.Length > 0)
                {
                    foreach (Objects.NotifikaceInfo info in Objects.listNotifInfos)
                    {
                        // A code is released if its own function is released, if it is 10 or 68,
                        // or if it is 1000 or higher while function 99 is released; code 1005
                        // passes when MaUvolnene(99) is true even if MaUvolnene(1005) is false.
                        bool isReleased = ASFunkce.MaUvolnene(info.Kod) || info.Kod == 10 || info.Kod == 68 || (info.Kod >= 1000 && ASFunkce.MaUvolnene(99)); //68-Chybějící archiv 
                        //pokud není v seznamu uvolněných funkcí, tak zkusíme ještě novou absktraktní notifikaci
                        if (isReleased == false)
                        {
                            // Find returns the first instance with the same code, or null when
                            // there is none, and then the code stays unreleased.
                            NotifInfo notif = notifInfos.Find(x => x.Kod == info.Kod);
                            if (notif != null) { isReleased = notif.IsReleased; }
                        }
                        if (isReleased)
                        {
                            CisNotificationConfig cisConfig = new CisNotificationConfig();
                            cisConfig.CisKod = (short)info.Kod;
                            cisConfig.CisNazev = info.Nazev;
                            cisConfig.CisAplikace = info.Aplikace.ToString();
                            cisConfig.CisDruhOdezvy = info.DruhOdezvy.ToString();
                            cisConfig.CisDatumDo = info.DatumDo;
                            cisConfig.CisDatumOd = info.DatumOd;
                            cisConfig.CisPrioritaMs = info.Priorita;
                            cisConfig.Perioda = info.PocetJednotek;
                            cisConfig.TypPeriody = info.JednotkaIntevalu;
                            cisConfig.PrvniSpusteni = info.PrvniSpusteni;
                            cisConfig.CisSpecifikum01 = info.Specifikum1;
                            cisConfig.CisSpecifikum02 = info.Specifikum2;
                            // For the listed codes the value goes through
                            // HashAndCrypto.CodePassword before it is stored, while null is copied
                            // unchanged; Specifikum4, 7 and 10 below follow the same pattern.
                            cisConfig.CisSpecifikum03 = (info.Kod == 64 || info.Kod == 119) && info.Specifikum3 != null ? HashAndCrypto.CodePassword(info.Specifikum3, 64) : info.Specifikum3;
                            cisConfig.CisSpecifikum04 = (info.Kod == 102 || info.Kod == 103 || info.Kod == 115 || info.Kod == 116 || info.Kod == 117 || info.Kod == 120) && info.Specifikum4 != null ? HashAndCrypto.CodePassword(info.Specifikum4, 64) : info.Specifikum4;
                            cisConfig.CisSpecifikum05 = info.Specifikum5;
                            cisConfig.CisSpecifikum06 = info.Specifikum6;
                            cisConfig.CisSpecifikum07 = info.Kod == 92 && info.Specifikum7 != null ? HashAndCrypto.CodePassword(info.Specifikum7, 64) : info.Specifikum7;
                            cisConfig.CisSpecifikum08 = info.Specifikum8;
                            cisConfig.CisSpecifikum09 = info.Specifikum9;
                            cisConfig.CisSpecifikum10 = info.Kod == 102 && info.Specifikum10 != null ? HashAndCrypto.CodePassword(info.Specifikum10, 64) : info.Specifikum10;
                            cisConfig.Skupina = info.Skupina;
                            cisConfig.CilMazani = info.CilMazani;
                            cisConfig.SetVyznamSpecifik();
                            if (vsechnyUdaje)
                            {
                                // Messages load only when vsechnyUdaje is true; the filtered
                                // overload is used only when both filters are non-blank, otherwise
                                // the parameterless one.
                                if (string.IsNullOrWhiteSpace(SqlNotifFiltr) || string.IsNullOrWhiteSpace(SqlAddressFiltr)) { cisConfig.SetZprNotif(); }
                                else { cisConfig.SetZprNotif(SqlNotifFiltr, SqlAddressFiltr); }
                            }
                            this.CisNotificationConfig.Add(cisConfig);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message shown joins the outer exception message and, when present, the inner
                // one with a space.
                string zprExcepion = ex.Message;
                if (ex.InnerException != null) { zprExcepion += " " + ex.InnerException?.Message; }
                MessageBox.Show(zprExcepion);
                new ASSMException(ex);
            }
        }
        #endregion

        #region ToConnect
        /// <summary>
        /// Provede pouhé nastavení databázového objektu v AlriDor.Globals.
        /// </summary>
        public void ToConnect()
        {
            try { AlriDor.Data.CacheInfo.Clear(); } catch { }
            Database db;
            // The database is first created under the name "default"; any exception falls back to
            // the overload without a name, and an exception there reaches the caller.
            try { db = DatabaseFactory.CreateDatabase("default", ASUncryptedConnectionString, ASProviderName); } catch { db = DatabaseFactory.CreateDatabase(ASUncryptedConnectionString, ASProviderName); } //Pokud není název nastavený tak použijeme oprašený způsob inicializace
            // Replaces any previous Globals.Db with the new database.
            Globals.Db = db;
            #region optimalizace Oracle databazi - nastavení NLS_NUMERIC_CHARACTERS
            Objects.OpimizeOra(ASProviderName);
            #endregion
            // Two spaces are appended after the trimmed name.
            NazevZakaznik = Zakaznik.GetNazev().Trim() + "  "; //pro nastaveni NazevZakaznikFirma, protoze jeste nemame zaznam o zakaznikovi PRIMARY
        }
        #endregion


    }
}
