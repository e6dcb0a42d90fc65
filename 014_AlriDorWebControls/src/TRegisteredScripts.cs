using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Adds script includes and stylesheet links to a page, with an optional version query so
    /// browsers fetch new files after a release.
    /// </summary>
    public static class TRegisteredScripts
    {
        /// <summary>
        /// Doda určený javascript nejprve do ClientScripts (pokud tam není) a ten pak zaregistruje (pokud už je, tak znovu ne)
        /// </summary>
        /// <param name="url">relativni adresu!!</param>
        /// <param name="key">unikatni klic, abych se nespustil dve verze (jQuery)</param>
        public static void AddScriptToPage(Page page, string url, string key, bool versioning = true)
        {
            // url must be app-relative (starting with ~) or rooted. VirtualPathUtility.ToAbsolute
            // rejects a plain relative path.
            if (String.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            //Absolutni adresa scriptu
            string editTriValue = System.Web.VirtualPathUtility.ToAbsolute(url);
            if (versioning) editTriValue = editTriValue + "?v=" + GetScriptVersion();

            // Script url path to inject into page
            ClientScriptManager cs = page.ClientScript;
            // Once a key is registered, later calls with the same key add nothing, even with a
            // different url.
            if (!cs.IsClientScriptIncludeRegistered(key)) cs.RegisterClientScriptInclude(page.GetType(), key, editTriValue);

        }

        /// <summary>
        /// Doda určený javascript nejprve do ClientScripts (pokud tam není) a ten pak zaregistruje (pokud už je, tak znovu ne)
        /// </summary>
        /// <param name="resourceName">jmeno resource v assembly v dané složce</param>
        /// <param name="key">unikatni klic, abych se nespustil dve verze (jQuery)</param>
        public static void AddScriptToPageResource(Page page, string resourceName, string key, bool versioning = true)
        {
            // The resource is resolved in the assembly that defines the page's type, so it must be
            // embedded there as a web resource.
            if (String.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            //Cesta k resource - s verzí kvůli zobrazení js scriptu aktualniho podle verze
            string editTriValue = (new Page()).ClientScript.GetWebResourceUrl(page.GetType(), resourceName);
            if (versioning) editTriValue = editTriValue + "?v=" + GetScriptVersion();

            // Script url path to inject into page
            ClientScriptManager cs = page.ClientScript;
            if (!cs.IsClientScriptIncludeRegistered(key)) cs.RegisterClientScriptInclude(page.GetType(), key, editTriValue);

        }

        /// <summary>
        /// Doda určený javascript nejprve do ClientScripts (pokud tam není) a ten pak zaregistruje (pokud už je, tak znovu ne)
        /// </summary>
        /// <param name="control">Primotam volaný page</param>
        /// <param name="resourceName">jmeno resource v assembly v dané složce</param>
        /// <param name="key">unikatni klic, abych se nespustil dve verze (jQuery)</param>
        public static void AddScriptToPageResource(System.Web.UI.Control control, string resourceName, string key, bool versioning = true)
        {
            // The resource is resolved in the assembly of the control's type, and the control must
            // already belong to a Page.
            if (String.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            //Cesta k resource - s verzí kvůli zobrazení js scriptu aktualniho podle verze
            string editTriValue = (new Page()).ClientScript.GetWebResourceUrl(control.GetType(), resourceName);
            if (versioning) editTriValue = editTriValue + "?v=" + GetScriptVersion();

            // Script url path to inject into page
            ClientScriptManager cs = control.Page.ClientScript;
            if (!cs.IsClientScriptIncludeRegistered(key)) cs.RegisterClientScriptInclude(control.GetType(), key, editTriValue);

        }

        /// <summary>
        /// Doda určený css (typ APlusPage a jmeno resource v určené Asembly) do stránky - pokud tam není
        /// </summary>
        /// <param name="resourceName">použito dle CufonConfig.cs</param>
        public static void AddCssStyleToPageResource(Page page, Type type, string resourceName, bool versioning = true)
        {
            if (String.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            // type selects the assembly that holds the resource.
            string editTriValue = page.ClientScript.GetWebResourceUrl(type, resourceName);
            // The check runs before the version is appended, because ExistStyleInPage compares
            // only the part before '?'.
            if (ExistStyleInPage(page, editTriValue)) return; //pokud je uz přidan, pak neni co dělat - stejne danej control dal prida vic kompatibilitni typy (editTriCufon...)
            if (versioning) editTriValue = editTriValue + "?v=" + GetScriptVersion();
            HtmlLink css = new HtmlLink();
            css.Href = editTriValue;
            css.Attributes.Add("rel", "stylesheet");
            css.Attributes.Add("type", "text/css");
            // page.Header exists only when the page has a server-side head element.
            page.Header.Controls.Add(css);

        }

        /// <summary>
        /// Doda určený css (relativni adresa) do stránky - pokud tam není
        /// </summary>
        /// <param name="url">relativni adresu</param>
        public static void AddCssStyleToPage(Page page, string url, bool versioning = true)
        {
            if (String.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            string editTriValue = VirtualPathUtility.ToAbsolute(url);
            if (ExistStyleInPage(page, editTriValue)) return; //pokud je uz přidan, pak neni co dělat - stejne danej control dal prida vic kompatibilitni typy (editTriCufon...)
            if (versioning) editTriValue = editTriValue + "?v=" + GetScriptVersion();
            HtmlLink css = new HtmlLink();
            css.Href = editTriValue;
            css.Attributes.Add("rel", "stylesheet");
            css.Attributes.Add("type", "text/css");
            page.Header.Controls.Add(css);

        }


        /// <summary>
        /// Hleda, zda určitý konkrétní style je již na stránce
        /// </summary>
        private static bool ExistStyleInPage(Page page, string url)
        {
            // Only direct children of the header that are exactly HtmlLink are checked.
            foreach (object o in page.Header.Controls)
            {
                if (o.GetType() == typeof(HtmlLink))
                {
                    // A link "/css/a.css?v=215b98" matches the url "/css/a.css".
                    if (url == ((HtmlLink)o).Href.Substring(0, ((HtmlLink)o).Href.IndexOf('?') != -1 ? ((HtmlLink)o).Href.IndexOf('?') : ((HtmlLink)o).Href.Length))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Vrati oznaceni verze pro vsechny style, skripty aktualniho release
        /// </summary>
        public static string GetScriptVersion()
        {
            // A version "2.15b" matches "2.15b", which becomes "215b". The last character 'b' is
            // taken as its char code 98, giving "215b98". Without a match, a random value from 1
            // to 1023 is returned, so each call may give a different query.
            string verze = Globals.Verze;
            Match rgx = Regex.Match(verze, @"\d+\.\d+[a-zA-Z]{1}");
            if (rgx.Success)
            {
                string nazevPrvni = rgx.Value.Replace(".", "");
                int znak = verze[verze.Length - 1];
                return nazevPrvni + znak;
            }
            else return new Random().Next(1, 1024).ToString();
        }

    }

}
