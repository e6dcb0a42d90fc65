/*
 * Loads a user's row-permission settings from XML stored in the database and turns them into lists
 * of allowed records and into JSON filter conditions, and parses JSON search conditions into SQL
 * WHERE text. SearchConditionParser walks a JSON tree of condition objects and logical-operator
 * strings, building three parallel clause strings plus command parameters. When asked to, it
 * creates a RowPermissions for the same user, gets that user's item-group condition as JSON, and
 * parses it into the same result joined with AND. RowPermissions reads its settings lazily on
 * first access and fills all its permission lists together in one pass.
 */
namespace AlriDor.PriveNor {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Web;
    using System.Web;
    using System.Xml.Serialization;
    using System.Xml;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using AlriDor.Funkce;
    using AlriDor.Systemizace;
    using System.Xml.Linq;
    using System.Linq.Dynamic.Core;
    using System.Runtime.Serialization;
    using AlriDor.Data;

    /// <summary>
    /// Per-user permission holder in which every property loads lazily, so nothing touches the
    /// database until a property is first read, and the settings stay cached in _settings
    /// afterwards.
    /// </summary>
    public class RowPermissions {
        /// <summary>
        /// Only stores the inputs; all database reads happen later, on first property access.
        /// </summary>
        public RowPermissions(string aUserName, string aConnectorFor) {
            this._userName = aUserName;
            this._connectorFor = aConnectorFor;
        }

        /// <summary>
        /// A missing or empty XML record yields a default settings object with row permission off,
        /// while any stored XML is deserialized and switches it on, even if that XML holds no
        /// rules.
        /// </summary>
        public CyviLor_RowPermissionSettings Settings {
            get {
                if (this._settings == null) {
                    string xmlSetting = GetXmlSetting();
                    if (string.IsNullOrEmpty(xmlSetting)) {
                        this._settings = new CyviLor_RowPermissionSettings();
                        this._isRowPermission = false;
                    }
                    else {
                        this._settings = DeserializeFromXml<CyviLor_RowPermissionSettings>(xmlSetting);
                        this._isRowPermission = true;
                    }
                }

                return this._settings;
            }
        }

        public bool IsRowPermissionExist {
            get {
                // Reading any member of Settings forces the lazy load, which is what sets
                // _isRowPermission; without this read the flag would still hold its default false.
                _ = this.Settings.UserName;
                return this._isRowPermission;
            }
        }

        /// <summary>
        /// All five list properties share one loader: reading any of them while its field is null
        /// runs GetPermissions, which fills all five at once.
        /// </summary>
        public List<decimal> PersonalNumbers {
            get {
                if (this._personalNumbers == null) {
                    GetPermissions();
                }
                return this._personalNumbers;
            }
        }

        public List<string> Centers {
            get {
                if (this._centers == null) {
                    GetPermissions();
                }
                return this._centers;
            }
        }

        public List<int> CompanyID {
            get {
                if (this._companyID == null) {
                    GetPermissions();
                }
                return this._companyID;
            }
        }
        public List<int> JobsID {
            get {
                if (this._jobsId == null) {
                    GetPermissions();
                }
                return this._jobsId;
            }
        }
        public List<StrPracPom> Contracts {
            get {
                if (this._contracts == null) {
                    GetPermissions();
                }
                return this._contracts;
            }
        }
        /// <summary>
        /// The flag is set only inside GetPermissions, so it reads false until one of the list
        /// properties has been accessed.
        /// </summary>
        public bool IsPersonalNumbersPermission {
            get {
                return this._isPersonalNumberPermission;
            }
        }
        /// <summary>
        /// True only when the settings hold at least one item group whose Name matches exactly,
        /// using case-sensitive string equality.
        /// </summary>
        public bool IsItemGroupPermission(string aItemGroup) {
            bool returned = false;
            if (this.Settings.ItemGroupPermissions != null) {
                returned = Settings.ItemGroupPermissions.Exists(x => x.Name == aItemGroup);
            }
            return returned;
        }

        /// <summary>
        /// Groups with the same name are joined by OR, items inside a group by AND, and the
        /// '|'-separated values of one item by OR; for example an item Dept with value 'A|B' gives
        /// [ [ {'Item': 'Dept', 'Operator': '=', 'Value': 'A'}, 'OR', {'Item': 'Dept', 'Operator':
        /// '=', 'Value': 'B'} ] ], which Json.NET accepts despite the single quotes.
        /// </summary>
        public string GetItemGroupJsonCondition(string aItemGroup) {
            string returned = string.Empty;
            // With no matching group the loop does nothing and the method returns an empty string,
            // which GetSearchConditionData treats as no condition.
            List<CyviLor_RowPermissionSettings.ItemGroup> list = this.Settings.ItemGroupPermissions.FindAll(x => x.Name == aItemGroup);
            foreach (CyviLor_RowPermissionSettings.ItemGroup itemGroup in list) {
                string itemGroupCondition = string.Empty;
                foreach (CyviLor_RowPermissionSettings.Item item in itemGroup.ItemList) {
                    string itemCondition = string.Empty;
                    // A null item value gives no values and so no conditions for that item; values
                    // are inserted into the JSON text as they stand.
                    foreach (string value in GetListOfValues<string>(item.Value)) {
                        if (itemCondition.Length > 0) {
                            itemCondition += ", 'OR', ";
                        }
                        itemCondition += "{'Item': '" + item.Name + "', 'Operator': '=', 'Value': '" + value + "'}";
                    }
                    if (itemGroupCondition.Length > 0) {
                        itemGroupCondition += ", 'AND', ";
                    }
                    itemGroupCondition += itemCondition;
                }
                if (returned.Length > 0) {
                    returned += ", 'OR', ";
                }
                returned += "[ " + itemGroupCondition + " ]";
            }
            // The outer brackets make the whole result one JSON array, so the parser's array
            // branch wraps it in parentheses.
            if (!string.IsNullOrEmpty(returned)) {
                returned = "[ " + returned + " ]";
            }
            return returned;
        }

        /// <summary>
        /// Serializes into a StringWriter and then reparses the text as an XElement.
        /// </summary>
        public static XElement SerializeToXml<T>(T value) {
            XmlSerializerNamespaces nameSpaceClass = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops XmlSerializer from writing the
            // xsi and xsd declarations on the root element.
            nameSpaceClass.Add("", "");
            string xmlString = string.Empty;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringWriter stringWriter = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(stringWriter)) {
                xmlSerializer.Serialize(writer, value, nameSpaceClass);
                xmlString = stringWriter.ToString();
            }
            return XElement.Parse(xmlString);
        }

        /// <summary>
        /// Used by Settings to turn the stored XML into CyviLor_RowPermissionSettings; malformed
        /// XML makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        public static T DeserializeFromXml<T>(string xml) {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader textReader = new StringReader(xml)) {
                return (T)xmlSerializer.Deserialize(textReader);
            }
        }

        private string GetXmlSetting() {
            string returned = string.Empty;
            // Single quotes in the user name are doubled so the name stays one SQL string literal,
            // and a null name is looked up as an empty string.
            int? id_permission = SqlPrikaz.ExecuteScalarInt32("SELECT id_permission FROM webapi_row_permiss WHERE uzivatel = '" + (this._userName ?? string.Empty).Replace("'", "''") + "'");
            if (id_permission.HasValue) {
                // The XML itself is read as a blob keyed by the permission id; without an id the
                // result stays empty.
                returned = SqlPrikaz.ExecuteScalarBlobString(id_permission.Value);
            }
            return returned;
        }

        /// <summary>
        /// All five lists are set to empty first, so a user without general permissions gets empty
        /// lists rather than null and the lazy properties do not run this again.
        /// </summary>
        private void GetPermissions() {
            
            this._personalNumbers = new List<decimal>();
            this._centers = new List<string>();            
            this._companyID = new List<int>();
            this._jobsId = new List<int>();
            this._contracts = new List<StrPracPom>();
            
            // Builds one query over pracovnici in which each non-empty list of personal numbers,
            // centers or company ids adds an ANDed IN filter, and any of them sets
            // _isPersonalNumberPermission.
            if (this.Settings.GeneralPermissions != null) { 
                // základní SQL 
                string sql = "SELECT os_cislo FROM pracovnici WHERE 1 = 1";
                // Osobni cisla
                List<decimal> perNumbers = GetListOfValues<decimal>(this.Settings.GeneralPermissions.PersonalNumbers);
                // For example PersonalNumbers '10|12' adds an IN clause on os_cislo for 10 and 12.
                if (perNumbers.Count > 0) {
                    this._isPersonalNumberPermission = true;
                    sql += " AND " + SqlPrikaz.GetINclause("os_cislo", perNumbers.ConvertAll(x => (object)x), true);
                }
                // Strediska
                List<string> Strediska = GetListOfValues<string>(this.Settings.GeneralPermissions.Centers);
                if (Strediska.Count > 0) {
                    this._isPersonalNumberPermission = true;
                    sql += " AND " + SqlPrikaz.GetINclause("kmen_str", Strediska.ConvertAll(x => (object)x), true);
                }
                this._centers = Strediska;
                // Company ID
                List<int> companyId = GetListOfValues<int>(this.Settings.GeneralPermissions.CompanyID);
                if (companyId.Count > 0) {
                    this._isPersonalNumberPermission = true;
                    sql += " AND " + SqlPrikaz.GetINclause("id_podniku", companyId.ConvertAll(x => (object)x), true);
                }
                this._companyID = companyId;
                // With no filter added the query stays WHERE 1 = 1 and returns every os_cislo,
                // while _isPersonalNumberPermission stays false.
                this._personalNumbers = SqlPrikaz.ExecuteScalarList<decimal>(sql, 0, true);
                // Jobs ID - Prac_pom
                List<int> jobsId = GetListOfValues<int>(this.Settings.GeneralPermissions.JobsID);
                if (jobsId.Count > 0) {
                    this._jobsId = jobsId;
                    foreach (int id in jobsId) {
                        List<StrPracPom> contractData = Prac_pom.GetPomeryPodleMista(id, DateTime.Today);
                        foreach (StrPracPom ppv in contractData) {
                            // The Contains check keeps each personal number in the list once.
                            if (!this._personalNumbers.Contains(ppv.OsCislo)) {
                                this._personalNumbers.Add(ppv.OsCislo); // vse mi prida i podnikove ktery se nemusi v dane pozici najit, proto pak potreba where ppv.Podnik = podnik ciselnik
                            }                            
                            // Only the first contract met for each personal number is kept.
                            if (!this._contracts.Exists(x => x.OsCislo == ppv.OsCislo && x.OsCislo == ppv.OsCislo)) {
                                this._contracts.Add(ppv); // spravne pomerove udaje bez ohledu na mista
                            }
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// Splits on '|' and converts each piece with GetNullOrData.GetValue, passing default(T) as
        /// the fallback; null gives an empty list, while an empty string gives a one-element list
        /// because Split returns one empty piece.
        /// </summary>
        private List<T> GetListOfValues<T>(string aValues) {
            List<T> returned = new List<T>();
            if (aValues == null) {
                return returned;
            }
            List<string> arValues = aValues.Split('|').ToList();
            foreach (string x in arValues) {
                returned.Add(GetNullOrData.GetValue<T>(x, default(T)));
            }
            return returned;
        }

        #region Variables
        private CyviLor_RowPermissionSettings _settings;
        private string _userName;
        private string _connectorFor;
        private List<decimal> _personalNumbers;
        private List<string> _centers;
        private List<int> _companyID;
        private List<int> _jobsId;
        private List<StrPracPom> _contracts;
        private bool _isPersonalNumberPermission;
        private bool _isRowPermission;
        #endregion Variables
    }

    /// <summary>
    /// XML shape of the stored permission record: ConnectorFor and UserName are attributes of the
    /// root, GeneralPermissions holds '|'-separated value lists, and ItemGroupPermissions holds
    /// elements named ItemGroup.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CyviLor_RowPermissionSettings")]
    public class CyviLor_RowPermissionSettings {

        [XmlAttribute]
        public string ConnectorFor { get; set; }
        [XmlAttribute]
        public string UserName { get; set; }
        public GeneralPermissionsType GeneralPermissions { get; set; }
        [XmlArrayItem("ItemGroup", IsNullable = false)]
        public List<ItemGroup> ItemGroupPermissions { get; set; }

        /// <summary>
        /// Each property is a '|'-separated string that GetListOfValues splits and converts to the
        /// list type the permission needs.
        /// </summary>
        public class GeneralPermissionsType {
            public string PersonalNumbers { get; set; }
            public string Centers { get; set; }
            public string CompanyID { get; set; }
            public string JobsID { get; set; }
        }

        /// <summary>
        /// Groups sharing the same Name are ORed together by GetItemGroupJsonCondition, and the
        /// items of one group are ANDed.
        /// </summary>
        public class ItemGroup {
            [XmlAttribute]
            public string Name { get; set; }
            public List<Item> ItemList { get; set; }
        }

        public class Item {
            [XmlAttribute]
            public string Name { get; set; }
            /// <summary>
            /// The element text is the '|'-separated value list, and Name becomes the condition's
            /// Item.
            /// </summary>
            [XmlText]
            public string Value { get; set; }
        }
    }

    /// <summary>
    /// Builds three clauses at once: a parameterized WHERE, a WHERE with values written inline, and
    /// a filter using item names instead of db columns; _itemGropup and _jsonItemList persist
    /// across calls, so parameter numbering continues into the row-permission pass.
    /// </summary>
    public class SearchConditionParser {
        private Boolean _addRowPermissions;
        /// <summary>
        /// Allowed strings between conditions, compared after ToUpper.
        /// </summary>
        private String[] _logicalOperatorType = { "AND", "OR", "AND NOT", "OR NOT" };
        private String[] _operatorType = { "=", "<=", ">=", ">", "<", "<>" };
        private APIType _APIType;
        private string _userName = string.Empty;
        private string _itemGropup = string.Empty;
        /// <summary>
        /// Db column names already used for parameters; counting earlier occurrences gives each new
        /// parameter a unique numeric prefix.
        /// </summary>
        private List<string> _jsonItemList = new List<string>();
        /// <summary>
        /// Items named here are forced to Pseudo = false whatever DataParser set.
        /// </summary>
        private List<string> _areNotPseudoItems = new List<string>();

        public SearchConditionParser(APIType aAPIType, string aUserName, List<string> aAreNotPseudoItems, Boolean aAddRowPermissions = false) {
            this._APIType = aAPIType;
            this._userName = aUserName ?? string.Empty;
            this._addRowPermissions = aAddRowPermissions;
            this.AreNotPseudoItems = aAreNotPseudoItems;
        }

        private List<string> AreNotPseudoItems {
            get { return _areNotPseudoItems; }
            // A null list becomes an empty one, so later Contains calls need no null check.
            set { _areNotPseudoItems = value ?? new List<string>(); }
        }

        /// <summary>
        /// The item group is stored before parsing because every item lookup, including the
        /// row-permission pass, resolves names within that group.
        /// </summary>
        public SearchCondition GetSearchConditionData(String aJsonSearchCondition, string aItemGroup) {
            SearchCondition returned = new SearchCondition();

            this._itemGropup = aItemGroup;
            returned.JsonSearchCondition = aJsonSearchCondition;

            // Null or empty JSON leaves the clauses untouched, so only row permissions, if any,
            // end up in them.
            if (!String.IsNullOrEmpty(aJsonSearchCondition)) {
                var jsonSearchCondition = JsonConvert.DeserializeObject(aJsonSearchCondition);
                returned = _GetSearchConditionData(returned, jsonSearchCondition, false);
            }
            // Row permissions need both the constructor flag and a stored record for the user, and
            // their condition is parsed into the same SearchCondition with aIsRowPermissionData
            // true.
            if (this._addRowPermissions) {
                RowPermissions rowPermissionSetting = new RowPermissions(this._userName, "");
                if (rowPermissionSetting.IsRowPermissionExist) {
                    string rowPermissionConditionJson = rowPermissionSetting.GetItemGroupJsonCondition(this._itemGropup);
                    if (!string.IsNullOrEmpty(rowPermissionConditionJson)) {
                        var rowPermissionObject = JsonConvert.DeserializeObject(rowPermissionConditionJson);
                        // pridam to do podminky pokud jiz neco je
                        if (!string.IsNullOrEmpty(returned.SQLWhereClause)) {
                            returned.SQLWhereClause += " AND ";
                            returned.SQlWhereClauseWithoutParams += " AND ";
                            returned.SelectClauseDataTable += " AND ";
                        }
                        returned = _GetSearchConditionData(returned, rowPermissionObject, true);
                        returned.JsonRowPermissionCondition = rowPermissionConditionJson;
                    }

                }
            }
            return returned;

        }

        private SearchCondition _GetSearchConditionData(SearchCondition aData, dynamic aObject, Boolean aIsRowPermissionData) {
            if (aObject.Type == JTokenType.Array) {
                JArray jarr = (JArray)aObject;
                // An empty array adds nothing, not even parentheses.
                if (jarr.Count == 0)
                    return aData;
                else {
                    aData.SQLWhereClause += "(";
                    aData.SQlWhereClauseWithoutParams += "(";
                    aData.SelectClauseDataTable += "(";
                    foreach (JToken searchObject in jarr) {
                        _GetSearchConditionData(aData, searchObject, aIsRowPermissionData);
                    }
                    aData.SQLWhereClause += ")";
                    aData.SQlWhereClauseWithoutParams += ")";
                    aData.SelectClauseDataTable += ")";
                }
            } else if (aObject.Type == JTokenType.Object) {
                // Deserializing into ConditionParams runs the Value setter, which turns the text
                // NULL into a real null.
                ConditionParams conditionParams = JsonConvert.DeserializeObject<ConditionParams>(aObject.ToString());
                if (String.IsNullOrWhiteSpace(conditionParams.Item)) {
                    throw new DataAPIException("Chyba v Json struktuře vyhledávací podminky. Není uveden atribut 'Item'.", ErrCode.DataParseException);
                }
                // The operator must be one of the six comparisons; ToUpper is used only for the
                // check, and the original text is written into the SQL.
                if (String.IsNullOrWhiteSpace(conditionParams.Operator) || !_operatorType.Contains(conditionParams.Operator.ToUpper())) {
                    throw new DataAPIException("Chyba v Json struktuře vyhledávací podmínky. Byl použit neplatný operátor. Povolené typy: " + String.Join(", ", _operatorType) + ".", ErrCode.DataParseException);
                }
                DataParser dataParser = new DataParser(this._APIType, this.AreNotPseudoItems);
                // DataParser resolves the item name within the current item group to its db
                // column, value and type, with the value passed as text.
                Item item = dataParser.GetItemByItemName(this._itemGropup, conditionParams.Item, conditionParams.Value?.ToString(), 0);

                // Marks items that came from the caller's condition, as opposed to the permission
                // block.
                item.IsSearchConditionData = !aIsRowPermissionData;
                if (!item.ExistDescriptionOfItem) {
                    throw new ItemException(item, "Chybný název položky ve vyhledávací podmínkce. Položka neexistuje v datové struktuře pro přenos dat.", ErrCode.DataException);
                }
                if (this.AreNotPseudoItems.Contains(item.ItemName)) {
                    item.Pseudo = false;
                }
                conditionParams.ItemGroup = item.ItemGroupName;

                // Pridani dat do pole
                aData.ConditionParamsList.Add(conditionParams); // puvodni json pole rozparsovane na list

                // Pridani parametru s hodnotou
                string nazevParametru = item.DbColumn;
                // For example a second condition on column os_cislo finds one earlier entry, so
                // its parameter is named 2__os_cislo while the first stays 1__os_cislo.
                List<string> jsonData = this._jsonItemList.FindAll(x => x.Equals(nazevParametru));
                int counter = jsonData?.Count() ?? 0;
                this._jsonItemList.Add(nazevParametru);
                nazevParametru = $@"{counter + 1}__{nazevParametru}";
                aData.CommandParameters.Add(new VelmeZo(nazevParametru, item.DbValue, item.DbType));
                // Where clause
                aData.SQLWhereClause += "(" + item.DbColumn + " " + conditionParams.Operator + " @" + nazevParametru + ")";

                // The parameterized clause keeps = @p even for null; only the two inline clauses
                // switch to IS NULL or IS NOT NULL, since comparing with NULL through = or <> is
                // never true in SQL.
                if (item.DbValue == null && (conditionParams.Operator == "=" || conditionParams.Operator == "<>")) {
                    // Pokud je hodnota NULL a pouziva se operator = nebo <>, nastav operator na IS/IS NOT.
                    if (conditionParams.Operator == "=") {
                        aData.SQlWhereClauseWithoutParams += "(" + item.DbColumn + " IS NULL)";
                    }
                    if (conditionParams.Operator == "<>") {
                        aData.SQlWhereClauseWithoutParams += "(" + item.DbColumn + " IS NOT NULL)";
                    }
                    if (conditionParams.Operator == "=") {
                        aData.SelectClauseDataTable += "(" + item.ItemName + " IS NULL)";
                    }
                    if (conditionParams.Operator == "<>") {
                        aData.SelectClauseDataTable += "(" + item.ItemName + " IS NOT NULL)";
                    }
                } else {
                    // Values are rendered as text by SqlPrikaz.ValueToString, and the DataTable
                    // filter uses ItemName where the other two clauses use DbColumn.
                    aData.SQlWhereClauseWithoutParams += "(" + item.DbColumn + " " + conditionParams.Operator + " " + SqlPrikaz.ValueToString(item.DbValue) + ")";
                    aData.SelectClauseDataTable += "(" + item.ItemName + " " + conditionParams.Operator + " " + SqlPrikaz.ValueToString(item.DbValue) + ")";
                }

                if (aData.ItemList == null) {
                    aData.ItemList = new List<Item>();
                }
                aData.ItemList.Add(item);
            } else if (aObject.Type == JTokenType.String) {
                // A string token must be a logical operator, and it is written into the clauses as
                // given, not upper-cased.
                string attributeValue = aObject.ToString();
                if (!_logicalOperatorType.Contains(attributeValue.ToUpper())) {
                    throw new DataAPIException("Chyba v Json struktuře vyhledávací podmínky. Byl použit neplatný logický operátor. Povolené typy: " + String.Join(", ", _logicalOperatorType) + ".", ErrCode.DataParseException);
                }
                aData.SQLWhereClause += " " + attributeValue + " ";
                aData.SQlWhereClauseWithoutParams += " " + attributeValue + " ";
                aData.SelectClauseDataTable += " " + attributeValue + " ";
            }
            // Tokens of any other type, such as numbers or null, add nothing to the clauses.
            return aData;
        }
    }

    /// <summary>
    /// One JSON condition object; ItemGroup is filled in by the parser from the resolved item.
    /// </summary>
    public class ConditionParams {
        private object _value;

        public string ItemGroup { get; set; }
        public string Item { get; set; }
        public string Operator { get; set; }
        public object Value {
            get { return _value; }
            set {
                _value = value;
                // Any value whose text is null in any letter case, such as "NULL" or "null",
                // becomes a real null, which drives the IS NULL branch of the parser.
                if (_value != null && _value.ToString().ToUpper() == "NULL") {
                    _value = null;
                }
            }
        }
    }

    public class PriveNorParam {
        public PriveNorParam() {

        }
    }
}
