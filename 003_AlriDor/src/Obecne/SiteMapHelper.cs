using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Web.Hosting;
using System.Web.Security;
using AlriDor.Data;

namespace AlriDor.Obecne
{
    public static class SiteMapHelper
    {
        /// <summary>
        /// Vyhleda v SiteMap danou adresu URL a vrati retezec reprezentujici cestu ke strance slozeny z titulku oddelenych lomitkem.
        /// </summary>
        public static string NajdiCestuStranky(string hledanaUrl) {            
            // The cache key includes the raw URL, so differently spelled URLs that normalize to
            // the same page are cached separately.
            var result = CacheInfo.GetItemFromCache("CestaStrankyVSiteMap" + hledanaUrl);
            if (result == null) {                
                var sitemapPath = HostingEnvironment.MapPath("~/site_map.xml");
                // When the site map is missing or cannot be resolved, the raw URL is returned and
                // nothing is cached.
                if (string.IsNullOrWhiteSpace(sitemapPath) || !File.Exists(sitemapPath)) return hledanaUrl;

                var sitemap = XDocument.Load(sitemapPath);
                var normalizedTarget = NormalizeUrl(hledanaUrl);

                var root = sitemap.Root;
                if (root == null) return hledanaUrl;

                var cesta = new List<string>();
                string cestaString;
                // The root is skipped, so its title never starts the path. For example, finding a
                // page under "Správa" > "Uživatelé" gives "Správa / Uživatelé".
                if (NajdiRekurzivne(root, normalizedTarget, cesta, true)) {
                    cestaString = string.Join(" / ", cesta);
                }// kdybyhom url nenasli, tak to vratime byt v surovem tvaru
                else {//Kdyby se nahodou stalo, ze by site_map.xml neobsahovalo zadanou URL
                    cestaString = hledanaUrl;
                }
                // Misses are cached too, so a URL not found in the site map is not searched again
                // until the entry expires.
                CacheInfo.AddItemToCache("CestaStrankyVSiteMap" + hledanaUrl, cestaString, 1000, System.Web.Caching.CacheItemPriority.Normal);
                return cestaString;
            }
            return result.ToString();
        }

        /// <summary>
        /// Rekurzivni funkce, ktera pomoci DFS prochazi XML site_map.xml a vyhledava v nem zadanou URL
        /// </summary>
        private static bool NajdiRekurzivne(XElement node, string hledanaUrl, List<string> cesta, bool preskocitRoot) {
            // `title` použijeme vždy, pokud je k dispozici. Nepoužívá se pouze pro kořenový uzel, tam se `title` nenačítá, protože vždy obsahuje hodnotu `Úvod`.
            string title = (string)node.Attribute("title");
            bool pridano = false;
            // A node without a title still gets searched, but it adds no path segment.
            if (!preskocitRoot && !string.IsNullOrWhiteSpace(title)) {
                cesta.Add(title);
                pridano = true;
            }

            // V url jako hodnote atributu se často nachází `~/` na zacatku retezce. Takove URL normalizujeme a odstranime nejen znaky `~/` ale take `\` a `/` na jeho pocatku.
            string normalizedNodeUrl = NormalizeUrl((string)node.Attribute("url"));
            // The node's own title is already in the path when its URL matches, so the matched
            // page ends the path.
            if (!string.IsNullOrEmpty(normalizedNodeUrl) && string.Equals(normalizedNodeUrl, hledanaUrl, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            foreach (var child in node.Elements("siteMapNode")) {
                if (NajdiRekurzivne(child, hledanaUrl, cesta, false))
                    return true;
            }

            // Backtracking keeps the shared list equal to the titles on the current branch.
            if (pridano) {
                // když jsme uzel přidali do cesty a v jeho vnitřku jsme ji nenalezli, odeber ho zpět
                cesta.RemoveAt(cesta.Count - 1);
            }

            return false;
        }

        /// <summary>
        /// Vytvari normalizovan8ou podobu dane vstupni URL
        /// </summary>
        private static string NormalizeUrl(string url) {
            // Null or blank input returns null, and an empty normalized URL never matches a node.
            if (string.IsNullOrWhiteSpace(url)) return null;
            url = url.Trim();

            if (url.StartsWith("~/")) url = url.Substring(2);
            if (url.StartsWith("/")) url = url.Substring(1);
            // Only one leading "~/" and then one "/" are removed. Backslashes are converted after
            // that, so a leading "\" stays as a leading "/".
            return url.Replace("\\", "/");
        }
    }
}
