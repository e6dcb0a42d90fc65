/*
 * Validates employer XML submissions against XSD schemas embedded under the
 * AlriDor.Resources.Xsd.Pojistovny resource namespace. ValidateXml picks a validator from the root
 * element name. The two-argument methods validate against one schema and copy the error list into
 * an array. The three-argument overloads call them and can optionally ignore warnings.
 */
using AlriDor.CSSZKomunikace.Helpers;
using AlriDor.CSSZKomunikace.Submissions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;

namespace AlriDor.Obecne
{
    public class XmlHandler
    {
        public bool validateHOZXml(string xml, out string[] err)
        {
            List<string> errors = new List<string>();
            bool xsd = XsdSchemaLoader.LoadEmbeddedSchemaSet("hromadneOznameniZamestnavatele.xsd", "AlriDor.Resources.Xsd.Pojistovny").Validate(xml, out errors);
            err = errors.ToArray();
            return xsd;
        }

        public bool validateHOZXml(string xml, bool varovaniFiltr, out string[] err)
        {
            var validated = validateHOZXml(xml, out err);
            if (validated) return true;
            if (!validated)
            {
                if (varovaniFiltr)
                {
                    // Messages containing "Varování" count as warnings; e.g. errors {"Varování:
                    // x"} filter to an empty array, so the document is accepted. Without the
                    // filter, any message makes the result false and err keeps the full list.
                    err = err.Where(error => !error.Contains("Varování")).ToArray();
                    if (err.Length == 0) return true;
                    return false;
                }
            }
            return false;
        }

        public bool validatePPZXml(string xml, out string[] err)
        {
            List<string> errors = new List<string>();
            bool xsd = XsdSchemaLoader.LoadEmbeddedSchemaSet("prehledPlatbyZamestnavatel.xsd", "AlriDor.Resources.Xsd.Pojistovny").Validate(xml, out errors);
            err = errors.ToArray();
            return xsd;
        }

        public bool validatePPZXml(string xml, bool varovaniFiltr, out string[] err)
        {
            var validated = validatePPZXml(xml, out err);
            if (validated) return true;
            if (!validated)
            {
                if (varovaniFiltr)
                {
                    // Same warning filter as the HOZ overload: the result is true only when every
                    // reported message was a warning.
                    err = err.Where(error => !error.Contains("Varování")).ToArray();
                    if (err.Length == 0) return true;
                    return false;
                }
            }
            return false;
        }

        public bool ValidateXml(string xml, bool varovaniFiltr, out string[] err)
        {
            if (xml.Length > 0 && xml[0] == 65279) // 65279 UTF BOM
                xml = xml.TrimStart('\uFEFF'); // Removes UTF BOM chars
            // XDocument.Parse throws on malformed input; LocalName drops the namespace, so only
            // the bare root name selects the schema.
            string xsdName = XDocument.Parse(xml).Root.Name.LocalName;
            
            JmhzForm jmhz = new JmhzForm();
            // Checks run in order with lowercase substring matching, so the first fragment found
            // decides the validator; a root name matching none throws.
            if (xsdName.ToLower().Contains("hromadneoznamenizamestnavatele")) return validateHOZXml(xml, varovaniFiltr, out err);
            else if (xsdName.ToLower().Contains("prehledplatbyzamestnavatele")) return validatePPZXml(xml, varovaniFiltr, out err);
            else if (xsdName.ToLower().Contains("jmhz")) return jmhz.validateJmhzPodani(xml, varovaniFiltr, out err);
            else if (xsdName.ToLower().Contains("jmhztypeformularosoby")) return jmhz.validateJmhzForm(xml, varovaniFiltr, out err);
            else throw new Exception("Nebylo nalezeno xsd schéma pro přiložené xml.");
        }


    }
}
