/*
 * Writes timestamped audit lines to one log file, whose folder and format come from appSettings
 * read once in the static constructor. Each public entry point builds a single line, usually
 * starting "ID: <record> | <kind> | ", and passes it to ZapisAudit. Objects given to AuditRecord
 * are serialized with DataContractSerializer. They are then written as compact XML when logType is
 * "xml"; for any other logType they are flattened into "name: value | " pairs by XMLToAuditString.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Text;
using System.Configuration;
using System.Runtime.Serialization;
using System.IO;

namespace ServiceUtils
{
    /// <summary>
    /// Zapisuje audit zaznamu do logu - hlavne pro detailni vystup z exportu a importu
    /// </summary>
    public class MiroRix
    {
        static string _logPath;
        //typ logu - xml nebo string
        static string _logType;

        static MiroRix()
        {
            _logPath = "";
            _logType = "";
            // A missing key yields null. A null path concatenates as an empty string, so the log
            // then lands in MiroRix.log in the current directory, and a null logType selects the
            // flattened format.
            _logPath = ConfigurationManager.AppSettings["logPath"];
            _logType = ConfigurationManager.AppSettings["logType"];
        }
        
        public static void InnerAudit(long aIDzaznamu, object aPolozka, object aHodnota)
        {
            // Both arguments must be non-null. With item "Stav" and value 5 the message becomes
            // "Stav = 5"; an item whose text is empty leaves just "5".
            string mess = aPolozka.ToString();
            if (mess.Length > 0)
                mess = aPolozka + " = " + aHodnota.ToString();
            else
                mess = aHodnota.ToString();
            InnerAudit(aIDzaznamu, mess);
        }

        public static void InnerAudit(long aIDzaznamu, object aHodnota)
        {
            // For record 7 and "Stav = 5" this writes "ID: 7 | InnerLog | Stav = 5 | " after the
            // timestamp.
            ZapisAudit("ID: " + aIDzaznamu.ToString() + " | InnerLog | " + aHodnota.ToString() + " | ");
        }

        /// <summary>
        /// Opens, appends and closes the file on every call; the file is logPath plus "MiroRix.log"
        /// directly concatenated, so logPath needs its trailing separator. Concurrent writers can
        /// collide on the open file.
        /// </summary>
        public static void ZapisAudit(string mess)
        {
            // The timestamp uses the current culture's default date and time format.
            string logMess = System.DateTime.Now.ToString() + " | " + mess;
            StreamWriter sw = new StreamWriter(_logPath + "MiroRix.log", true);
            sw.WriteLine(logMess);
            sw.Close();
        }

        public static void ZapisAuditDbarch(long aZaznamID, ExportOsCislo aData, string aZpracovano, string aPozn)
        {
            ZapisAudit(PrepareAuditRecordDbarch(aZaznamID, aData, aZpracovano, aPozn));
        }

        private static string PrepareAuditRecordDbarch(long aZaznamID, ExportOsCislo aData, string aZpracovano, string aPozn)
        {
            // Reads Stav, Tabulka, Podminka and the Polozky column name with its old and new
            // values, so a null Polozky throws before anything is written.
            return "ID: " + aZaznamID.ToString() + " | dbarch | " + 
                   aData.Stav.ToString() + " | Tab: " + aData.Tabulka + " | " + 
                   aData.Polozky.Sloupec + "_Old: " + aData.Polozky.Stare + " | " + aData.Polozky.Sloupec + "_New: " + aData.Polozky.Nove + " | " +
                   aData.Podminka + " | Zpracovano: " + aZpracovano + " | " + aPozn + " | ";
        }
        
        private static string PrepareAuditRecord(long aZaznamID, string aAkce, string aEntita)
        {
            string mess = "ID: " + aZaznamID.ToString() + " | Request | ";
            mess += aAkce + " | Ent: " + aEntita + " | ";
            return mess;
        }

        private static string GetAuditRecord(object aObj)
        {
            string mess = "";
            // Serializes the object here and, in xml mode, a second time below; el is used only by
            // the flattened branch.
            XElement el = MiroRix.ObjectToXML(aObj);
            if (_logType == "xml") 
            {
                mess = ObjectToXML(aObj, true);
            }
            else
            {
                mess = XMLToAuditString(el);
            }
            return mess;
        }

        public static void AuditRecord(string aLogMess, long aZaznamID, string aAkce, string aEntita)
        {
            ZapisAudit(PrepareAuditRecord(aZaznamID, aAkce, aEntita) + aLogMess);
        }

        public static void AuditRecord(object aObj, long aZaznamID, string aAkce, string aEntita)
        {
            ZapisAudit(PrepareAuditRecord(aZaznamID, aAkce, aEntita) + GetAuditRecord(aObj));
        }

        private static string XMLToAuditString(XElement aElement)
        {
            string mess = "";
            // Walks child elements only, so the root element's own name and all attributes are
            // left out. For <r><a>1</a><b><c>x</c></b></r> the result is "a: 1 | b | c: x | ".
            foreach (XElement xnode in aElement.Elements())
            {
                string nodeName = xnode.Name.LocalName.ToString();
                mess += nodeName;
                if (xnode.HasElements)
                {
                    mess += " | ";
                    mess += XMLToAuditString(xnode);
                }
                else
                {
                    string nodeMess = ": " + xnode.Value.ToString().Trim();
                    mess += nodeMess;
                    mess += " | ";
                }
            }

            return mess;
        }

        public static string ObjectToXML(object aObj, bool aDisableFormating)
        {
            string xml = "";
            XElement xel = ObjectToXML(aObj);
            if (aDisableFormating)
                xml = xel.ToString(SaveOptions.DisableFormatting);
            else
                xml = xel.ToString(SaveOptions.None);
            return xml;
        }

        public static XElement ObjectToXML(object aObj)
        {
            return XElement.Parse(SerializeObjectToXMLString(aObj));
        }

        private static string SerializeObjectToXMLString(object aObj)
        {
            // aObj must be non-null and of a type DataContractSerializer can handle, or this
            // throws.
            DataContractSerializer props = new DataContractSerializer(aObj.GetType());
            StringBuilder sb = new StringBuilder();
            // Disposing the writer flushes it into sb, so the string is read only after the using
            // block ends.
            using (XmlWriter xmlwriter = XmlWriter.Create(sb))
            {
                props.WriteObject(xmlwriter, aObj);
            }
            return sb.ToString();
        }

    }
}
