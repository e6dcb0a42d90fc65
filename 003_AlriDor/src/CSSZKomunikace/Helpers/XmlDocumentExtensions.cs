/*
 * Adds helpers for XmlDocument. One fills a document from one of two built-in envelope strings
 * chosen by template name. One reformats an XML string with four-space indentation, and one
 * converts an XmlDocument to an XDocument. FormattedXml and LoadFromTemplate both overwrite the
 * content of the document they are called on, so a caller should pass a document it does not need
 * to keep.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace AlriDor.CSSZKomunikace.Helpers
{
    public static class XmlDocumentExtensions
    {
        /// <summary>
        /// When no argument is given, returns the source file path that the compiler supplies at
        /// the call site through CallerFilePath.
        /// </summary>
        private static string GetThisFilePath([CallerFilePath] string path = null)
        {
            return path;
        }


        /// <summary>
        /// Template names are compared exactly, and setting InnerXml replaces any content already
        /// in x.
        /// </summary>
        internal static XmlDocument LoadFromTemplate(this XmlDocument x, string templateName)
        {
            string srtCssz = @"<Message xmlns=""http://www.cssz.cz/XMLSchema/envelope"" version=""1.2"" eType=""""><Header><Signature xmlns:dt=""urn:schemas-microsoft-com:datatypes"" dt:dt=""bin.base64""></Signature><Vendor productName=""KS"" version=""1.0"" /></Header><Body xmlns:dt=""urn:schemas-microsoft-com:datatypes"" encrypted=""yes"" contentEncoding=""gzip"" dt:dt=""bin.base64""></Body></Message>";
            string srtGovTalk = @"<GovTalkMessage xmlns=""http://www.govtalk.gov.uk/CM/envelope""><EnvelopeVersion>2.0</EnvelopeVersion><Header><MessageDetails><Class>CSSZ_...</Class><Qualifier></Qualifier><Function></Function><CorrelationID></CorrelationID></MessageDetails><SenderDetails><IDAuthentication><SenderID>ID podavajiciho</SenderID><Authentication><Method>MD5</Method><Value>**********</Value></Authentication></IDAuthentication></SenderDetails></Header><GovTalkDetails><Keys><Key Type=""vars"">variabilni symbol</Key></Keys></GovTalkDetails><Body><Message version=""1.2"" eType=""RELDP|PRIHL|OSVC|ONZ|ELDP09|OSVC08|POSTP09|PVPOJ09|PVPOJ10|USRCERT"" xmlns=""http://www.cssz.cz/XMLSchema/envelope""><Header><Signature xmlns:dt=""urn:schemas-microsoft-com:datatypes"" dt:dt=""bin.base64""></Signature><Vendor productName=""Nazev aplikace"" version=""1.0""></Vendor></Header><Body encrypted=""yes"" contentEncoding=""gzip|raw"" xmlns:dt=""urn:schemas-microsoft-com:datatypes"" dt:dt=""bin.base64""></Body></Message></Body></GovTalkMessage>";

            if (templateName == "CSSZMessageTemplate.xml")
            {
                x.InnerXml = srtCssz;
            }
            else if (templateName == "GovTalkMessageTemplate.xml")
            {
                x.InnerXml = srtGovTalk;
            }
            else
            {
                // Only the local reference is cleared: the caller gets null back, but the document
                // it passed is left as it was.
                x = null;
            }

            return x;
        }

        internal static string FormattedXml(this XmlDocument doc, string xml)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true
            };

            // Any failure, including malformed input, yields an empty string instead of an
            // exception. Callers therefore cannot tell invalid XML apart from an empty result.
            try
            {
                doc.LoadXml(xml);
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    // A processing instruction that is the very first node is removed from doc
                    // before saving, so it does not appear in the formatted text.
                    if (doc.ChildNodes[0] is System.Xml.XmlProcessingInstruction)
                    {
                        doc.RemoveChild(doc.ChildNodes[0]);
                    }

                    doc.Save(writer);
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null input. The XmlNodeReader walks the existing DOM
        /// directly, so the conversion needs no intermediate XML string.
        /// </summary>
        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentNullException("xmlDocument");

            using (var nodeReader = new XmlNodeReader(xmlDocument))
            {
                return XDocument.Load(nodeReader, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
            }
        }
    }
}
