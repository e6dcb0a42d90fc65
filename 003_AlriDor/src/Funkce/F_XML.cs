/*
 * Validates XML against an XSD schema, given either file paths or text readers, and turns XML into
 * a string or a typed object. Validation reads the whole document through a schema-validating
 * reader and treats any exception as a failure.
 */
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlriDor.Funkce
{
    public class F_XML
    {

        /// <summary>
        /// Holds the result of the last path-based validation; each call overwrites it before
        /// returning it.
        /// </summary>
        private static bool _isValied;

        /// <summary>
        /// Funkce pro zjištění validity XML dokumentu vůči dodanému *.XSD schema;
        /// </summary>
        /// <param name="xmlPath">Cesta k souboru dokumentu</param>
        /// <param name="XsdPath">Cesta ke schematu</param>
        /// <returns></returns>
        public static bool ValidateXml(string xmlPath, string XsdPath)
        {
            // With ValidationType.Schema and no validation event handler, the first schema error
            // is thrown. So false covers malformed XML, missing files and schema violations alike.
            try
            {
                XmlReader xsdReader = new XmlTextReader(XsdPath);
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(null, xsdReader);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(schemaSet);
                settings.ValidationType = ValidationType.Schema;

                // Read XML from file
                XmlReader xmlReader = XmlTextReader.Create(new XmlTextReader(xmlPath) { XmlResolver = null }, settings);
                while (xmlReader.Read()) { }
                xmlReader.Close();
                _isValied = true;
            }
            catch (System.Exception ex)
            {
                string ss = ex.Message;
                _isValied = false;
            }

            return _isValied;
        }
        /// <summary>
        /// Funkce pro zjištění validity XML dokumentu vůči dodanému *.XSD schema;
        /// </summary>
        /// <param name="xmlRead">Čtečka dokumentu</param>
        /// <param name="xsdRead">Čtečka schematu</param>
        /// <returns></returns>
        public static string ValidateXml(TextReader xmlRead, TextReader xsdRead)
        {
            // Returns an empty string on success or the first error message on failure. xmlRead is
            // closed here, while xsdRead stays open for the caller.
            string vstup = "";
            try
            {
                XmlReader xsdReader = new XmlTextReader(xsdRead);
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(null, xsdReader);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(schemaSet);
                settings.ValidationType = ValidationType.Schema;

                // Read XML
                XmlReader xmlReader = XmlTextReader.Create(new XmlTextReader(xmlRead) { XmlResolver = null }, settings);
                while (xmlReader.Read()) { }
            }
            catch (System.Exception ex)
            {
                vstup = ex.Message;
            }
            finally
            {
                xmlRead.Close();
            }
            return vstup;
        }

        /// <summary>
        /// Metoda vraci XML tabulku v textu
        /// </summary>
        /// <param name="pathFile">cesta k souboru</param>
        /// <returns></returns>
        public static string GetXmlString(string pathFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(pathFile);

            StringWriter sw = new StringWriter();
            // The writer keeps its default unindented formatting, so the text mirrors the loaded
            // document's nodes.
            XmlTextWriter writer = new XmlTextWriter(sw);

            document.WriteTo(writer);

            string result = sw.ToString();
            return result;
        }

        public static T DeserializeFromXml<T>(string xml)
        {
            // Throws InvalidOperationException when the text does not match the shape of T.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader reader = new StringReader(xml))
            {
                return (T)ser.Deserialize(reader);
            }
        }
    }
}
