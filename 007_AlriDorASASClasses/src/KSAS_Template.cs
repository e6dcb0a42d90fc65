/*
 * Describes a serializable document template: its SQL or other data source, document format and
 * type, header, body and footer, recipient settings and attachments. Reading Data loads the table
 * on first use through _GetData, which picks SQL or a reflected ASServer type by DataSource and
 * TemplateType. Assigning DataSource drops the cached table, and assigning Data rewrites Variables
 * from the table's column names. Data and IsReport are excluded from XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace AlriDor.AS.ASClasses
{
    [System.Serializable]
    public class KSAS_Template
    {
        public int Code { get; set; }

        public string Name { get; set; }

        public string Sql { get; set; }

        private string _variables;

        private DataTable _data;

        private DataSourceType _dataSource;

        public DataSourceType DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                _dataSource = value;
                // Clearing the cache makes the next Data read load from the new source.
                _data = null;
            }
        }

        public string DocFormat { 
            get 
            { 
                return _docFormat; 
            }
            set
            {
                _docFormat = value;
            }
        }

        public string DocType { 
            get 
            { 
                return _docType; 
            }
            set
            {
                _docType = value;
            }
        }

        public string Header { get; set; }

        public string Body { get; set; }

        public string Footer { get; set; }

        public string Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                _variables = value;
            }
        }

        public bool ByEmail { get; set; }

        public bool Grouping { get; set; }

        public string RecipientsEmails { get; set; }

        public string RecipientsPersonalNumbers { get; set; }

        public int RecipientsRelationship { get; set; }

        public string RecipientsRelationshipValue { get; set; }

        public int? PersonalNumberIndex { get; set; }

        public int? ContractNumberIndex { get; set; }

        public int? ReferenceDateIndex { get; set; }

        [XmlIgnore]
        public bool IsReport
        {
            get
            {
                // True only when RecipientsRelationship is 0.
                return RecipientsRelationship == 0;
            }
        }

        public List<Attachment> AttachmentList { get; set; }

        [XmlIgnore]
        public DataTable Data { 
            get
            {
                // A null result is not cached, so when _GetData yields nothing every read of Data
                // runs it again.
                if (_data == null)
                {
                    _data = _GetData();
                }
                return _data;
            }
            set
            {
                _data = value;
                // Variables becomes the column names prefixed with @ and joined by commas, e.g.
                // columns Name and Date give "@Name,@Date"; a null table gives an empty string.
                _variables = string.Join(",",_GetColumnsVar(_data));
            }
        }

        public ETemplateType TemplateType { get; set; }

        public enum EDataSourceType
        {
            None,               // Není žádná
            Sql,                // Jazyk SQL
            Function,           // Funkce
            ProgramData,        // Data z programu
            ReportGenerator,    // Data z generátoru
            /// <summary>
            /// Aliases share values: NoSource equals None and DataTable equals ProgramData, so
            /// comparisons cannot tell the names apart.
            /// </summary>
            ZadnaData = None,   // Žádná data (the name the template engine uses)
            NoSource = None,
            DataTable = ProgramData
        }

    

        [Serializable]
        public class DataSourceType
        {
            public EDataSourceType Type { get; set; }

            public string Source { get; set; }
        }

        public enum ETemplateType
        {
            None,               // Není žádná
            UserNotification,   // Uživatelská notifikace
            ProgrammedTask,     // Naprogramovaná úloha
            /// <summary>
            /// Mail is the same value as ProgrammedTask.
            /// </summary>
            Mail = ProgrammedTask
        }

        [Serializable]
        public class Attachment
        {
            public string FileName { get; set; }

            public string Data { get; set; }
        }

        private DataTable _GetData()
        {
            DataTable res = null;
            // Without a DataSource object the Sql property is run.
            if (DataSource == null)
            {
                res = AlriDor.Data.SqlPrikaz.ExecuteCommand(Sql);
            } 
            else if (DataSource.Type == EDataSourceType.Sql)
            {
                // For an Sql source the query text comes from DataSource.Source, not from the Sql
                // property.
                res = AlriDor.Data.SqlPrikaz.ExecuteCommand(DataSource.Source, true);
            }
            else if (DataSource.Type == EDataSourceType.ProgramData)
            {
                // Program data is loaded only for ProgrammedTask templates; otherwise, and for
                // None, Function and ReportGenerator sources, the result stays null.
                if (TemplateType == ETemplateType.ProgrammedTask)
                {
                    // Source must name a type in the ASServer assembly that has a public
                    // parameterless constructor and a public GetData method taking no arguments
                    // and returning a DataTable.
                    Type myType = Assembly.Load("ASServer").GetType(DataSource.Source);
                    MethodInfo getData = myType.GetMethod("GetData");
                    object type = Activator.CreateInstance(myType);
                    res = (DataTable)getData.Invoke(type, null);
                }
            }
            return res;
        }

        private List<string> _GetColumnsVar(DataTable aData)
        {
            List<string> res = new List<string>();

            if (aData == null)
            {
                return res;
            }

            foreach (DataColumn column in aData.Columns)
            {
                res.Add("@" + column.ColumnName);
            }
            return res;
        }

        /// <summary>
        /// Defaults used until DocFormat and DocType are set.
        /// </summary>
        private string _docFormat = "XAML";
        private string _docType = "RadDocument";
    }
}
