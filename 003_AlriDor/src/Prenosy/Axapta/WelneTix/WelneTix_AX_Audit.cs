/*
 * Writes an XML audit log for a run. Each instance fixes one timestamped file name, and every
 * WriteAudit call stamps the message with a DateTime attribute, reloads the whole file, appends
 * the entry and saves it again. RequestData entries are grouped under a single Data element, other
 * types go straight under the root, and ObjectToXML turns an object into an XElement for logging.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace AlriDor.Prenosy.Axapta.WelneTix 
{
    public class WelneTix_AX_Audit
    {
        
        private string _LogPath = string.Empty;
        private string _FileName = string.Empty;

        /// <summary>
        /// The name is "KS_AX_" plus a 14-digit local timestamp and ".xml", so instances created
        /// within the same second share one file. The path is not checked until the first write.
        /// </summary>
        public WelneTix_AX_Audit(string aLogPath)
        {
            _LogPath = aLogPath;
            _FileName = "KS_AX_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
        }

        /// <summary>
        /// Names the element after the message type, so that string must be a valid XML name.
        /// </summary>
        private XElement _PrepareAudit(string aText, string aMessageType)
        {
            string rDatetime = DateTime.Now.ToString("d.M.yyyy HH:mm:ss");
            XElement xmlMessage = new XElement(aMessageType, aText);
            xmlMessage.Add(new XAttribute("DateTime", rDatetime));
            return xmlMessage;
        }

        /// <summary>
        /// For RequestData the attribute is added to the caller's element itself, so logging the
        /// same element twice throws on the duplicate DateTime attribute. Other types are wrapped
        /// in an element named after the enum value.
        /// </summary>
        private XElement _PrepareAudit(XElement aElement, LogMessageType aMessageType)
        {
            string rDatetime = DateTime.Now.ToString("d.M.yyyy HH:mm:ss");
            if (aMessageType == LogMessageType.RequestData)
            {
                aElement.Add(new XAttribute("DateTime", rDatetime));
                return aElement;
            }
            else
            {
                XElement xmlMessage = new XElement(aMessageType.ToString(), aElement);
                xmlMessage.Add(new XAttribute("DateTime", rDatetime));
                return xmlMessage;
            }

        }

        /// <summary>
        /// Throws when no log directory is set. Otherwise it creates the file with an empty root on
        /// first use and loads the whole document.
        /// </summary>
        private void _WriteAuditXML(XElement aXML, LogMessageType aMessageType)
        {
            if (string.IsNullOrWhiteSpace(_LogPath))
            {
                throw new Exception("Není zadána cesta do adresáře s logy.");
            }
            string rFullPath = string.Empty;
            rFullPath = Path.Combine(_LogPath, _FileName);

            if (!File.Exists(rFullPath))
            {
                //Create new xml document file with root element and save
                try
                {
                    XElement xmlFile = new XElement("KS_AX_Employee");
                    xmlFile.Save(rFullPath);
                }
                catch
                {
                    throw;
                }
            }
            XElement loadedData = XElement.Load(rFullPath);
            // The Data container is created on the first RequestData entry and reused after that.
            if (aMessageType == LogMessageType.RequestData)
            {
                XElement rData = loadedData.Element("Data");
                if (rData == null)
                {
                    loadedData.Add(new XElement("Data", aXML));
                }
                else 
                {
                    rData.Add(aXML);
                }
            }
            else
            {
                loadedData.Add(aXML);
            }
            // The whole document is rewritten on each entry, so write time grows with the file
            // size.
            loadedData.Save(rFullPath); 
        }
        public XElement ObjectToXML(Object aObj)
        {
            // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
            // and xsd declarations to the root.
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
            xmlNamespaces.Add("", "");
            string rXML = string.Empty;
            XmlSerializer xmlSerializer = new XmlSerializer(aObj.GetType());
            StringWriter txtW = new StringWriter();

            using (XmlWriter xmlWriter = XmlWriter.Create(txtW))
            {
                xmlSerializer.Serialize(xmlWriter, aObj, xmlNamespaces);
                // The flush pushes buffered output into the StringWriter before it is read, so the
                // parsed string is complete.
                xmlWriter.Flush();
                rXML = txtW.ToString();
            }
            return XElement.Parse(rXML);
        }

        public void WriteAudit(string aMessage, LogMessageType aMessageType)
        {
            XElement xml = this._PrepareAudit(aMessage, aMessageType.ToString());
            this._WriteAuditXML(xml, aMessageType);
        }
        public void WriteAudit(XElement aMessage, LogMessageType aMessageType)
        {
            XElement xml = this._PrepareAudit(aMessage, aMessageType);
            this._WriteAuditXML(xml, aMessageType);
        }
    }
}
