/*
 * Stores serialized Telerik persistence state for each user, page and setting key, either in
 * response cookies or in the database, as chosen per instance by the StateStorageProvider app
 * setting. The constructor splits the composite key into personal number, page path and setting
 * name. Every read and write goes through the two private helpers, which pass values through
 * ZipToBase64 or UnZipFromBase64 with Deflate. Loading builds one XML document: it takes the
 * stored or default state and splices fragments saved under other keys in just before the closing
 * ControlSettings tag. F_Cookie writes cookies scoped to the application path and limits values to
 * 4096 characters.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;

using Telerik.Windows.Zip;
using Telerik.Web.UI;
using Telerik.Web.UI.PersistenceFramework;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Obecne
{
    public class DatabaseStorageProvider : IStateStorageProvider
    {
        private string Klic { get; set; }
        private string Objekt { get; set; }
        private decimal OsCislo { get; set; }
        private string ParProv { get; set; }
        /// <summary>
        /// Page version set only by the second constructor; when set, LoadStateFromStorage compares
        /// it with the marker stored under "_verzeStranky" and resets outdated state.
        /// </summary>
        private string _verze { get; set; }

        public DatabaseStorageProvider(string key)
        {
            // Only the value "cookie", compared after lowercasing, selects cookie storage; any
            // other value sends reads and writes to ObjSetting.
            ParProv = AppConfiguration.GetAppSetting("StateStorageProvider", "DataBase").ToLower();

            //odecte osobni cislo, objekt a klic
            this.ParseFromKey(key);
        }

        public DatabaseStorageProvider(string key, string verzeStranky): this(key)
        {
            _verze = verzeStranky;
        }

        /// <summary>
        /// Writes under the user, page and key parsed in the constructor; the key argument given
        /// here plays no part in addressing.
        /// </summary>
        public void SaveStateToStorage(string key, string serializedState)
        {
            _addSettingToStorage(OsCislo, Objekt, Klic, serializedState);
        }

        public void DeleteStateFromStorage()
        {
            // Passing null skips compression, so null is handed to the cookie or database instead
            // of a compressed empty string.
            _addSettingToStorage(OsCislo, Objekt, Klic, null);
        }

        public string LoadStateFromStorage(string key)
        {
            //pokud je nastavena verze stranky zkontroluje, zda je ulozena verze stranky stejna
            if (!string.IsNullOrEmpty(_verze))
            {
                // The version marker is stored per user and page, so all keys of that page share
                // one marker.
                string ulozenaVerze = _getSettingFromStorage(OsCislo, Objekt, "_verzeStranky");
                if (string.IsNullOrEmpty(ulozenaVerze) || _verze != ulozenaVerze)
                {
                    //je jina verze, ulozene nastaveni je treba smazat
                    string klic = Klic;
                    // On these two pages the grid or window data live under a separate key that is
                    // merged further down, so that key is the one cleared instead of Klic.
                    if (Objekt == "~/Pozadavky/Pozadavky2.aspx") klic = "TRadGrid1";
                    else if (Objekt == "~/Obecne/Prava.aspx") klic = "akceWindow";

                    // Empty state is written first and the new version second, so the next load
                    // with the same version skips this reset.
                    _addSettingToStorage(OsCislo, Objekt, klic, "");
                    _addSettingToStorage(OsCislo, Objekt, "_verzeStranky", _verze);
                }
            }

            //vychozi serializovany string nastaveni web komponenty
            const string RadControlStateXml =
                "<?xml version=\"1.0\"?>" +
                "<ArrayOfRadControlState xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<RadControlState>" +
                "<ControlSettings></ControlSettings>" +
                "<UniqueId>Telerik.Web.UI_PersistanceManager_CustomSettings</UniqueId>" +
                "</RadControlState></ArrayOfRadControlState>";
            //vrati serializovany string nastaveni web controls z uloziste
            string radControlState = _getSettingFromStorage(OsCislo, Objekt, Klic);
            // With no saved state, a document with an empty ControlSettings element is used, so
            // the splicing below always has an insertion point.
            if (string.IsNullOrEmpty(radControlState)) radControlState = RadControlStateXml;

            //doplni uzivatelske nastaveni na seznamy zamestnancu do stranky
            string seznamy_zam = _getSettingFromStorage(OsCislo, "Master", "RW_seznam_zam");
            int pos;
            pos = radControlState.IndexOf("</ControlSettings>");
            // An empty ControlSettings may be stored in self-closing form, which has no closing
            // tag to find.
            if(pos==-1 )
            {
                //pokud je ControlSettings prazdny, tak ma jinou notaci, je nutne ji prepsat
                radControlState = radControlState.Replace("<ControlSettings />", "<ControlSettings></ControlSettings>");
                pos = radControlState.IndexOf("</ControlSettings>");
            }
            // Inserts the fragment directly before the closing tag, e.g.
            // "<ControlSettings>A</ControlSettings>" with fragment B becomes
            // "<ControlSettings>AB</ControlSettings>"; an empty fragment leaves the text as it
            // was.
            radControlState = radControlState.Substring(0, pos) + seznamy_zam + radControlState.Substring(pos, radControlState.Length - pos);

            //doplni ulozene priznaky grup do web controls
            string clientGrids = _getSettingFromStorage(OsCislo, Objekt, "clientGrids");
            if (!string.IsNullOrEmpty(clientGrids))
            {
                // The position is searched again because the previous insertion moved the closing
                // tag.
                pos = radControlState.IndexOf("</ControlSettings>");
                radControlState = radControlState.Substring(0, pos) + clientGrids + radControlState.Substring(pos, radControlState.Length - pos);
            }

            //pro agendu Požadavky jsou data sloupců gridu uložena mimo radControlState,
            //proto je přidáme do radControlState
            if (Objekt == "~/Pozadavky/Pozadavky2.aspx")
            {
                // Reads the same key that the version reset clears for this page.
                string pozs2 = _getSettingFromStorage(OsCislo, Objekt, "TRadGrid1");
                pos = radControlState.IndexOf("</ControlSettings>");
                radControlState = radControlState.Substring(0, pos) + pozs2 + radControlState.Substring(pos, radControlState.Length - pos);
            }
            //podobne tomu je v Prava.aspx
            else if(Objekt == "~/Obecne/Prava.aspx")
            {
                string prava = _getSettingFromStorage(OsCislo, Objekt, "akceWindow");
                pos = radControlState.IndexOf("</ControlSettings>");
                radControlState = radControlState.Substring(0, pos) + prava + radControlState.Substring(pos, radControlState.Length - pos);

            }

            return radControlState;
        }
        public string GetSettingFromStorage()
        {
            return _getSettingFromStorage(OsCislo, Objekt, Klic);
        }

        /// <summary>
        /// Splits "number;page;key", e.g. "123;~/Obecne/Prava.aspx;akceWindow" gives 123, the page
        /// path and akceWindow; missing parts keep the placeholders 0 and "?", and a non-numeric
        /// first part or a null key makes it return false with those placeholders.
        /// </summary>
        bool ParseFromKey(string key)
        {
            OsCislo = 0;
            Objekt = "?";
            Klic = "?";

            try
            {
                string[] ar_key = key.Split(';');
                if (ar_key.Count() > 0)
                    OsCislo = Convert.ToDecimal(ar_key[0]);
                if (ar_key.Count() > 1)
                {
                    Objekt = ar_key[1];
                    // Paths longer than 40 characters keep only their last 40, so a 50-character
                    // path loses its first 10.
                    Objekt = Objekt.Length > 40 ? Objekt.Substring(Objekt.Length - 40, 40) : Objekt;
                }
                if (ar_key.Count() > 2)
                    Klic = ar_key[2];
            }
            catch 
            {
                return false;
            }

            return true;
        }

        string _getSettingFromStorage(decimal os_cislo, string obj, string klic)
        {
            // The cookie name joins the parts with underscores, e.g. the version marker becomes
            // "123_~/Obecne/Prava.aspx__verzeStranky"; the database call gets the three parts
            // separately.
            var zKodu = os_cislo + "_" + obj.Trim() + "_" + klic.Trim();

            if (ParProv == "cookie")
            {
                //nacteni z cookie
                HttpCookie cookie = HttpContext.Current.Request.Cookies[zKodu];
                // A missing cookie yields an empty string, which LoadStateFromStorage treats as no
                // saved state.
                if (cookie != null)
                    return cookie.Value.ToString().UnZipFromBase64(CompressionMethod.Deflate);
                else
                    return "";
            }
            else
                //nacteni z databaze
                return ObjSetting.LoadBlobValue(os_cislo, obj, klic).UnZipFromBase64(CompressionMethod.Deflate);
        }

        void _addSettingToStorage(decimal os_cislo, string obj, string klic, string state)
        {
            var zKodu = os_cislo + "_" + obj.Trim() + "_" + klic.Trim();

            if (ParProv == "cookie")
                //ulozeni do cookie
                F_Cookie.Add(zKodu, state != null ? state.ZipToBase64(CompressionMethod.Deflate) : state, System.DateTime.Now.AddMonths(1));
            else
                //ulozeni do databaze
                ObjSetting.SaveBlobValue(os_cislo, obj, klic, state != null ? state.ZipToBase64(CompressionMethod.Deflate) : state);
        }
    }

    /// <summary>
    /// Trida pro zapis a cteni cookie (maximalni rozsah)
    /// </summary>
    public class F_Cookie
    {
        /// <summary>
        /// Prida cookie do Response.Cookies
        /// </summary>
        /// <param name="cookie">objekt HttpCookie</param>
        public static void Add(HttpCookie cookie)
        {
            Add(cookie, false);
        }

        /// <summary>
        /// Prida cookie do Response.Cookies
        /// </summary>
        /// <param name="cookie">objekt HttpCookie</param>
        /// <param name="AccessableFromClientScript">priznak prisupu klientskeho skriptu</param>
        public static void Add(HttpCookie cookie, bool AccessableFromClientScript)
        {
            // Secure follows the transport of the current request, and the path limits the cookie
            // to this application's virtual directory.
            cookie.Secure = HttpContext.Current.Request.IsSecureConnection;
            cookie.Path = HttpRuntime.AppDomainAppVirtualPath;
            // Hidden from client script unless asked for; the overloads without the flag pass
            // false.
            cookie.HttpOnly = !AccessableFromClientScript;
            HttpContext.Current.Response.Cookies.Add(cookie);
        }


        /// <summary>
        /// Prida cookie do Response.Cookies
        /// </summary>
        /// <param name="name">jméno cookie</param>
        /// <param name="value">hodnota cookie</param>
        /// <param name="expires">datum expirace</param>
        /// <param name="AccessableFromClientScript">priznak prisupu klientskeho skriptu</param>
        public static void Add(string name, string value, DateTime? expires, bool AccessableFromClientScript)
        {
            HttpCookie cookie = new HttpCookie(name);
            // The limit counts only the characters of the value, not the name or attributes.
            if (value != null && value.Length > 4096)
            {
                const string errText = "Current Cookie.Value exceed 4k! Operation canceled!";
                throw new ArgumentOutOfRangeException(errText);
            }
            cookie.Value = value;
            // Without an expiry date the browser keeps it as a session cookie.
            if (expires != null) cookie.Expires = (DateTime) expires;
            Add(cookie, AccessableFromClientScript);
        }

        /// <summary>
        /// Prida cookie do Response.Cookies
        /// </summary>
        /// <param name="name">jméno cookie</param>
        /// <param name="value">hodnota cookie</param>
        /// <param name="expires">datum expirace</param>
        public static void Add(string name, string value, DateTime? expires)
        {
            Add(name, value, expires, false);
        }
    }
}
