namespace AlriDor.PriveNor
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Zajišťuje zpracování auditu
    /// </summary>
    public class Audit
    {
        private string ID { get; set; }
        private APIType _APIType;
        private OperationType _operationType;
        private string _userName = string.Empty;
        private string _itemGroup;
        private string _fileName = string.Empty;
        private DateTime _dateTime;
        private string _logDirectoryPath;

        /// <summary>
        /// One instance writes to one file: the name is the API type plus the day of aDateTime,
        /// e.g. CyviLor on 5 March 2024 gives "CyviLor_20240305.xml", so all audits of one API
        /// and day go into a single file.
        /// </summary>
        public Audit(string aUserName, string aItemGroup, DateTime aDateTime, APIType aAPIType, OperationType aOperationType, string aLogDirectoryPath)
        {
            _userName = aUserName;
            this._dateTime = aDateTime;
            this._fileName = aAPIType.ToString() + "_" + this._dateTime.ToString("yyyyMMdd") + ".xml";
            this._APIType = aAPIType;
            this._operationType = aOperationType;
            this._logDirectoryPath = aLogDirectoryPath;
            _itemGroup = aItemGroup;
        }

        /// <summary>
        /// Připravuje detail auditu 
        /// </summary>
        private XElement _PrepareAudit(string aParams, string aListReports, string aResult)
        {
            // The three string arguments are accepted but not written; Params, ListReports and
            // CyviLorResult are always empty elements.
            XElement request = new XElement("Request");
            request.Add(new XAttribute("OperationType", _operationType));
            request.Add(new XAttribute("ItemGroup", _itemGroup));
            request.Add(new XAttribute("UserName", _userName));
            // Only the date is recorded, not the time of day.
            request.Add(new XAttribute("DateTime", _dateTime.ToString("yyyy-MM-dd")));
            request.Add(new XElement("Params", ""));
            request.Add(new XElement("ListReports", ""));
            request.Add(new XElement("CyviLorResult", ""));
            return request;
        }

        /// <summary>
        /// Zapisuje detail auditu 
        /// </summary>
        private void _WriteAudit(XElement aXML)
        {
            // With no log directory configured, auditing is silently skipped.
            if (string.IsNullOrEmpty(_logDirectoryPath))
            {
                return;
            }
            string destinationPath = "";
            destinationPath = Path.Combine(_logDirectoryPath, _fileName);

            // The first write of the day creates an empty root element named after the API type,
            // so the load below always finds a document.
            if (!File.Exists(destinationPath))
            {
                try
                {
                    XElement xmlroot = new XElement(_APIType.ToString());
                    xmlroot.Save(destinationPath);
                }
                catch
                {
                    throw;
                }
            }

            // The whole file is loaded, appended to and saved on each call, so cost grows with the
            // day's entries and concurrent writers can overwrite each other's additions.
            XElement xElement = XElement.Load(destinationPath);
            xElement.Add(aXML);
            xElement.Save(destinationPath);
        }

        /// <summary>
        /// Zápis detailů auditu
        /// </summary>
        public void WriteAudit(string aParams, string aListReports, string aResult)
        {
            var auditData = _PrepareAudit(aParams, aListReports, aResult);
            _WriteAudit(auditData);
        }
    }
}
