using System;
using System.Collections.Generic;
using System.ServiceModel;
using SapMirotra.SI_zam_orgstruService;

namespace AlriDor.Prenosy.SAP.Mirotra
{
    public class MirotraSAP_WS
    {
        private string _Endpoint;
        private string _UserName;
        private string _Password;
        /// <summary>
        /// Static, so the count spans every MirotraSAP_WS instance in the process, including the
        /// new one created for each change-log entry.
        /// </summary>
        private static long _Count;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aEndpoint">Adresa WS</param>
        /// <param name="aUserName">Uživatelské jméno</param>
        /// <param name="aPassword">Heslo</param>
        public MirotraSAP_WS(string aEndpoint, string aUserName, string aPassword)
        {
            _Endpoint = aEndpoint;
            _UserName = aUserName;
            _Password = aPassword;
        }

        /// <summary>
        /// Odešle data na webovou službu SAP.
        /// </summary>
        public void SAPImport(HRMD_A07E1PLOGI aData)
        {
            // A record with null E1PITYP is neither sent nor counted. A record with an empty array
            // is sent and counted.
            if (aData.E1PITYP == null)
            {
                return;
            }

            BasicHttpBinding FBSbinding = new BasicHttpBinding();
            // TransportCredentialOnly sends the Basic credentials over plain HTTP without message
            // security, so the endpoint address decides whether the traffic is encrypted.
            FBSbinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
            FBSbinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            EndpointAddress FBSEndpointAddress = new EndpointAddress(this._Endpoint);
            // A new client and channel are created for every record, so each record travels in its
            // own call holding a single HRMD_A07E1PLOGI.
            SI_zam_orgstruClient webClient = new SI_zam_orgstruClient(FBSbinding, FBSEndpointAddress);

            webClient.ClientCredentials.UserName.UserName = this._UserName;
            webClient.ClientCredentials.UserName.Password = this._Password;

            try
            {
                List<HRMD_A07E1PLOGI> data = new List<HRMD_A07E1PLOGI>();
                data.Add(aData);
                webClient.SI_zam_orgstruAsync(data.ToArray());

                webClient.Close();
                // The count increases only after Close returns without an exception.
                _Count = _Count + 1;
            }
            catch
            {
                // Abort is used on failure because Close on a faulted channel throws again. The
                // original exception is then rethrown to the caller.
                webClient.Abort();
                throw;
            }
        }

        /// <summary>
        /// Získej počet odeslaných dat (webová služba SAP).
        /// </summary>
        public static Int64 GetSendDataCount()
        {
            return _Count;
        }

        /// <summary>
        /// Reset počtu odeslaných dat (webová služba SAP).
        /// </summary>
        public static void ResetSendDataCount()
        {
            _Count = 0;
        }

        

        #region Logování

        /// <summary>
        /// Převede objekt do Xml.
        /// </summary>
        /// <param name="aObj">Objekt, který se převádí.</param>
        /// <returns>Objekt jako Xml.</returns>
        private System.Xml.Linq.XElement ObjectToXML(object aObj)
        {
            System.Xml.Serialization.XmlSerializerNamespaces xmlNamespaces = new System.Xml.Serialization.XmlSerializerNamespaces();
            // The empty prefix and namespace stop the serializer from writing xmlns attributes on
            // the logged element.
            xmlNamespaces.Add("", "");
            string xmlString = string.Empty;
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(aObj.GetType());
            using (var stringWriter = new System.IO.StringWriter())
            {
                using (var writer = System.Xml.XmlWriter.Create(stringWriter))
                {
                    xmlSerializer.Serialize(writer, aObj, xmlNamespaces);
                    // The string is read while the writer is still open. Any output the writer has
                    // not yet flushed to the StringWriter would be missing from it.
                    xmlString = stringWriter.ToString();
                }
            }

            return System.Xml.Linq.XElement.Parse(xmlString);
        }

        /// <summary>
        /// Založí soubor XML nebo jej aktualizuje.
        /// </summary>
        /// <param name="aObj">Objekt který se převádí.</param>
        /// <param name="aLogFile">Soubor, kde z evádět XML.</param>
        private void _WriteLog(object aObj, string aLogFile)
        {
            System.Xml.Linq.XElement objXML = this.ObjectToXML(aObj);

            // The path is checked only after the object has been serialised, so a serialisation
            // error surfaces before a missing path does.
            if (string.IsNullOrWhiteSpace(aLogFile))
            {
                throw new Exception("Není zadána cesta do adresáře s logy.");
            }

            string logFile = string.Empty;
            logFile = aLogFile;
            if (!System.IO.File.Exists(logFile))
            {
                try
                {
                    // A new log file starts with an empty SAP_Mirotra root, and each entry is
                    // appended under it.
                    System.Xml.Linq.XElement xmlLog = new System.Xml.Linq.XElement("SAP_Mirotra");
                    xmlLog.Save(logFile);
                }
                catch
                {
                    throw;
                }
            }

            // The whole file is loaded and rewritten on every call, so the cost of each write
            // grows with the size of the log.
            System.Xml.Linq.XElement x = System.Xml.Linq.XElement.Load(logFile);
            x.Add(objXML);
            x.Save(logFile);
        }

        #endregion
    }
}
