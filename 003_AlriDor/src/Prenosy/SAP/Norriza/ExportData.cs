/*
 * Abstract base for the export groups: a subclass names its group and builds its table in GetData,
 * while the base holds the export time, an enable flag that defaults to true, and the file name
 * derived from both.
 */
using Syncfusion.Licensing;
using System;
using System.Data;

namespace AlriDor.Prenosy.SAP.Norriza
{
    public abstract class ExportData
    {
        public abstract string GroupName { get; }

        /// <summary>
        /// Set when the instance is created, so the file name timestamp stays fixed across reads
        /// until CasExportu is assigned.
        /// </summary>
        private DateTime _casExportu = DateTime.Now;
        private string _nazevSouboru = string.Empty;
        private bool _exportEnabled = true;
        private string _dateFormat = "dd.MM.yyyy";
        public bool ExportEnabled
        {
            get
            {
                return _exportEnabled;
            }
            set
            {
                _exportEnabled = value;
            }
        }
        /// <summary>
        /// Built on each read from GroupName and CasExportu, so changing CasExportu changes the
        /// name, e.g. AlriDor_SAP_OrgStru__20240131_143005.
        /// </summary>
        public string NazevSouboru { get { return "AlriDor_SAP_" + GroupName + "__" + CasExportu.ToString("yyyyMMdd_HHmmss"); } }
        public DateTime CasExportu 
        { 
            get
            {
                return _casExportu;
            }
            set
            {
                _casExportu = value;
            }
        }

        public abstract DataTable GetData();
    }
}
