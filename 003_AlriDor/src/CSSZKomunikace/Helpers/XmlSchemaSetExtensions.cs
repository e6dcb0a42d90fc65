/*
 * Validates XML given as a string, byte array, XDocument or XmlDocument against an XmlSchemaSet
 * and collects each problem as a readable message instead of throwing. Validate picks a private
 * routine by input type, and each routine adds every validation event to one shared list.
 * Exceptions from parsing or from the schema are also turned into single messages. The result is
 * true only when that list ends up empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace AlriDor.CSSZKomunikace.Helpers
{
    public static class XmlSchemaSetExtensions
    {
        /// <summary>
        /// Only a null schema set throws. Every other failure ends with false and at least one
        /// message in errors. Any reported warning also goes into errors and therefore makes the
        /// result false.
        /// </summary>
        public static bool Validate(this XmlSchemaSet schemas, object xml, out List<string> errors)
        {
            if (schemas == null)
                throw new ArgumentNullException(nameof(schemas));

            errors = new List<string>();

            if (xml == null)
            {
                errors.Add("XML vstup je null.");
                return false;
            }

            try
            {
                if (xml is string)
                {
                    ValidateXmlString((string)xml, schemas, errors);
                    return errors.Count == 0;
                }

                if (xml is byte[])
                {
                    ValidateXmlBytes((byte[])xml, schemas, errors);
                    return errors.Count == 0;
                }

                if (xml is XDocument)
                {
                    ValidateXDocument((XDocument)xml, schemas, errors);
                    return errors.Count == 0;
                }

                if (xml is XmlDocument)
                {
                    var doc = (XmlDocument)xml;

                    // XmlDocument input is converted first, so the caller's document is not
                    // annotated by the schema-info pass that ValidateXDocument requests.
                    ValidateXDocument((XmlDocumentExtensions.ToXDocument(doc)), schemas, errors);
                    return errors.Count == 0;
                }

                // An input of any other type, such as a Stream, adds one message and therefore
                // returns false.
                errors.Add("Nepodporovaný typ XML vstupu: " + xml.GetType().FullName);
                return errors.Count == 0;
            }
            catch (XmlException xmlEx)
            {
                // Reading stops with XmlException on malformed markup, and also on any DOCTYPE
                // because DTD processing is prohibited. Messages collected before that point stay
                // in the list.
                errors.Add("XML není správně sestavené: " + xmlEx.Message);
                return false;
            }
            catch (XmlSchemaException xsdEx)
            {
                errors.Add("Chyba XSD schematu: " + FormatSchemaException(xsdEx));
                return false;
            }
            catch (Exception ex)
            {
                errors.Add("Chyba při validaci XML: " + ex.Message);
                return false;
            }
        }

        private static void ValidateXmlString(string xml, XmlSchemaSet schemas, List<string> errors)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                errors.Add("XML string je prázdný.");
                return;
            }

            var settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemas;
            // Prohibit makes a document that contains a DOCTYPE fail with XmlException instead of
            // processing the DTD.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // Because a handler is attached, schema violations are reported here instead of being
            // thrown. Reading continues, so a single pass can collect several messages.
            settings.ValidationEventHandler += (sender, e) =>
            {
                errors.Add(FormatValidationError(e));
            };

            using (var stringReader = new StringReader(xml))
            using (var reader = XmlReader.Create(stringReader, settings))
            {
                while (reader.Read())
                {
                    // kontroluje celý dokument
                }
            }
        }

        private static void ValidateXDocument(XDocument document, XmlSchemaSet schemas, List<string> errors)
        {
            if (document == null)
            {
                errors.Add("XDocument je null.");
                return;
            }

            // The final argument true adds schema info to the nodes of the passed XDocument, so
            // validation changes a caller's XDocument.
            document.Validate(schemas, (sender, e) =>
            {
                errors.Add(FormatValidationError(e));
            }, true);
        }

        private static void ValidateXmlBytes(byte[] xmlBytes, XmlSchemaSet schemas,  List<string> errors)
        {
            // Null or zero-length input gets its own message, and no reader is created.
            if (xmlBytes == null || xmlBytes.Length == 0)
            {
                errors.Add("XML byte pole je prázdné.");
                return;
            }

            var settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemas;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += (sender, e) =>
            {
                errors.Add(FormatValidationError(e));
            };

            using (var stream = new MemoryStream(xmlBytes))
            using (var reader = XmlReader.Create(stream, settings))
            {
                while (reader.Read())
                {
                    // nutné pro kontrolu celého dokumentu
                }
            }
        }

        private static string FormatValidationError(ValidationEventArgs e)
        {
            if (e == null)
                return "Neznámá validační chyba.";

            // Any severity other than Warning is reported as an error.
            string severity = e.Severity == XmlSeverityType.Warning ? "Varování" : "Chyba";

            var ex = e.Exception;
            if (ex != null)
            {
                return string.Format(
                    "{0}: {1} Řádek: {2}, pozice: {3}.",
                    severity,
                    ex.Message,
                    ex.LineNumber,
                    ex.LinePosition);
            }

            // When the event carries no exception, only the event message is used, with no
            // position.
            return severity + ": " + e.Message;
        }

        /// <summary>
        /// Produces the same position suffix as FormatValidationError, but without a severity
        /// label.
        /// </summary>
        private static string FormatSchemaException(XmlSchemaException ex)
        {
            if (ex == null)
                return "Neznámá chyba XSD schematu.";

            return string.Format(
                "{0} Řádek: {1}, pozice: {2}.",
                ex.Message,
                ex.LineNumber,
                ex.LinePosition);
        }
    }
}
