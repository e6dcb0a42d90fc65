/*
 * Fills an embedded XFA PDF form with data taken from an XDP document and returns the saved PDF
 * bytes. LoadDataFromXdp validates its arguments and opens the form template from an embedded
 * resource. It then gets the datasets packet from ExtractXfaDatasetsFromXdp, imports it with
 * Syncfusion and saves the result to memory. Any exception becomes the error out value with a null
 * result, and a loaded document is closed on every path.
 */
using AlriDor.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Syncfusion.Pdf.Xfa;

namespace AlriDor.Dokument
{
    public class PdfXfaForms
    {
        /// <summary>
        /// Načte data z XDP souboru a vloží je do XFA formuláře.
        /// </summary>
        /// <param name="formName">Název formuláře (relativní cesta k embedded resource v AlriDor.Resources.PdfXfaForms)</param>
        /// <param name="xdpFile">XDP soubor obsahující data pro formulář</param>
        /// <param name="error">Chybová zpráva v případě chyby</param>
        /// <returns>Byte array vyplněného formuláře, nebo null v případě chyby</returns>
        public static byte[]? LoadDataFromXdp(string formName, byte[] xdpFile, out string? error)
        {
            // The catch path overwrites error and forces result back to null.
            error = null;
            byte[]? result = null;
            // Declared outside the try so that the finally block can close it even when the import
            // or save throws.
            PdfLoadedXfaDocument? doc = null;
            try
            {
                // Argument errors are thrown inside the try, so the caller receives them as error
                // text rather than as exceptions.
                if (string.IsNullOrWhiteSpace(formName))
                {
                    throw new ArgumentException("Není zadán název PDF formuláře.", nameof(formName));
                }

                if (xdpFile is null || xdpFile.Length == 0)
                {
                    throw new ArgumentException("XDP data jsou prázdná.", nameof(xdpFile));
                }

#pragma warning disable CA1416 // Tato metoda není kompatibilní s platformou
                // formName is appended to a fixed resource prefix to form the embedded resource
                // name.
                using (var stream = AlriDor.Funkce.EmbeddedFile.GetStream($"AlriDor.Resources.PdfXfaForms.{formName}", null))
                {
                    // The datasets stream is built before the template is loaded, so an XDP
                    // without datasets fails before the PDF is parsed.
                    using (var datasetsStream = ExtractXfaDatasetsFromXdp(xdpFile))
                    {
                        using (var outStream = new MemoryStream())
                        {
                            doc = new PdfLoadedXfaDocument(stream);
                            // Only the datasets packet is imported; any other packets in the XDP
                            // are not used.
                            doc.XfaForm.ImportXfaData(datasetsStream);
                            doc.Save(outStream);
                            result = outStream.ToArray();
                        }
                    }
                }
#pragma warning restore CA1416

            }
            catch (Exception ex)
            {
                // The messages that GetMessages returns for the exception are joined with commas
                // into one error string.
                error = string.Join(", ", ex.GetMessages());
                result = null;
            }
            finally
            {
                if (doc is not null)
                {
                    doc.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the XDP as XML and returns a new stream, positioned at its start, holding only
        /// the datasets element as UTF-8 without a BOM or XML declaration. The caller owns the
        /// stream and disposes it.
        /// </summary>
        private static MemoryStream ExtractXfaDatasetsFromXdp(byte[] xdpFile)
        {
            XDocument xdpDoc;
            using (var ms = new MemoryStream(xdpFile))
            {
                // DTDs are prohibited, so an XDP containing a DOCTYPE throws. Comments, processing
                // instructions and whitespace are kept so the extracted data matches the source.
                using (var reader = XmlReader.Create(ms, new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    IgnoreComments = false,
                    IgnoreProcessingInstructions = false,
                    IgnoreWhitespace = false
                }))
                {
                    xdpDoc = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
                }
            }

            XNamespace xfaNs = "http://www.xfa.org/schema/xfa-data/1.0/";
            // The namespaced lookup runs first; if it finds nothing, the first element named
            // datasets in any namespace is accepted, in document order.
            var datasetsElement = xdpDoc.Descendants(xfaNs + "datasets").FirstOrDefault();
            if (datasetsElement is null)
            {
                datasetsElement = xdpDoc.Descendants().FirstOrDefault(e => e.Name.LocalName == "datasets");
            }

            if (datasetsElement is null)
            {
                throw new InvalidOperationException("XDP soubor neobsahuje element xfa:datasets.");
            }

            // Not disposed here; CloseOutput = false keeps it open after the writer is disposed so
            // it can be returned.
            var memoryStream = new MemoryStream();
            var writerSettings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = false,
                OmitXmlDeclaration = true,
                CloseOutput = false
            };

            using (var xmlWriter = XmlWriter.Create(memoryStream, writerSettings))
            {
                datasetsElement.Save(xmlWriter);
            }

            // Rewinds so the importer reads from the beginning.
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
