/*
 * Builds one-line, pipe-separated audit records and hands each one to ArchivZprac.ZapisAudit.
 * PrepareAuditRecord creates the common prefix from the record ID, action and entity. One overload
 * appends a caller-supplied message to that prefix. The other serializes an object with
 * DataContractSerializer and appends a direction label, then a "name: value" pair for each
 * top-level element of the resulting XML.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Text;
using ServiceUtils;

namespace BelnoTro
{
    /// <summary>Logování do auditu
    /// </summary>
    public class CoreAudit
    {
        #region Audit funkce

        /// <summary>Provede záznam o změně záznamu.
        /// </summary>
        private static void AuditRecord(object aObj, long aZaznamID, Action aAkce, Entity aEntita)
        {
            // Passes an empty direction, which the five-argument overload turns into the default
            // "Request".
            AuditRecord(aObj, aZaznamID, aAkce, aEntita, "");
        }

        /// <param name="aObj">Nová hodnota</param>
        /// <param name="aZaznamID">ID rekordu - Porovnej</param>
        /// <param name="aAkce">Akce</param>
        /// <param name="aEntita">Aentita</param>
        private static void AuditRecord(object aObj, long aZaznamID, Action aAkce, Entity aEntita,
                                        string aSmer)
        {
            string smer = "Request";
            // IsNullOrEmpty means both a null and an empty direction keep "Request".
            if (!string.IsNullOrEmpty(aSmer))
            {
                smer = aSmer;
            }

            string logStr = "";

            // Serialize
            DataContractSerializer dcSerializer = new DataContractSerializer(aObj.GetType());
            StringBuilder stringBuilder = new StringBuilder();
            // Disposing the writer flushes it into stringBuilder, so ToString below sees the
            // complete XML document.
            using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder))
            {
                dcSerializer.WriteObject(xmlWriter, aObj);
            }

            string sObj = stringBuilder.ToString();
            logStr = PrepareAuditRecord(aZaznamID, aAkce, aEntita);
            logStr += smer + " | ";

            // Only direct children of the root are walked, and Value concatenates all nested text.
            // For example, <X><A>1</A><B><C>x</C></B></X> gives "A: 1 | B: x | ".
            foreach (var item in XElement.Parse(sObj).Elements())
            {
                string name = item.Name.LocalName.ToString();
                logStr += name + ": ";

                string val = item.Value.ToString();
                logStr += val + " | ";
            }

            ArchivZprac.ZapisAudit(logStr);
        }


        /// <summary>Audit funkce
        /// </summary>
        private static void AuditRecord(string aLogMess, long aZaznamID, Action aAkce, Entity aEntita)
        {
            ArchivZprac.ZapisAudit(PrepareAuditRecord(aZaznamID, aAkce, aEntita) + aLogMess);
        }


        /// <summary>Audit funkce
        /// </summary>
        private static string PrepareAuditRecord(long aZaznamID, Action aAkce, Entity aEntita)
        {
            // Every record starts with "ID: <id> | NORVANOR.Core | <action> | Ent: <entity> | ",
            // e.g. "ID: 5 | NORVANOR.Core | ...".
            string aLogMess = "ID: " + aZaznamID.ToString() + " | NORVANOR.Core | ";

            // Every record prefix ends with " | ", so text appended by the callers needs no
            // leading separator.
            aLogMess = aLogMess + aAkce.ToString() + " | Ent: " + aEntita.ToString() + " | ";
            return aLogMess;
        }

        #endregion
    }
}
