/*
 * Builds the navigation menu from an embedded site-map XML into a flat DataTable of id/parent
 * rows, and answers URL lookups against the same XML. GetMenu finds the start node by title and
 * hands each child to addRow, which recurses depth-first and filters every node by menu version,
 * media codes, customer, module or extension, and user rights. A row is added only for accepted
 * nodes within the requested depth. Media codes come from the detected client platform, and action
 * availability comes from a table cached once per session. Row ids come from one counter passed by
 * reference through the recursion, so a node's id is fixed before its descendants are numbered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Caching;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.Prava;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Marks the class for design-time data binding; the three Select-tagged GetMenu overloads are
    /// the ones offered to data source controls.
    /// </summary>
    [System.ComponentModel.DataObject]
    public class TMenu
    {
        /// <summary>
        /// Builds the actions-offer table once per session and stores it under the session key
        /// "NabidkaAkci", so later menu builds reuse it; a stored value that is not a DataTable
        /// comes back as null.
        /// </summary>
        private static DataTable NabidkaAkci
        {
            get
            {
                var dt = SessionInfo.GetVariable("NabidkaAkci");
                if (dt == null)
                {
                    dt = PravaAkce.NabidkaAkci(true);
                    SessionInfo.SetVariable("NabidkaAkci", dt);
                }
                return dt as DataTable;
            }
        }

        /// <summary>
        /// Always true, so every version check below accepts only "2018" nodes.
        /// </summary>
        public static bool isNoveMenu { get { return true; } }

        #region atributy
        public static bool IsAppleProdukt
        {
            get
            {
                // The null-conditional chain plus "== true" turns a missing platform object or
                // flag into false instead of throwing.
                return Globals.WebPlatform?.Platform?.ios == true
                       || Globals.WebPlatform?.Platform?.ipad == true
                       || Globals.WebPlatform?.Platform?.iphone == true
                       || Globals.WebPlatform?.Platform?.mac == true;
            }
        }
        public static bool IsDesktopOrLaptop
        {
            get
            {
                return Globals.WebPlatform?.Platform?.windows == true
                       || Globals.WebPlatform?.Platform?.linux == true;
            }
        }
        public static bool IsMobilOrTablet
        {
            get
            {
                return Globals.WebPlatform?.Platform?.android == true
                       || Globals.WebPlatform?.Platform?.windowsphone == true;
            }
        }
        #endregion
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable GetTopMenu()
        {
            // Depth -1 never reaches 0 when decremented in addRow, so this returns the whole tree
            // under the portal root.
            return GetMenu("[%KS Portál%]", -1);
        }
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable GetMenu(string parent, short depth)
        {
            // Uses the detected media, leaves the rights optimisation unset and turns exception
            // filtering on.
            return GetMenu(parent, depth, Media(), null, true);
        }
        /*
         * slovník názvů
         * desktop = dl
         * mobil = mt
         * ipad a iphone =  i
         */
        public static string Media()
        {
            // Appends one code group per matching platform, so a client matching several groups
            // gets a combined string such as "idl"; the codes are matched character by character
            // against a node's media attribute.
            var medium = "";
            if (IsAppleProdukt)
            {
                medium += "i";
            }
            if (IsDesktopOrLaptop)
            {
                medium += "dl";
            }
            if (IsMobilOrTablet)
            {
                medium += "mt";
            }
            if (medium == "")
            {
                // With no recognised platform every code is allowed, so nothing is hidden for
                // media reasons.
                medium = "idlmt";
            }
            return medium;
        }

        /// <summary>
        /// Vrátí položky menu pod uzlem s daným titulkem.
        /// </summary>
        /// <param name="parent">Odkud začíná menu struktura</param>
        /// <param name="depth">Jak hluboko se mají brát vnořené uzly</param>
        /// <param name="medium">Podle čeho se zobrazuje (i - ipad, d - desktop, l - laptop, m - mobilní telefon, t - tablet)</param>
        /// <param name="optimalizovat">Efektivnější načítání práv akcí</param>
        /// <param name="odfiltrovat_vyjimky">Zda se mají odfiltrovat položky zákazníků, modulů a rozšíření</param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable GetMenu(string parent, short depth, string medium, bool? optimalizovat, bool odfiltrovat_vyjimky)
        {
            // Setting NotSupBrowser to "2" replaces the detected media with just "d".
            if (AppConfiguration.GetAppSetting<string>("NotSupBrowser", "1") == "2")
            {
                medium = "d";
            }
            // The columns are created before the empty-parent check, so callers always get the
            // same schema, even with no rows.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("id", typeof(int));
            dataTable.Columns.Add("parent", typeof(int));
            dataTable.Columns.Add("value", typeof(string));
            dataTable.Columns.Add("title", typeof(string));
            dataTable.Columns.Add("url", typeof(string));
            dataTable.Columns.Add("pravo", typeof(string));
            dataTable.Columns.Add("enabled", typeof(string));
            dataTable.Columns.Add("imageurl", typeof(string));
            if (string.IsNullOrEmpty(parent))
            {
                return dataTable;
            }
            // Takes the first siteMapNode in document order whose title equals parent exactly.
            var node = EmbeddedFile.GetXmlDocument("ObveRia.site_map.xml", "ObveRia").SelectSingleNode
                            ("descendant::siteMapNode[@title='" + parent + "']");
            // Index is passed by ref, so after addRow it has also been advanced once per
            // descendant visited; the ++ then gives the next top-level child a fresh id. Example:
            // child A gets 1, its two children get 2 and 3, and the next sibling gets 4. Ids
            // skipped by comments or filtered nodes leave gaps.
            int Index = 1;
            // Top-level rows get DBNull in the parent column.
            int? Id_p = null;
            foreach (XmlNode xElement in node.ChildNodes)
            {
                bool flag = false;
                string value = xElement.Value;
                addRow(ref dataTable, depth, medium, xElement, ref Index, Id_p, ref flag, optimalizovat, odfiltrovat_vyjimky);
                Index++;
            }
            return dataTable;
        }

        public static XElement FindNodeByUrl(string url)
        {
            // Returns the first node that has both this url and a pravo attribute, or null when
            // there is none.
            return EmbeddedFile.GetXDocument("ObveRia.site_map.xml", "ObveRia").XPathSelectElement("descendant::siteMapNode[@url and @url='" + url + "' and  @pravo]");
        }

        /// <summary>
        /// Vygeneruje jeden uzel hlavního menu do datové tabulky (Přidá nový řádek)
        /// </summary>
        /// <param name="table">Datova tabulka - ref</param>
        /// <param name="depth">Hloubka do ktere se berou uzly</param>
        /// <param name="p_medium"></param>
        /// <param name="item">Prvek ze kterého se načítají data</param>
        /// <param name="Id">Pořadí - ref</param>
        /// <param name="Id_p">Parent Id</param>
        /// <param name="hasChilds">Naznačuje, zda prvek nebo některý z jeho podprvků je povolen</param>
        /// <param name="optimalizovat">Předává se do ověření viditelnosti akce</param>
        /// <param name="odfiltrovat_vyjimky">Zda se mají automaticky odfiltrovat položky aplikačních rozšíření, modulů a podmíněných databází. Ty je pak potřeba odfiltrovat sami při použití metody.</param>
        private static void addRow(ref DataTable table, short depth, string p_medium, XmlNode item, ref int Id, int? Id_p, ref bool hasChilds, bool? optimalizovat, bool odfiltrovat_vyjimky)
        {
            // Comment nodes still used up an id, because the caller increments the counter before
            // calling.
            if (item.NodeType == System.Xml.XmlNodeType.Comment)
            {
                return;
            }
            if (item.Attributes["verze"] != null) // Kontrola zda je verze menu x a stránka je povolená pro toto menu
            {
                if (isNoveMenu)
                {
                    if (item.Attributes["verze"].Value != "2018")
                    {
                        return;
                    }
                }
                else
                {
                    if (item.Attributes["verze"].Value != "2017")
                    {
                        return;
                    }
                }
            }
            if (item.Attributes["title"].Value == "[%Docházka%]" && !Zakaznik.HasModul("Dochazka"))
            {
                return;
            }
            // Without a media attribute, nodes with children default to "mtldi" and leaves to
            // "tldi". The node passes if any character of p_medium occurs there. For example,
            // medium "d" against media "mt" hides the node.
            string strB = item.Attributes["media"] == null ? (item.HasChildNodes ? "mtldi" : "tldi") : item.Attributes["media"].Value;
            bool flag = false;
            foreach (char ch in p_medium)
            {
                if (strB.Contains(ch))
                {
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                return; // Není povoleno na platformě X
            }
            // Captures this node's id before the child loop advances the shared counter; children
            // receive it as their parent id.
            int num = Id;
            // Prochází podřazené prvky akce a podmenu
            foreach (XmlNode xmlNode in item.ChildNodes)
            {
                bool hasChilds1 = false;
                ++Id;
                // Depth counts down per level but stays at 0 once reached. At 0 nodes are still
                // evaluated, so the parent learns whether it has visible children, but no rows are
                // written. Children run before this node's own filters, so rows are added in
                // post-order, with descendants ahead of their parent.
                addRow(ref table, depth == 0 ? (short)0 : (short)((int)depth - 1), p_medium, xmlNode, ref Id, num, ref hasChilds1, optimalizovat, odfiltrovat_vyjimky);
                if (hasChilds1)
                {
                    hasChilds = true;
                }
            }
            // The non-short-circuit & still only reads the attribute value when it exists, since
            // the block is entered only when both operands are true.
            if ((item.Attributes["zakaznik"] != null) & odfiltrovat_vyjimky)
            {
                bool flag2 = false;
                string value = item.Attributes["zakaznik"].Value;
                // A quoted list excludes every customer named in it. Each pass finds the next pair
                // of quotes and drops the first character inside. Example: "'!X','!Y'" checks X
                // (quotes at 0 and 3), then Y (quotes at 5 and 8), and ends when the closing quote
                // is the last one.
                if (value.StartsWith("'"))
                {
                    flag2 = true;
                    int num2 = 0;
                    int num3 = value.LastIndexOf("'");
                    int startIndex = -1;
                    while (startIndex < num3)
                    {
                        num2 = value.IndexOf("'", startIndex + 1);
                        startIndex = value.IndexOf("'", num2 + 1);
                        if (Zakaznik.IsCurrent(value.Substring(num2 + 1, startIndex - num2 - 1).Substring(1)))
                        {
                            return;
                        }
                    }
                }
                // A leading "!" hides the item for that one customer.
                if (value.StartsWith("!"))
                {
                    flag2 = true;
                    value = value.Substring(1);
                    if (Zakaznik.IsCurrent(value))
                    {
                        return;
                    }
                }
                if (!flag2 && !Zakaznik.IsCurrent(value))// Není použito ! a ' zaškrtávací znaky a není to aktuální zákazník
                {
                    return;
                }
            }
            if ((item.Attributes["modulOrRozsireni"] != null) & odfiltrovat_vyjimky)
            {
                string str = item.Attributes["modulOrRozsireni"].Value;
                // With "!" the item is hidden when the module or the extension is active; without
                // it, at least one of them must be active.
                bool negation = str.StartsWith("!");
                if (negation)
                {
                    str = str.Substring(1);
                }
                if (negation)
                {
                    if (Zakaznik.HasModul(str) || Globals.RAActive(str))
                    {
                        return;
                    }
                }
                else if (!Zakaznik.HasModul(str) && !Globals.RAActive(str))
                {
                    return;
                }
            }
            if (UzivProfily.ModulProfily())
            {
                if (item.Attributes["title"].Value == "[%Role%] - [%Uživatel%]")
                {
                    return;
                }
                if (item.Attributes["title"].Value == "[%Řádková práva - výjimky%]")
                {
                    return;
                }
            }
            if (item.Attributes["title"].Value == "[%Benefitní volno%]")
            {
                string str = Parametry.ParametrCti("BenefitniVolnoNazev");

                if (!string.IsNullOrEmpty(str) && str != "Benefitní volno")
                {
                    // Writes the translated name into the loaded node's title attribute, so the
                    // value and title columns read the renamed text.
                    item.Attributes["title"].Value = Slovnik.GetPreklad(str);
                }
            }
            bool bezPrav = item.Attributes["pravo"] == null;
            List<int> indexList = new List<int>();
            // Převod hodnot práv (z XML na atributu pravo) do listu
            if (!bezPrav)
            {
                // pravo is a comma-separated list of integers; a non-numeric entry makes int.Parse
                // throw.
                indexList = item.Attributes["pravo"].Value.Split(',').Select(x => int.Parse(x.ToString())).ToList();
            }
            // A node continues in three cases. The first is a url node whose visible-children flag
            // matches whether it has children, which covers plain leaves. The second is a url-less
            // node with at least one visible child, which covers submenu headers. The third is a
            // url node whose children are all hidden but which carries rights. A leaf without a
            // url never passes.
            if (((item.Attributes["url"] != null && hasChilds == item.HasChildNodes) || (item.Attributes["url"] == null && hasChilds && item.HasChildNodes)
                || (item.Attributes["url"] != null && !hasChilds && item.HasChildNodes && !bezPrav)))
            {
                bool flag3 = PravaAkce.PristupPovolen(indexList) || indexList.Count == 0; // Buď prvek nemá práva nebo je povoleno
                bool flag4 = false;
                foreach (int prv in indexList)
                {
                    // flag4 ends true if any one listed right is visible; with no rights listed it
                    // stays false.
                    if (PravaAkce.AkceVisible(prv, flag3, optimalizovat))
                    {
                        flag4 = true;
                    }
                }
                // When no right other than -1 is listed, FirstOrDefault yields 0 and the lookup is
                // "akce = 0".
                bool flag5 = indexList.Contains(-1) || NabidkaAkci.Select("akce = " + indexList.Where(aa => aa != -1).FirstOrDefault().ToString()).Count() > 0;
                string str2 = item.Attributes["url"] == null ? null : item.Attributes["url"].Value;
                // A node with visible children whose own action is not both visible and offered is
                // turned into a rights-free header with no link, enabled, so its children stay
                // reachable.
                if (hasChilds &&
                    !bezPrav &&
                    !string.IsNullOrEmpty(str2) &&
                    !(flag4 & flag5))
                {
                    bezPrav = true;
                    str2 = null;
                    flag3 = true;
                }
                // Precedence reads this as ((flag4 & flag5) | bezPrav) || !odfiltrovat_vyjimky.
                // Accepting the node also tells the caller, through hasChilds, that something
                // below it is visible.
                if (flag4 & flag5 | bezPrav || !odfiltrovat_vyjimky)
                {
                    hasChilds = true;
                    if (depth != 0)
                    {
                        var newRow = table.NewRow(); // Nový Řádek do tabulky pro menu
                        // Id
                        newRow["id"] = num;
                        // kody prav
                        newRow["pravo"] = bezPrav ? DBNull.Value : (object)string.Join(",", indexList);
                        // Parent Id
                        newRow["parent"] = !Id_p.HasValue ? DBNull.Value : (object)Id_p;
                        // Value 
                        newRow["value"] = item.Attributes["title"].Value;
                        // Title (a ikonka)
                        string text = item.Attributes["title"].Value;
                        string str3 = (item.Attributes["ikona"] == null ? null : item.Attributes["ikona"].Value);
                        if (!string.IsNullOrEmpty(str3))
                        {
                            // The icon markup is placed before the text and carries the
                            // untranslated title as its tooltip; ZmenaTextu then translates both.
                            str3 = "<i class=\"" + str3 + " resp-menu-ikony\" title=\"" + text + "\"></i> ";
                        }
                        // Only direct children of the portal root get the label wrapper.
                        if (item.ParentNode.Attributes["title"].Value == "[%KS Portál%]")
                        {
                            text = "<label class=\"resp-menu-text\" style=\"cursor:pointer\">" + text + "</label>";
                        }
                        newRow["title"] = ReadGlobalResource.ZmenaTextu(str3 + text); // [%Text%] zadané v XML se vymění za text podle jazyka uživatele
                        // Ikonka zadaná za textem
                        string str4 = item.Attributes["ikonaZa"] == null ? null : item.Attributes["ikonaZa"].Value;
                        // Any url containing "ZakSpec" gets the star icon, replacing an ikonaZa
                        // value.
                        if (!string.IsNullOrEmpty(str2) && str2.Contains("ZakSpec"))
                        {
                            str4 = "fi fi-star";
                        }
                        if (str4 != null && str4.Contains("fi fi-"))
                        {
                            newRow["title"] = newRow["title"] + (" <i style=\"font-size: 15px; position: absolute; right: 5px;\" class=\"" + str4 + "\"></i>");
                        }
                        if (flag3)
                        {
                            if (!string.IsNullOrEmpty(str2))
                            {
                                // On media containing m or t, a node with children gets no url, so
                                // only leaves link there; other media keep the url either way.
                                if (!(p_medium.Contains("m") || p_medium.Contains("t")) || !item.HasChildNodes)
                                {
                                    newRow["url"] = str2;
                                }
                            }
                            newRow["enabled"] = true;
                        }
                        else
                        {
                            newRow["enabled"] = false;
                            newRow["imageurl"] = "~/ImagesN/AccessDenied.png"; // Zamykací ikonka
                        }
                        table.Rows.Add(newRow); // Přidání řádku do datové tabulky
                    }
                }
            }
        }

        /// <summary>
        /// Vrátí nejvyšší vrstvu z menu xml ve které je URL uvedeno. Vrací buď null nebo konrétní hodnotu stringu v title položce uzlu.
        /// </summary>
        /// <param name="url">URL, podle které se vyhledává záznam v menu</param>
        /// <returns></returns>
        public static string getTopElementName(string url)
        {
            // Every node with this url is tried in document order, walking up its parents until
            // the root.
            List<XElement> source = EmbeddedFile.GetXDocument("ObveRia.site_map.xml", "ObveRia").XPathSelectElements("descendant::siteMapNode[@url='" + url + "']").ToList();
            for (int index = 0; index < source.Count; ++index)
            {
                XElement xelement = source[index];
                if (xelement != null)
                {
                    while (xelement.Parent != null)
                    {
                        // An element with exactly one ancestor sits directly under the root
                        // element; its title is returned only when its verze matches the current
                        // menu version.
                        if (xelement.Ancestors().Count() == 1 && xelement.Attribute("verze") != null)
                        {
                            if (xelement.Attribute("verze").Value == (isNoveMenu ? "2018" : "2017"))
                            {
                                return xelement.Attribute("title").Value;
                            }
                        }
                        xelement = xelement.Parent;
                    }
                }
            }
            return null;
        }

        public static List<Tuple<string, string>> getLastNodeMenu()
        {
            var returnlist = new List<Tuple<string, string>>();
            foreach (var node in EmbeddedFile.GetXDocument("ObveRia.site_map.xml", "ObveRia").XPathSelectElements("//*[not(*)]"))
            {
                if (node.Attribute("media") == null)
                    returnlist.Add(new Tuple<string, string>(node.Attribute("title").Value.Replace("[%", "").Replace("%]", ""), node.Attribute("url").Value));
            }
            return returnlist;
        }

        public static bool JePovolena(string url)
        {
            foreach (var xElement in EmbeddedFile.GetXDocument("ObveRia.site_map.xml", "ObveRia")
                .XPathSelectElements("descendant::siteMapNode[@url='" + url + "']"))
            {
                // One matching node without a zakaznik attribute is enough to allow the URL.
                if (xElement.Attribute("zakaznik") == null)
                {
                    return true;
                }
                // Passes the raw attribute value to IsCurrent, without the quote and "!" handling
                // that addRow applies. A URL absent from the map returns false.
                if (Zakaznik.IsCurrent(xElement.Attribute("zakaznik").Value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
