/*
 * Turns incoming JSON records into InputData rows of typed Item objects, using a description table
 * that maps each item group and item name to a database table, column, nullability, type,
 * permission type and pseudo flag. The table is read from webapi_items on first use, kept for the
 * life of the instance, and then queried with DataTable.Select. GetInputData walks the JSON,
 * numbers each object as a row and resolves every property through GetItemByItemName, which fills
 * the item and converts its text value with GetDbValue, whose size rules come from CheckItemSize.
 * Names passed in as not pseudo are forced to non-pseudo at load, at lookup and at parse time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Funkce;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlriDor.PriveNor
{
    /// <summary>
    /// Holds per-call parse state (_itemGroup, _row) in fields, so each GetInputData call resets
    /// them and one instance should run one parse at a time.
    /// </summary>
    public class DataParser
    {
        /// <summary>
        /// Running row number assigned to parsed JSON objects; it is incremented once per array
        /// element before that element is processed, so rows of a top-level array are numbered from
        /// 1, while a lone top-level object keeps row 0.
        /// </summary>
        private int _row;

        /// <summary>
        /// Item group used to look up every property during the current GetInputData call.
        /// </summary>
        private string _itemGroup = string.Empty;

        private string _explicitDataGroup = string.Empty;

        private string _innerDataGroup = string.Empty;

        /// <summary>
        /// Item names whose Pseudo flag is always overridden to false, whatever the description
        /// table says.
        /// </summary>
        private List<string> _areNotPseudoItems = new List<string>();

        private APIType _APIType;

        /// <summary>
        /// Lazily built cache of the description table; null until the DataDescription getter first
        /// runs.
        /// </summary>
        private DataTable _DataDescription;

        /// <summary>
        /// Loads the table from the database on first access only; later reads return the same
        /// DataTable.
        /// </summary>
        private DataTable DataDescription
        {
            get
            {
                if (_DataDescription == null)
                {
                    _GetDataDescription();
                }

                return _DataDescription;
            }
        }

        private List<string> AreNotPseudoItems
        {
            get
            {
                return _areNotPseudoItems;
            }
            // A null list is replaced by an empty one, so the Contains checks elsewhere never meet
            // null.
            set
            {
                _areNotPseudoItems = value ?? new List<string>();
            }
        }

        public DataParser(APIType aAPIType, List<string> aAreNotPseudoItems)
        {
            _APIType = aAPIType;
            this.AreNotPseudoItems = aAreNotPseudoItems;
        }

        /// <summary>
        /// Entry point for one JSON payload: it resets the row counter, parses the text and fills a
        /// new InputData. Malformed JSON is rethrown as DataAPIException with
        /// ErrCode.DataParseException and the parser's message appended.
        /// </summary>
        public InputData GetInputData(string aJsonData, string aItemGroup)
        {
            InputData data = new InputData();

            _itemGroup = aItemGroup;

            _row = 0;

            dynamic jsonData;

            try
            {
                // Untyped deserialization yields a Newtonsoft JToken (object, array or value),
                // which _GetInputData inspects through its Type.
                jsonData = JsonConvert.DeserializeObject(aJsonData.ToString());
            }
            catch (Exception ex)
            {
                throw new DataAPIException("Chyba při zpracování Json dat. " + ex.Message + ".", ErrCode.DataParseException);
            }

            this._GetInputData(jsonData, data);

            return data;
        }

        /// <summary>
        /// Recurses through arrays, turning each JSON object into one DataRow; any other token
        /// kind, such as a bare number or string, adds nothing.
        /// </summary>
        private void _GetInputData(dynamic aJsonData, InputData aData)
        {
            if (aJsonData.Type == JTokenType.Array)
            {
                foreach (var item in aJsonData)
                {
                    _row++;
                    this._GetInputData(item, aData);
                }
            }

            if (aJsonData.Type == JTokenType.Object)
            {
                InputData.DataRow dr = new InputData.DataRow(_APIType);

                // The object is re-read as a flat string-to-string map, so each property becomes
                // one item whose value is its text.
                Dictionary<string, string> dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(aJsonData.ToString());

                foreach (var item in dic)
                {
                    // Each property name is looked up in the current item group. An unknown name
                    // comes back without a description, and the check below then stops the whole
                    // parse with ItemException.
                    Item itm = this.GetItemByItemName(_itemGroup, item.Key, item.Value, _row);
                    itm.IsInputData = true;
                    
                    dr.Items.Add(itm);
                    // Assigned on every property, but the value is the same _row each time.
                    dr.RowNumber = _row;

                    if (!itm.ExistDescriptionOfItem)
                    {
                        throw new ItemException(itm, "Chybný název položky. Položka neexistuje v datové struktuře pro přenos dat.", ErrCode.DataException);
                    }

                    if (AreNotPseudoItems.Contains(itm.ItemName))
                    {
                        itm.Pseudo = false;
                    }
                }

                // An empty JSON object produces no row.
                if (dr.Items.Count > 0)
                {
                    aData.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Builds a DataTable.Select filter on group and item name. Single quotes are doubled for
        /// the filter syntax, so a name such as O'X becomes 'O''X'.
        /// </summary>
        public Item GetItemByItemName(string aItemGroup, string aItem, object aValue, int aRowNumber)
        {
            string condition = "ItemGroup = '" + aItemGroup?.Replace("'", "''") + "' AND Item = '" + aItem?.Replace("'", "''") + "'";

            return GetItem(aItemGroup, aItem, aValue, aRowNumber, condition);
        }

        /// <summary>
        /// Same lookup keyed by database column instead of item name; when no row matches, the
        /// returned item carries the column name in ItemName.
        /// </summary>
        public Item GetItemByDbColumn(string aItemGroup, string aDbColumn, object aValue, int aRowNumber)
        {
            string condition = "ItemGroup = '" + aItemGroup?.Replace("'", "''") + "' AND DbColumn = '" + aDbColumn?.Replace("'", "''") + "'";

            return GetItem(aItemGroup, aDbColumn, aValue, aRowNumber, condition);
        }

        /// <summary>
        /// Fills the item from the description only when exactly one row matches; with zero or
        /// several matches only group, name and trimmed value are set, and ExistDescriptionOfItem
        /// is not set to true.
        /// </summary>
        private Item GetItem(string aItemGroup, string aItem, object aValue, int aRowNumber, string aCondition)
        {
            Item item = new Item(_APIType);

            var rows = this.DataDescription.Select(aCondition);

            if (rows.Count() == 1)
            {
                DataRow row = rows[0];

                item.ItemGroupName = GetNullOrData.GetString(row["ItemGroup"]);
                item.ItemName = GetNullOrData.GetString(row["Item"]);
                item.ItemValue = aValue != null ? aValue.ToString().Trim() : null;
                item.DbTable = GetNullOrData.GetString(row["DbTable"]);
                item.DbColumn = GetNullOrData.GetString(row["DbColumn"]);
                item.DbName = item.DbTable + "." + item.DbColumn;
                // DbNull and Pseudo are true only when the stored flag equals "a", ignoring case;
                // anything else, including null, is false.
                item.DbNull = GetNullOrData.GetString(row["DbNull"])?.ToLower() == "a";
                item.DbTypeDescription = GetNullOrData.GetString(row["DbType"]);
                // The type must be resolved before the value is converted; an unrecognised type
                // description throws here.
                item.DbType = _GetDbType(item.DbTypeDescription);
                // Converts the trimmed text into a typed value and checks its size; a value that
                // does not fit the type throws DataAPIException with ErrCode.DataTypeException.
                item.DbValue = GetDbValue(item.DbTypeDescription, item.ItemValue);
                item.PermissionType = GetNullOrData.GetString(row["PermissionType"]);
                item.RowNumber = aRowNumber;
                item.ExistDescriptionOfItem = true;
                item.Pseudo = GetNullOrData.GetString(row["Pseudo"])?.ToLower() == "a";

                if (AreNotPseudoItems.Contains(item.ItemName))
                {
                    item.Pseudo = false;
                }
            }
            else
            {
                item.ItemGroupName = aItemGroup;
                item.ItemName = aItem;
                item.ItemValue = aValue != null ? aValue.ToString().Trim() : null;
            }

            return item;
        }

        /// <summary>
        /// Builds an item directly from the caller's table, column, type and value without
        /// consulting the description. Null names become empty strings, and the item is marked as
        /// not coming from input data.
        /// </summary>
        public Item GetItemExtra(string aItemGroup, string aItem, string aDbTable, string aDbColumn, DbType aDbType, object aDbValue, int aRowNumber)
        {
            Item item = new Item(_APIType);

            try
            {
                item.ItemGroupName = aItemGroup ?? string.Empty;
                item.ItemName = aItem ?? string.Empty;
                item.ItemValue = aDbValue != null ? aDbValue.ToString() : null;
                item.DbTable = aDbTable ?? string.Empty;
                item.DbColumn = aDbColumn ?? string.Empty;
                item.DbName = item.DbTable + "." + item.DbColumn;
                item.DbValue = aDbValue;
                item.DbType = aDbType;
                item.IsInputData = false;
                item.RowNumber = aRowNumber;
            }
            catch (Exception ex)
            {
                // Any failure while filling the properties is reported as ItemException carrying
                // the partly filled item.
                throw new ItemException(item, ex.Message, ErrCode.DataParseException);
            }

            return item;
        }

        /// <summary>
        /// Resolves a column through the item-name lookup with no value and row 0. A missing
        /// description leaves DbColumn empty, which raises ItemException.
        /// </summary>
        public string GetDbColumn(string aItemGroup, string aItem)
        {
            Item item = GetItemByItemName(aItemGroup, aItem, null, 0);

            if (item == null || string.IsNullOrEmpty(item.DbColumn))
            {
                throw new ItemException(aItemGroup, aItem, "Ve struktuře 'DataDescription' nebyl nalezen odpovídající název sloupce.", ErrCode.DataParseException);
            }

            return item.DbColumn;
        }

        /// <summary>
        /// Returns the DbTable of the first row in the group. The group must exist and that first
        /// row must name a table, otherwise DataException is thrown.
        /// </summary>
        public string GetDbTable(string aItemGroup)
        {
            string dbTable = string.Empty;

            string condition = "ItemGroup = '" + aItemGroup?.Replace("'", "''") + "'";

            var rows = this.DataDescription.Select(condition);

            if (rows.Count() > 0)
            {
                dbTable = GetNullOrData.GetString(rows[0]["DbTable"]);
            }

            if (string.IsNullOrEmpty(dbTable))
            {
                throw new DataException(aItemGroup, "Ve struktuře 'DataDescription' nebyl nalezen odpovídající název tabulky.", ErrCode.DataParseException);
            }

            return dbTable;
        }

        /// <summary>
        /// Copies every webapi_items row into an in-memory table. DbNull, DbType and Pseudo are
        /// lowercased so the later comparisons need no case handling, and Pseudo defaults to "n"
        /// when the column is null.
        /// </summary>
        private void _GetDataDescription()
        {
            this._DataDescription = new DataTable("DataDescription");
            this._DataDescription.Columns.Add("ItemGroup", typeof(string));
            this._DataDescription.Columns.Add("Item", typeof(string));
            this._DataDescription.Columns.Add("DbTable", typeof(string));
            this._DataDescription.Columns.Add("DbColumn", typeof(string));
            this._DataDescription.Columns.Add("DbNull", typeof(string));
            this._DataDescription.Columns.Add("PermissionType", typeof(string));
            this._DataDescription.Columns.Add("DbType", typeof(string));
            this._DataDescription.Columns.Add("Pseudo", typeof(string));

            string sql = "SELECT skupina_udaju, polozka, db_t, db_c, db_null, typ_prava, db_typ, pseudo FROM webapi_items";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (dr.Read())
                {
                    string itemGroup = GetNullOrData.GetString(dr, "skupina_udaju", true);
                    string item = GetNullOrData.GetString(dr, "polozka", true);
                    string dbTable = GetNullOrData.GetString(dr, "db_t", true);
                    string dbColumn = GetNullOrData.GetString(dr, "db_c", true);
                    string dbNull = GetNullOrData.GetString(dr, "db_null", true).ToLower();
                    string permissionType = GetNullOrData.GetString(dr, "typ_prava", true);
                    string dbType = GetNullOrData.GetString(dr, "db_typ", true)?.ToLower();
                    string pseudo = GetNullOrData.GetString(dr, "pseudo", "n", true)?.ToLower();

                    // Forcing "n" here means lookups agree with the override list even before
                    // GetItem applies it again.
                    if (AreNotPseudoItems.Contains(item))
                    {
                        pseudo = "n";
                    }

                    DataRow row = _DataDescription.NewRow();

                    row["ItemGroup"] = itemGroup;
                    row["Item"] = item;
                    row["DbTable"] = dbTable;
                    row["DbColumn"] = dbColumn;
                    row["DbNull"] = dbNull;
                    row["PermissionType"] = permissionType;
                    row["DbType"] = dbType;
                    row["pseudo"] = pseudo;

                    _DataDescription.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Converts text to the CLR type picked by the first keyword found in the type description,
        /// tried in the order char, date, integer, smallint, decimal, blob. Empty text or "null" in
        /// any case yields null, and a description matching none of the keywords also yields null.
        /// </summary>
        public static object GetDbValue(string aDbType, string aValue)
        {
            object dbValue = null;

            if (string.IsNullOrEmpty(aValue) || aValue.ToLower() == "null")
            {
                return null;
            }

            aDbType = aDbType.ToLower();

            try
            {
                // Text types keep the string and only check its length against the size in
                // parentheses.
                if (aDbType.Contains("char"))
                {
                    dbValue = aValue;
                    CheckItemSize(aDbType, aValue);
                }
                else if (aDbType.Contains("date"))
                {
                    DateTime tryDate;

                    // Uses the current culture's date formats.
                    if (DateTime.TryParse(aValue, out tryDate))
                    {
                        dbValue = tryDate;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (aDbType.Contains("integer"))
                {
                    int tryInt;

                    if (int.TryParse(aValue, out tryInt))
                    {
                        dbValue = tryInt;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (aDbType.Contains("smallint"))
                {
                    short tryInt;

                    if (short.TryParse(aValue, out tryInt))
                    {
                        dbValue = tryInt;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (aDbType.Contains("decimal"))
                {
                    // Decimal parsing is delegated to F_String.StrDecNum; a null result counts as
                    // a type mismatch.
                    decimal? tryDec = F_String.StrDecNum(aValue);

                    if (tryDec.HasValue)
                    {
                        dbValue = tryDec;
                        CheckItemSize(aDbType, tryDec.ToString());
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (aDbType.Contains("blob"))
                {
                    dbValue = aValue;
                }
            }
            catch (Exception ex)
            {
                string message = string.IsNullOrEmpty(ex.Message) ? "Nesouhlasí typ položky." : ex.Message;
                throw new DataAPIException(message + " Chybná hodnota: '" + aValue + "'. Hodnota neodpovídá datovému typu: '" + aDbType + "'.", ErrCode.DataTypeException);
            }

            return dbValue;
        }

        /// <summary>
        /// Maps the description to a DbType using the same keyword order as GetDbValue. Blob is
        /// sent as DbType.String, and any unmatched description throws DataParseException.
        /// </summary>
        private DbType _GetDbType(string aDbTypeDescription)
        {
            aDbTypeDescription = aDbTypeDescription.ToLower();

            if (aDbTypeDescription.Contains("char"))
            {
                return DbType.String;
            }
            else if (aDbTypeDescription.Contains("date"))
            {
                return DbType.Date;
            }
            else if (aDbTypeDescription.Contains("integer"))
            {
                return DbType.Int32;
            }
            else if (aDbTypeDescription.Contains("smallint"))
            {
                return DbType.Int16;
            }
            else if (aDbTypeDescription.Contains("decimal"))
            {
                return DbType.Decimal;
            }
            else if (aDbTypeDescription.Contains("blob"))
            {
                return DbType.String;
            }

            throw new DataAPIException("Nepodařilo se určit datový typ.", ErrCode.DataParseException);
        }

        /// <summary>
        /// Checks only char and decimal types; other types and empty or "null" values pass
        /// unchecked.
        /// </summary>
        private static void CheckItemSize(string aDbType, string aValue)
        {
            if (string.IsNullOrEmpty(aValue) || aValue.ToLower() == "null")
            {
                return;
            }

            aDbType = aDbType.ToLower();

            if (aDbType.Contains("char"))
            {
                // Reads the size between the parentheses: "varchar2(20)" splits to "varchar2",
                // "20", "", so the limit is 20 characters.
                var strSize = aDbType.Split('(', ')')[1];
                var intSize = 0;

                if (Int32.TryParse(strSize, out intSize))
                {
                    if (aValue.Length > intSize)
                    {
                        throw new DataAPIException("Nesouhlasí rozměr položky.", ErrCode.DataTypeException);
                    }
                }
                else
                {
                    throw new DataAPIException("Nepodařilo se zjistit rozměr položky.", ErrCode.DataTypeException);
                }
            }
            else if (aDbType.Contains("decimal"))
            {
                var numInfo = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
                // Precision and scale come from "decimal(p,s)". For "decimal(10,2)", splitting on
                // '(' and ',' gives 10 and splitting on ',' and ')' gives 2, leaving intLen = 8
                // digits before the point.
                var precisionIndex = Int32.Parse(aDbType.Split('(', ',')[1]);
                var decimalIndex = Int32.Parse(aDbType.Split(',', ')')[1]);
                var intLen = precisionIndex - decimalIndex;

                decimal? tryDec = F_String.StrDecNum(aValue);

                if (!tryDec.HasValue)
                {
                    throw new DataAPIException("Nepodařilo se zjistit rozměr položky.", ErrCode.DataTypeException);
                }

                // Reformats with the invariant culture so the separator is always "." and the sign
                // is stripped before digits are counted.
                aValue = tryDec.Value.ToString(numInfo);
                string[] val2 = aValue?.TrimStart('-').Split(numInfo.NumberDecimalSeparator.ToCharArray());

                if (val2.Length == 1)
                {
                    //celé číslo

                    if (val2[0].Length > intLen)
                    {
                        throw new DataAPIException("Nesouhlasí rozměr položky.", ErrCode.DataTypeException);
                    }
                }
                else if (val2.Length > 1)
                {
                    //desetinné číslo

                    var integerPart = val2[0];
                    // Example with decimal(10,2): 123.4 gives "123" and "40" and passes, while
                    // 123.456 gives a fractional part of length 3 greater than 2 and is rejected.
                    var decimalPart = val2[1].PadRight(decimalIndex, '0');

                    if (integerPart.Length > intLen || decimalPart.Length > decimalIndex)
                    {
                        throw new DataAPIException("Nesouhlasí rozměr položky.", ErrCode.DataTypeException);
                    }
                }
                else
                {
                    throw new DataAPIException("Nepodařilo se zjistit rozměr položky.", ErrCode.DataTypeException);
                }
            }
        }
    }
}
