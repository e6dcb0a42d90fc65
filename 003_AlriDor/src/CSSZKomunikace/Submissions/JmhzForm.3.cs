/*
 * Polls the state of submitted transactions, validates JMHZ XML against XSD schemas embedded as
 * resources, and builds a prezec XML document from form data stored in the database. Both
 * validators run the same chain of regex rewrites over the validator messages so they read
 * consistently, and their overloads can then drop messages that contain "Varování". createPrezec
 * reads each form's action type and item values and turns every form into one employee record.
 * Errors from all forms are joined into one text, and XML is produced only when that text stays
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegZec27;
using RegZec25;
using AlriDor.Data;
using CSSZ;
using System.Xml.Linq;
using static System.StringComparer;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using AlriDor.CSSZKomunikace.Helpers;
using AlriDor.Extensions;
using static AlriDor.Extensions.StringExtensions;
using static AlriDor.Extensions.DataTableExtensions;
using static AlriDor.Extensions.ControlExtensions;
using static AlriDor.Data.SqlPrikaz;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class JmhzForm : IDisposable
    {


        /// <summary>
        /// Returns one entry per id in podani, in the same order: the typ_zpravy of that
        /// submission's newest state row. Each id is polled through a single Cssz instance before
        /// its state is read from epodani_stavy.
        /// </summary>
        public string[] StahniOdpovedJmhz(string[] podani, bool testovaci, int id_podniku)
        {
            List<string> reseni_stavu = new List<string>();

            Cssz cssz = new Cssz(testovaci, id_podniku);

            string reseni_stavu_prace = "";

            foreach (string id in podani)
            {
                // The poll runs before the empty-id check below. A null or empty id then throws,
                // which stops the loop and discards the results gathered for earlier ids.
                cssz.PollTransaction(id);

                if (string.IsNullOrEmpty(id) == true)
                {
                    throw new Exception("Chyba při načítání odpovědi. Prazdné ID");
                }

                ParametryPrikazu paramBlob = new ParametryPrikazu();
                paramBlob.Add(new VelmeZo("id_podani", id));
                SqlPrikaz.ExecuteScalar(
                    "SELECT id_info_blob FROM epodani_stavy WHERE typ_zpravy = 'resp' AND id_podani = @id_podani", paramBlob);

                Cssz.AktualniStav(id, out var stavPrace, null);

                ParametryPrikazu paramStav = new ParametryPrikazu();
                paramStav.Add(new VelmeZo("id_podani", id));
                // ORDER BY id_stavu DESC puts the newest state row first, so the scalar read
                // returns the latest message type for this submission. SafeTrim removes padding
                // from the column value.
                reseni_stavu_prace = ExecuteScalar(
                    "SELECT typ_zpravy FROM epodani_stavy WHERE id_podani = @id_podani ORDER BY id_stavu DESC", paramStav)
                    .ToString()
                    .SafeTrim();

                reseni_stavu.Add(reseni_stavu_prace);
            }

            // The array keeps the order of podani, so index i of the result belongs to podani[i].
            string[] vraceneOdpovedi = reseni_stavu.ToArray();
            cssz.Dispose();

            return vraceneOdpovedi;
        }

        private static string EnsureRootXmlnsFirst(string xml, string rootQualifiedName, string xmlnsAttr)
        {
            // rootQualifiedName   e.g. "Nejvyssi_urad:MessageType"
            // xmlnsAttr           e.g. "xmlns:Nejvyssi_urad=\"https://...\""
            // We look for the open tag (with any attributes that follow), lift the xmlns
            // attribute to position 1 (right after the element name) and leave everything
            // else untouched. Returns xml unchanged if the root or the xmlns attr cannot
            // be located.
            Match m = Regex.Match(xml, "<" + Regex.Escape(rootQualifiedName) + @"\b[^>]*>");
            // The pattern matches only the first opening tag of rootQualifiedName. The \b stops a
            // longer element name that merely starts with the same text from matching.
            if (m.Success == false)
            {
                return xml;
            }
            string openTag = m.Value;

            Regex xmlnsRe = new Regex("\\s+" + Regex.Escape(xmlnsAttr));
            Match mXmlns = xmlnsRe.Match(openTag);
            if (mXmlns.Success == false)
            {
                return xml;
            }

            // The count argument of 1 removes only the first occurrence of the xmlns attribute,
            // together with the whitespace before it, from the copy of the opening tag.
            string without = xmlnsRe.Replace(openTag, "", 1);

            // Re-insert right after the element name, before any existing attribute. The
            // open tag is shaped like  "<Nejvyssi_urad:MessageType [otherAttrs]>"  so we
            // simply re-add the xmlns attribute ahead of whatever else lives in
            // `without`.
            string rebuilt = "<" + rootQualifiedName + " " + xmlnsAttr;
            // Worked example with root a:M and attribute xmlns:a="u": the tag <a:M x="1"
            // xmlns:a="u"> becomes <a:M x="1"> once the attribute is removed, and then <a:M
            // xmlns:a="u" x="1"> here.
            without = without.Replace("<" + rootQualifiedName, rebuilt);

            // The rebuilt tag is spliced in at the original match position, so the text before and
            // after the root tag is kept byte for byte.
            return xml.Substring(0, m.Index) + without + xml.Substring(m.Index + m.Length);
        }

        /// <summary>
        /// Validates against jmhzPodani.xsd from the embedded resource set, rewrites each message
        /// in place for display, and returns false if the validator reported any message at all,
        /// warnings included.
        /// </summary>
        public bool validateJmhzPodani(string xml, out string[] err)
        {
            List<string> reseni_chyb = new List<string>();

            XmlSchemaSet schemaSetJmhzPodani = XsdSchemaLoader.LoadEmbeddedSchemaSet(
                "jmhzPodani.xsd",
                "AlriDor.Resources.Xsd.JMHZ._2026");

            schemaSetJmhzPodani.Validate(
                xml,
                out reseni_chyb);

            err = reseni_chyb.ToArray();

            for (int i = 0; i < err.Length; i++)
            {
                // The rewrites below run in a fixed order. The namespace-stripping step must come
                // before the bare-name quoting step: once a name is wrapped in quotes, the bare
                // pattern no longer matches it, so it is not quoted a second time.
                string clean = err[i];

                // Clean up obvious escaping problems produced by some providers
                clean = clean.Replace("\"\"", "\"");

                // Remove namespace URI fragments like " v oboru názvů <uri>"
                clean = Regex.Replace(clean, @"\s+v oboru názvů\s+https?://\S+", "", RegexOptions.IgnoreCase);

                // If there is an element local name embedded in a namespace, keep only the local name
                // Example: Element "https://kdf.mfcr.cz/jmhzPodani/2026:PodavaciElem" -> Element "PodavaciElem"
                clean = Regex.Replace(clean, @"Element\s+""?https?://.*?:(?<name>[A-Za-z_][A-Za-z0-9_\-.:]*)""?", m => $"Element \"{m.Groups["name"].Value}\"", RegexOptions.IgnoreCase);

                // Quote bare element names after the word "Element"
                clean = Regex.Replace(clean, @"\bElement\s+(?<name>[A-Za-z_][A-Za-z0-9_\-.:]*)", m => $"Element \"{m.Groups["name"].Value}\"", RegexOptions.IgnoreCase);

                // Quote bare names after "podřízený element"
                clean = Regex.Replace(clean, @"\bpodřízený element\s+(?<name>[A-Za-z_][A-Za-z0-9_\-.:]*)", m => $"podřízený element \"{m.Groups["name"].Value}\"", RegexOptions.IgnoreCase);

                // Type names appear as "datovému typu <uri>:TypeName"  -> show just the type name
                clean = Regex.Replace(clean, @"datovému typu\s+https?://.*?:(?<type>[A-Za-z_][A-Za-z0-9_\-.:]*)", m => $"datovému typu \"{m.Groups["type"].Value}\"", RegexOptions.IgnoreCase);

                // Quote the "Seznam možných očekávaných elementů" list
                clean = Regex.Replace(clean, @"(Seznam možných očekávaných elementů:\s*)(.*?)(\s*Řádek:)", m =>
                {
                    // Group 1 is the heading with its trailing whitespace, group 2 is the raw
                    // comma-separated list, and group 3 is the whitespace plus "Řádek:" that ends
                    // the list.
                    string prefix = m.Groups[1].Value;
                    string listRaw = m.Groups[2].Value.Trim();
                    string suffix = m.Groups[3].Value;
                    // Empty pieces are dropped and each name is trimmed before it is quoted. For
                    // example, "A, B ,C" becomes "A", "B", "C".
                    IEnumerable<string> quoted = listRaw
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => $"\"{x.Trim()}\"");
                    // A period is added after the list. Because the Řádek step below does not add
                    // another period after an existing one, the result reads "...", "C". Řádek:.
                    return prefix + string.Join(", ", quoted) + "." + suffix;
                }, RegexOptions.IgnoreCase);

                // Quote invalid value tokens like "Hodnota NEVER je neplatná"
                clean = Regex.Replace(clean, @"Hodnota\s+(?<value>.*?)\s+je neplatná", m => $"Hodnota \"{m.Groups["value"].Value}\" je neplatná", RegexOptions.IgnoreCase);

                // Normalize duplicated periods or strange spacing near Řádek
                clean = Regex.Replace(clean, @"\.\.+", ".");
                // The negative lookbehind adds a period only when none comes right before the
                // whitespace. For example, "chyba Řádek:" becomes "chyba. Řádek:", while "chyba.
                // Řádek:" is left unchanged.
                clean = Regex.Replace(clean, @"(?<!\.)\s+Řádek:", ". Řádek:", RegexOptions.IgnoreCase);

                err[i] = clean;
            }

            // The check uses the unfiltered list, so a message that is only a warning also makes
            // the method return false.
            if (reseni_chyb.Count > 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Validuje xml oproti XSD schématu z aplikačního zdroje.
        /// </summary>
        /// <param name="xml">Validovaný xml dokument</param>
        /// <param name="varovaniFiltr">Rozhoduje jestli se budou posudovat varování schématu</param>
        /// <param name="err">!!!POZOR!!! Pokud je výstupem metody true (je xml platný) - err.Length sa 
        /// buď rovná 0, nebo obsahuje varování schématu. (Záleží na tom, co vkládáme do parametru varovaniFiltr)</param>
        public bool validateJmhzPodani(string xml, bool varovaniFiltr, out string[] err)
        {
            // The base validator returns true only when it produced no messages, so err is empty
            // whenever this overload returns true.
            bool validXML = validateJmhzPodani(xml, out err);

            if (validXML ==  true)
            {
                return true;
            }

            if (!validXML)
            {
                if (varovaniFiltr == true)
                {
                    // With the filter on, any message containing "Varování" is treated as
                    // non-blocking. The XML counts as valid when nothing else remains.
                    err = err.Where(error => !error.Contains("Varování")).ToArray();
                    if (err.Length == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the XSD from the local name of the root element's last child, validates against
        /// it, and rewrites messages exactly like validateJmhzPodani. A change to either rewrite
        /// chain has to be copied to the other.
        /// </summary>
        public bool validateJmhzForm(string xml, out string[] err)
        {
            List<string> reseni_chyb = new List<string>();

            // Zvoleni spravneho XSD pro validaci
            string xsdName = "";
            
            // Malformed XML makes Parse throw before any schema validation happens. If the root's
            // last node is not an element, for example a trailing comment, the cast gives null and
            // the name lookup throws.
            var xdoc = System.Xml.Linq.XDocument.Parse(xml);
            string extractedData = (xdoc.Root.LastNode as System.Xml.Linq.XElement).Name.LocalName.ToString();
            // The match ignores case and checks "pvpoj" first. A name such as "SouhrnDat" selects
            // souhrn.xsd, and a name containing both words selects PVPOJ.xsd. Any other name falls
            // back to form.xsd.
            if(extractedData.ToLower().Contains("pvpoj"))
            {
                xsdName = "PVPOJ.xsd";
            }
            else if (extractedData.ToLower().Contains("souhrn"))
            {
                xsdName = "souhrn.xsd";
            }
            else
            {
                xsdName = "form.xsd";
            }

            XmlSchemaSet schemaSetJmhz = XsdSchemaLoader.LoadEmbeddedSchemaSet(
                xsdName,
                "AlriDor.Resources.Xsd.JMHZ._2026");

            schemaSetJmhz.Validate(
                xml,
                out reseni_chyb);

            err = reseni_chyb.ToArray();

            // This is the same cleanup as in validateJmhzPodani. It changes only the text stored
            // in err, and the return value still comes from the original message count.
            for (int i = 0; i < err.Length; i++)
            {
                string clean = err[i];

                // Clean up obvious escaping problems produced by some providers
                clean = clean.Replace("\"\"", "\"");

                // Remove namespace URI fragments like " v oboru názvů <uri>"
                clean = Regex.Replace(clean, @"\s+v oboru názvů\s+https?://\S+", "", RegexOptions.IgnoreCase);

                // If there is an element local name embedded in a namespace, keep only the local name
                // Example: Element "https://kdf.mfcr.cz/jmhzPodani/2026:PodavaciElem" -> Element "PodavaciElem"
                clean = Regex.Replace(clean, @"Element\s+""?https?://.*?:(?<name>[A-Za-z_][A-Za-z0-9_\-.:]*)""?", m => $"Element \"{m.Groups["name"].Value}\"", RegexOptions.IgnoreCase);

                // Quote bare element names after the word "Element"
                clean = Regex.Replace(clean, @"\bElement\s+(?<name>[A-Za-z_][A-Za-z0-9_\-.:]*)", m => $"Element \"{m.Groups["name"].Value}\"", RegexOptions.IgnoreCase);

                // Quote bare names after "podřízený element"
                clean = Regex.Replace(clean, @"\bpodřízený element\s+(?<name>[A-Za-z_][A-Za-z0-9_\-.:]*)", m => $"podřízený element \"{m.Groups["name"].Value}\"", RegexOptions.IgnoreCase);

                // Type names appear as "datovému typu <uri>:TypeName"  -> show just the type name
                clean = Regex.Replace(clean, @"datovému typu\s+https?://.*?:(?<type>[A-Za-z_][A-Za-z0-9_\-.:]*)", m => $"datovému typu \"{m.Groups["type"].Value}\"", RegexOptions.IgnoreCase);

                // Quote the "Seznam možných očekávaných elementů" list
                clean = Regex.Replace(clean, @"(Seznam možných očekávaných elementů:\s*)(.*?)(\s*Řádek:)", m =>
                {
                    string prefix = m.Groups[1].Value;
                    string listRaw = m.Groups[2].Value.Trim();
                    string suffix = m.Groups[3].Value;
                    IEnumerable<string> quoted = listRaw
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => $"\"{x.Trim()}\"");
                    return prefix + string.Join(", ", quoted) + "." + suffix;
                }, RegexOptions.IgnoreCase);

                // Quote invalid value tokens like "Hodnota NEVER je neplatná"
                clean = Regex.Replace(clean, @"Hodnota\s+(?<value>.*?)\s+je neplatná", m => $"Hodnota \"{m.Groups["value"].Value}\" je neplatná", RegexOptions.IgnoreCase);

                // Normalize duplicated periods or strange spacing near Řádek
                clean = Regex.Replace(clean, @"\.\.+", ".");
                clean = Regex.Replace(clean, @"(?<!\.)\s+Řádek:", ". Řádek:", RegexOptions.IgnoreCase);

                err[i] = clean;
            }

            // Warnings count here as well, and only the overload with varovaniFiltr can turn a
            // warnings-only result into true.
            if (reseni_chyb.Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validuje xml oproti XSD schématu z aplikačního zdroje.
        /// </summary>
        /// <param name="xml">Validovaný xml dokument</param>
        /// <param name="varovaniFiltr">Rozhoduje jestli se budou posudovat varování schématu</param>
        /// <param name="err">!!!POZOR!!! Pokud je výstupem metody true (je xml platný) - err.Length sa 
        /// buď rovná 0, nebo obsahuje varování schématu. (Záleží na tom, co vkládáme do parametru varovaniFiltr)</param>
        public bool validateJmhzForm(string xml, bool varovaniFiltr, out string[] err)
        {
            // On a true result err is empty. If validation fails and the filter is on, err keeps
            // only the messages without "Varování". With the filter off, err keeps all messages.
            bool validXML = validateJmhzForm(xml, out err);

            if (validXML ==  true)
            {
                return true;
            }  

            if (!validXML)
            {
                if (varovaniFiltr == true)
                {
                    err = err.Where(error => !error.Contains("Varování")).ToArray();
                    if (err.Length == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Builds one employee element per form id whose action type matches one of the two handled
        /// cases. Missing items are reported through RegZec2025, and the XML string is returned
        /// only when no form produced an error text. Otherwise the result is "" and err holds the
        /// joined messages.
        /// </summary>
        public string createPrezec(int[] idForm, out string err)
        {
            string strPrezec = "";
            err = "";
            // x is the 1-based position in idForm. It becomes the employee's sqnr and shows when
            // the last form is reached.
            int x = 1;
            bool last = false;

            prezecType prezec = new prezecType();
            prezecTypeVENDOR vendor = new prezecTypeVENDOR();
            vendor.productName = "AlriDor";
            vendor.productVersion = Globals.Verze;
            prezec.VENDOR = vendor;

            // reseni_chyb is declared outside the loop, so it collects messages from every form
            // processed so far and is passed in that state to each PopisChybRegzec call.
            List<prezecEmployeeType> allEmployees = new List<prezecEmployeeType>();
            List<string> reseni_chyb = new List<string>();

            foreach (var id in idForm)
            {
                // last turns true only for the final element of idForm. It controls whether a line
                // break is added after that form's error block.
                if (x == idForm.Length)
                {
                    last = true;
                }

                // Typ podání -- regZecDE
                ParametryPrikazu param = new ParametryPrikazu();
                param.Add(new VelmeZo("id_formulare", id));
                string elRegZecDE = ExecuteScalar<string>(@"SELECT typ_akce_regzec FROM jmhz_formulare WHERE id_formulare = @id_formulare", "", ref param).SafeTrim();

                // The SQL leaves out rows whose hodnota is NULL. The remaining rows are grouped by
                // trimmed item code into a list of trimmed values, so a code that appears several
                // times keeps all of its values in row order.
                Dictionary<string, List<string>> dataFelemntu = ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + id + " AND hodnota IS NOT NULL")
                    .ToList(new { cis_polozky = "", hodnota = "" })
                    .GroupBy(radek => radek.cis_polozky.Trim())
                    .ToDictionary(
                        g => g.Key,
                        g => g.Select(radek => radek.hodnota?.Trim()).ToList()
                    );

                // A code is removed entirely if any of its values is empty or whitespace, even
                // when other values exist. Such an item is then reported below as not filled in.
                foreach (var kvp in dataFelemntu.Where(kvp =>
                    kvp.Value != null &&
                    kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))
                ).Select(kvp => kvp.Key)
                .ToList())
                {
                    dataFelemntu.Remove(kvp);
                }

                prezecEmployeeType employee = new prezecEmployeeType();

                // The guards are tested in order, with a substring check on the action text. "19"
                // or "90" also land in the first case. The second case is reached only if the text
                // contains "10" but no "9". If neither matches, no employee is added, but x still
                // advances, so the sqnr numbers of later forms skip that position.
                switch (true)
                {
                    case bool b when elRegZecDE.Contains("9"):
                        // sqnr comes from the position in idForm, not from the number of employees
                        // actually added.
                        employee.sqnr = x.ToString().SafeTrim();
                        employee.act = "9";
                        employee.dat = DateTime.Now;

                        var idOut = "SELECT guid_formulare FROM jmhz_formulare WHERE id_formulare = " + id + "";

                        employee.idform = (string)SqlPrikaz.ExecuteScalar(idOut);

                        prezecClientType datoveSlozkyClient = new prezecClientType();
                        // Each required item takes its first value when the code repeats. A
                        // missing code adds a message and leaves that property unset.
                        if (dataFelemntu.ContainsKey("10057"))
                            datoveSlozkyClient.bno = dataFelemntu["10057"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10057");

                        prezecNameType datoveSlozkyName = new prezecNameType();
                        if (dataFelemntu.ContainsKey("10053"))
                            datoveSlozkyName.sur = dataFelemntu["10053"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10053");
                        if (dataFelemntu.ContainsKey("10054"))
                            datoveSlozkyName.fir = dataFelemntu["10054"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10054");
                        datoveSlozkyClient.name = datoveSlozkyName;

                        prezecBirthType datoveSlozkyBirth = new prezecBirthType();
                        if (dataFelemntu.ContainsKey("10063"))
                            datoveSlozkyBirth.nam = dataFelemntu["10063"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10063");
                        if (dataFelemntu.ContainsKey("10066"))
                            datoveSlozkyBirth.cit = dataFelemntu["10066"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10066");
                        datoveSlozkyClient.birth = datoveSlozkyBirth;

                        prezecStatType datoveSlozkyStat = new prezecStatType();
                        if (dataFelemntu.ContainsKey("10067"))
                            datoveSlozkyStat.cnt = dataFelemntu["10067"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10067");
                        datoveSlozkyClient.stat = datoveSlozkyStat;
                        employee.client = datoveSlozkyClient;

                        prezecCompType datoveSlozkyComp = new prezecCompType();
                        if (dataFelemntu.ContainsKey("10221"))
                            datoveSlozkyComp.vs = dataFelemntu["10221"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10221");
                        employee.comp = datoveSlozkyComp;

                        if (dataFelemntu.ContainsKey("10223"))
                        {
                            // DateTime.Parse uses the current culture and throws on text it cannot
                            // read, which ends the whole method with no result.
                            employee.predat = DateTime.Parse(dataFelemntu["10223"].First());
                            // XmlSerializer writes predat only when predatSpecified is true, so a
                            // missing date leaves the element out instead of writing a default
                            // date.
                            employee.predatSpecified = true;
                        }
                        else
                        {
                            reseni_chyb.Add("Není vyplněn povinný údaj 10223");
                            employee.predatSpecified = false;
                        }

                        RegZec2025 rz25 = new RegZec2025();

                        var poleChyb25 = rz25.PopisChybRegzec(id, reseni_chyb);

                        // Blocks are separated with CRLF, and each block except the last form's
                        // also gets a trailing CRLF. For forms A and B that both have errors, this
                        // gives "A\r\n\r\nB".
                        if (!string.IsNullOrEmpty(poleChyb25))
                        {
                            if (string.IsNullOrEmpty(err))
                            {
                                err += poleChyb25;
                            }
                            else
                            {
                                err += "\r\n" + poleChyb25;
                            }
                            if (last == false)
                            {
                                err += "\r\n";
                            }
                        }

                        allEmployees.Add(employee);

                        break;
                    // The second action type fills only the client's bno and the comp's vs. Name,
                    // birth, nationality and predat are not set for it.
                    case bool b when elRegZecDE.Contains("10"):
                        employee.sqnr = x.ToString().SafeTrim();
                        employee.act = "10";
                        employee.dat = DateTime.Now;

                        var idOutS = "SELECT guid_formulare FROM jmhz_formulare WHERE id_formulare = " + id + "";

                        employee.idform = (string)SqlPrikaz.ExecuteScalar(idOutS);

                        prezecClientType datoveSlozkyClientS = new prezecClientType();
                        if (dataFelemntu.ContainsKey("10057"))
                            datoveSlozkyClientS.bno = dataFelemntu["10057"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10057");
                        employee.client = datoveSlozkyClientS;

                        prezecCompType datoveSlozkyCompS = new prezecCompType();
                        if (dataFelemntu.ContainsKey("10221"))
                            datoveSlozkyCompS.vs = dataFelemntu["10221"].First();
                        else
                            reseni_chyb.Add("Není vyplněn povinný údaj 10221");
                        employee.comp = datoveSlozkyCompS;

                        RegZec2025 rz25S = new RegZec2025();

                        var poleChyb25S = rz25S.PopisChybRegzec(id, reseni_chyb);

                        if (!string.IsNullOrEmpty(poleChyb25S))
                        {
                            if (string.IsNullOrEmpty(err))
                            {
                                err += poleChyb25S;
                            }
                            else
                            {
                                err += "\r\n" + poleChyb25S;
                            }
                            if (last == false)
                            {
                                err += "\r\n";
                            }
                        }

                        allEmployees.Add(employee);
                        break;
                }


                x++;
            }

            // Employees are assigned even when errors occurred, but the object is serialized only
            // if err is still empty.
            prezec.employees = allEmployees.ToArray();

            if(string.IsNullOrEmpty(err))
            {
                XmlSerializer xs = new XmlSerializer(typeof(prezecType));
                using (MemoryStream ms = new MemoryStream())
                {
                    // Indented output with an XML declaration. The declared encoding follows the
                    // UTF-8 encoding set here.
                    XmlWriterSettings settings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),  // no BOM
                        OmitXmlDeclaration = false,           // <?xml version="1.0" encoding="utf-8"?>
                        Indent = true
                    };

                    using (XmlWriter writer = XmlWriter.Create(ms, settings))
                    {
                        xs.Serialize(writer, prezec);
                    }

                    // The bytes are decoded with the same UTF-8 encoding they were written in.
                    // Since no BOM was written, the string starts directly with the XML
                    // declaration.
                    strPrezec = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            else
            {
                // When any form reported errors, callers get an empty string and must read err for
                // the reasons.
                strPrezec = "";
            }


            return strPrezec;

        }

    }
}
