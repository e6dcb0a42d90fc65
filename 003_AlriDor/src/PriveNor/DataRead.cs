/*
 * Reads one item group into a DataTable. The public GetData validates its input, checks the
 * connector and permissions, and resolves the requested items through DataParser. It then runs the
 * overridable steps in this order: InitialSettings, OptionsCheck, SearchConditionCheck,
 * PreGetData, GetData(bool), PostGetData, FilterData and RemoveTableColumns. The search condition,
 * options, table name and parser are built or loaded on first use and cached for the life of the
 * instance, so their inputs must be stored before that first access. The base GetData(bool) builds
 * a SELECT on the group's table, applies the condition in SQL when it can and in memory otherwise,
 * and renames database columns to item names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.PriveNor
{
    /// <summary>
    /// Subclasses supply ItemGroup and may override AreNotPseudoItems and the hook methods. An
    /// instance keeps its state between calls: GetData appends to _itemList and never clears it,
    /// and the parsed condition and options stay cached.
    /// </summary>
    public abstract class DataRead
    {
        protected string _jsonSearchCriteria;
        private APIType _APIType;

        private bool _checkPermission = true;
        /// <summary>
        /// Starts true, and only the base GetData(bool) resets it to false. If a subclass replaces
        /// that method without calling base, the public GetData always runs FilterData and
        /// RemoveTableColumns on its result.
        /// </summary>
        private bool _isOverrideGetData = true;

        private string[] _items;
        /// <summary>
        /// Holds the requested items, marked IsInputData, followed by any helper items added
        /// through AddReadItems. It feeds the SELECT column list, the column renaming and
        /// RemoveTableColumns.
        /// </summary>
        private List<Item> _itemList;
        /// <summary>
        /// Set only when SearchCondition is first parsed. It is true if any condition item is
        /// pseudo, which moves filtering from the SQL WHERE into memory.
        /// </summary>
        private bool _isConditionPseudoColumn;

        /// <summary>
        /// Copied by GetData(bool) from its argument. When true, the condition is left out of the
        /// SQL and applied later by FilterData.
        /// </summary>
        private bool _ignoreSQLSearchCondition;
        private bool _pseudoStructureAsTableStructure;
        protected SearchCondition _searchCondition;
        private List<string> _allowedOptions;
        protected string _jsonOptions;
        protected AlriDor.PriveNor.Options.Options _options;
        private DataParser _dataParser;
        /// <summary>
        /// Empty means not resolved yet; see Table.
        /// </summary>
        private string _table = string.Empty;

        protected string _userName = string.Empty;
        protected string _connector = string.Empty;
        public DataRead(APIType aAPIType)
        {
            _APIType = aAPIType;

            this.IsCommonReadData = false;
            _itemList = new List<Item>();
            _allowedOptions = new List<string>();

            // Only the CyviLor type checks user permissions; every other API type skips both
            // Check calls in GetData.
            _checkPermission = aAPIType == APIType.CyviLor;

            // _userName still holds its empty initializer at this point. So whenever
            // Zakaznik.IsCurrent returns true for that code, the per-item permission check is
            // turned off, whatever API type was passed.
            if (Zakaznik.IsCurrent("ALRATO") && string.IsNullOrEmpty(_userName))
                _checkPermission = false;
        }

        public bool IsCommonReadData { get; set; }

        public List<string> AllowedOptionsForGetData { get; set; }
        
        public List<string> AllowedOptionsForInsertData { get; set; }
        
        public List<string> AllowedOptionsForUpdateData { get; set; }
        
        public List<string> AllowedOptionsForDeleteData { get; set; }

        public string UserName => _userName;

        public abstract string ItemGroup { get; }

        /// <summary>
        /// Resolved on first use as the smallest db_t registered in webapi_items for ItemGroup,
        /// with quotes doubled in the literal; SetTable can preset it. Only a non-empty result is
        /// cached, so an empty lookup is repeated on every access.
        /// </summary>
        public string Table
        {
            get
            {
                if (string.IsNullOrEmpty(_table))
                {
                    _table = SqlPrikaz.ExecuteScalarString("SELECT min(db_t) FROM webapi_items WHERE skupina_udaju = '" + this.ItemGroup?.Replace("'", "''") + "'", string.Empty, true);
                }
                return _table;
            }
        }

        /// <summary>
        /// False when the condition or its clause is null, because the lifted comparison null &gt;
        /// 0 yields false. Reading it triggers the lazy parse of SearchCondition.
        /// </summary>
        public bool IsSearchCondition => this.SearchCondition?.SQLWhereClause?.Length > 0;
        
        protected SearchCondition SearchCondition
        {
            get
            {
                // Parsed once from _jsonSearchCriteria, so it must first be read after GetData has
                // stored the criteria; later changes to that field are not picked up. The parse
                // also sets _isConditionPseudoColumn.
                if (_searchCondition == null)
                {
                    var sSearchConditionParser = new SearchConditionParser(_APIType, this.UserName, AreNotPseudoItems, true);
                    _searchCondition = sSearchConditionParser.GetSearchConditionData(_jsonSearchCriteria, this.ItemGroup);
                    _isConditionPseudoColumn = _searchCondition.ItemList.Exists(x => x.Pseudo);
                }
                return _searchCondition;
            }
        }

        protected AlriDor.PriveNor.Options.Options Options
        {
            get
            {
                // Parsed once from _jsonOptions on first access; GetData stores that JSON before
                // the first read.
                if (_options == null)
                {
                    var sOptionsParser = new AlriDor.PriveNor.Options.OptionsParser();
                    _options = sOptionsParser.GetOptions(_jsonOptions);
                }
                return _options;
            }
        }

        public List<Item> ReadItems => _itemList;

        public string Connector => _connector;

        public bool IsConditionPseudoColumn
        {
            get
            {
                // Reading SearchCondition forces the lazy parse, and that parse is what sets
                // _isConditionPseudoColumn. Without it the flag could still hold its default
                // false.
                var jd = this.SearchCondition.JsonSearchCondition;
                return _isConditionPseudoColumn;
            }
        }

        /// <summary>
        /// Passed to both SearchConditionParser and DataParser. It is null in this class unless a
        /// subclass overrides it.
        /// </summary>
        public virtual List<string> AreNotPseudoItems { get; }

        public DataParser DataParser
        {
            get
            {
                if (_dataParser == null)
                {
                    _dataParser = new DataParser(_APIType, this.AreNotPseudoItems);
                }
                return _dataParser;
            }
        }

        /// <summary>
        /// Presets the table so the webapi_items lookup in Table is skipped; an empty string lets
        /// the lookup run again.
        /// </summary>
        public void SetTable(string aTable)
        {
            _table = aTable;
        }

        /// <summary>
        /// Runs a full read for the given user and connector. aItems must be non-empty and name
        /// items of ItemGroup, and for CyviLor the connector must be set and active. Returns null
        /// only when GetData(bool) returns null; otherwise the columns are named by item names.
        /// </summary>
        public DataTable GetData(string aUserName, string aConnector, string[] aItems, string aJsonSearchCriteria, string aOptions = null)
        {
            // The user is published before InitialSettings so that hooks and helpers called later
            // see it.
            Globals.User = aUserName;
            _userName = aUserName;
            _connector = aConnector;
            _items = aItems;
            _jsonSearchCriteria = aJsonSearchCriteria;
            _jsonOptions = aOptions;
            DataTable sResData = null;
            // Runs after the inputs are stored but before validation, so a subclass can still
            // adjust state, for example by calling SetTable.
            InitialSettings();

            if (string.IsNullOrWhiteSpace(this.ItemGroup))
            {
                throw new Exception("Není vyplněna skupina údajů!");
            }
            if (_items == null || _items.Length == 0)
            {
                throw new Exception("Není vyplněn seznam požadovaných položek!");
            }
            // The connector checks apply to CyviLor only; other API types accept an empty
            // connector.
            if (_APIType == APIType.CyviLor && string.IsNullOrEmpty(aConnector))
            {
                throw new Exception("Není vyplněn konektor!");
            }
            else if (_APIType == APIType.CyviLor && !Connectors.IsActive(this.Connector))
            {
                throw new DataAPIException("Není aktivní konektor '" + this.Connector + "'.", ErrCode.None);
            }

            var sPermission = new Permission(_APIType);
            // The item-group SELECT permission is checked for every API type, unlike the per-item
            // checks below, which depend on _checkPermission.
            sPermission.CheckItemGroup(this.ItemGroup, _connector, PermissionType.SELECT);

            // Options are first checked against AllowedOptionsForGetData and then handed to the
            // subclass hook.
            this.Options.CheckAllowedOptions(this.AllowedOptionsForGetData);
            this.OptionsCheck(this.Options);

            // nacteni pozadovanych polozek do vysledku
            foreach (String sItemName in _items)
            {
                // Each requested name becomes an Item with no value and row 0. It is marked
                // IsInputData so its column survives RemoveTableColumns; a name given twice is
                // added twice.
                var sItem = this.DataParser.GetItemByItemName(this.ItemGroup, sItemName, null, 0);
                sItem.IsInputData = true;
                _itemList.Add(sItem);
            }

            if (_checkPermission)
                sPermission.Check(aUserName, _itemList, PermissionType.SELECT);

            // prava uzivatele vzhledem k podmince vyber
            if (_checkPermission && this.SearchCondition.ItemList != null && this.SearchCondition.ItemList.Count > 0)
            {
                // Only items that came from the search criteria are permission-checked, not every
                // entry of the condition's item list.
                var sSearchData = this.SearchCondition.ItemList.FindAll(x => x.IsSearchConditionData);
                sPermission.Check(aUserName, this.ItemGroup, sSearchData, PermissionType.SELECT);
            }

            // data specificka pro pozadovanou operaci
            this.SearchConditionCheck(this.SearchCondition);

            this.PreGetData();

            // The base version clears _isOverrideGetData, which decides the two steps after
            // PostGetData.
            sResData = this.GetData(false);

            if (sResData != null)
            {
                this.PostGetData(ref sResData);
            }

            // Items not marked IsInputData were added only so filtering could work, so their
            // columns have to be removed afterwards.
            var sExistPseudoItems = this.ReadItems.Exists(x => !x.IsInputData);
            // Filtering in memory is needed when the read may not have applied the condition: an
            // overriding read, a pseudo column in the condition, or an explicit skip of the SQL
            // condition. PostGetData runs first, so a subclass can fill pseudo columns before
            // FilterData evaluates them.
            if (_isOverrideGetData || this.IsConditionPseudoColumn || _ignoreSQLSearchCondition)
            {
                sResData = this.FilterData(sResData);
            }

            if (_isOverrideGetData || sExistPseudoItems)
            {
                sResData = this.RemoveTableColumns(sResData);
            }

            return sResData;
        }

        /// <summary>
        /// Metoda vytvori datovou tabulku z hodnot uvedenych v SQL podmince.
        /// Skupiny oddelene OR tvori radky, podminky oddelene AND tvori sloupce.
        /// </summary>
        /// <param name="aSqlCondition"></param>
        /// <returns></returns>
        public DataTable GetDataContainedInSQLCondition(string aSqlCondition)
        {
            // Returns null for a null or empty condition. Each OR group becomes a row, and each
            // AND part becomes a column named by the text before '='. The value is the text after
            // '=', or "NULL" when there is no second piece. Example: "(a=1 AND b=2) OR (a=3)"
            // gives two rows, a="1", b="2" and a="3", b=DBNull.
            DataTable sResData = null;
            if (string.IsNullOrEmpty(aSqlCondition))
                return sResData;

            sResData = new DataTable();

            // rozdelim podle OR na jendotlive skupiny
            var sSqlConditionOR = aSqlCondition.Split(new string[] { "OR" }, StringSplitOptions.None).ToList();
            foreach (var sCondOR in sSqlConditionOR)
            {
                // radek do datove tabulky
                var sDataRow = sResData.NewRow();

                // rozdelim podle AND jendotlive sloupce
                var sSqlConditionAND = sCondOR.Trim().Trim(new char[] { '(', ')' }).Split(new string[] { "AND" }, StringSplitOptions.None).ToList();
                foreach (var sCondAND in sSqlConditionAND)
                {
                    var sSearchConditionAND = sCondAND.Trim().Split(new string[] { "=", "IS NULL" }, StringSplitOptions.None);

                    if (sSearchConditionAND.Length > 0)
                    {
                        String sColumn = sSearchConditionAND[0];
                        String sValue = sSearchConditionAND.Length == 2 ? sSearchConditionAND[1] : "NULL";
                        if (sResData.Columns.Contains(sColumn))
                        {
                            sDataRow[sColumn] = sValue;
                        }
                        else
                        {
                            // sloupec se v datove tabulce nenachazi, nutno jej do vysledku pridat 
                            var sItem = _itemList.Where(x => x.DbColumn == sColumn).FirstOrDefault();
                            // A column is created the first time one of its conditions appears. It
                            // must be the DbColumn of an item already in _itemList, otherwise the
                            // whole call fails.
                            if (sItem == null)
                            {
                                throw new DataException(this.ItemGroup, "V seznamu položek 'Items' nebyla nalezena položka s datovým sloupcem '" + sColumn + "'.", ErrCode.DataException);
                            }

                            sResData.Columns.Add(sColumn, sItem.DbType.GetType());
                            sDataRow[sColumn] = sValue;
                        }
                    }
                }

                // pridam radek do vysledku
                sResData.Rows.Add(sDataRow);
            }

            return sResData;
        }

        /// <summary>
        /// Metoda zajistuje kontrolu obsahu jsonu s volbami
        /// </summary>
        /// <param name="aOptions"></param>
        protected virtual void OptionsCheck(AlriDor.PriveNor.Options.Options aOptions)
        {
        }

        /// <summary>
        /// Metoda zajistuje kontrolu obsahu jsonu s podminkami
        /// </summary>
        /// <param name="aSearchCondition"></param>
        protected virtual void SearchConditionCheck(SearchCondition aSearchCondition)
        {
        }

        /// <summary>
        /// Metoda pro inicializace, ktera je volana pred PreGetData()
        /// </summary>
        protected virtual void InitialSettings()
        {
        }

        /// <summary>
        /// Priprava dat k odeslani
        /// </summary>
        protected virtual void PreGetData()
        {
        }

        /// <summary>
        /// Zpracovani dat po previedeni SQL prikazu
        /// </summary>
        /// <param name="aData"></param>
        protected virtual void PostGetData(ref DataTable aData)
        {
        }

        /// <summary>
        /// Metoda vytvori datovou tabulku s pozadovanou datovou strukturou
        /// </summary>
        /// <param name="aIgnoreSQLSearchCondition"></param>
        /// <returns></returns>
        protected virtual DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable sResult = null;

            // Marks that the base read ran; see _isOverrideGetData.
            _isOverrideGetData = false;
            _ignoreSQLSearchCondition = aIgnoreSQLSearchCondition;

            var sPseudoColumns = new List<string>();

            // pokud podminka obsahuje psoudo sloupce, je potreba tyto nastavit, aby se provedl
            // pozadavek na filtraci v datove tabulce
            if (this.IsSearchCondition)
            {
                // When the condition will be evaluated in memory, its non-pseudo columns must be
                // read too. They are added as helper items not marked IsInputData, so
                // RemoveTableColumns drops them later.
                if (this.IsConditionPseudoColumn || _ignoreSQLSearchCondition)
                {
                    var sItems = this.SearchCondition.ItemList.FindAll(x => !x.Pseudo);
                    foreach (var sItem in sItems)
                    {
                        if (this.ReadItems.Exists(x => x.ItemName == sItem.ItemName) == false)
                        {
                            AddReadItems(sItem, false);
                        }
                    }
                }
            }

            // seznam dat. sloupcu pro SQL dotaz
            sPseudoColumns = this._itemList.FindAll(x => !x.Pseudo)
                                           .Select(x => x.DbColumn)
                                           .ToList();
            // Pseudo items have no database column, so only the other items' columns go into the
            // SELECT list.
            string sColumns = string.Join(",", sPseudoColumns);

            // nazev dostupne tabulky
            string sTable = this.Table;

            string sSQLCommand = "SELECT " + sColumns + " FROM " + sTable;

            // The WHERE clause is used only when a condition exists and can run in SQL; otherwise
            // all rows are read and FilterData narrows them.
            var sUseSQLSearchCondition = this.IsSearchCondition && !this.IsConditionPseudoColumn && !_ignoreSQLSearchCondition;
            if (sUseSQLSearchCondition)
            {
                sSQLCommand += " WHERE " + this.SearchCondition.SQLWhereClause;
            }

            // pokud existuji volby, pridam je do podminky
            var sSQLOptionCondition = this.Options.GetSQLCondition();
            if (!string.IsNullOrEmpty(sSQLOptionCondition))
            {
                // The option condition opens the WHERE when no search clause was added and is
                // otherwise appended with AND. Example: clause "a=@p1" and option "b>0" give "
                // WHERE a=@p1 AND b>0".
                string sCondition = !sUseSQLSearchCondition ? " WHERE " : " AND ";
                sCondition += sSQLOptionCondition;

                sSQLCommand += sCondition;
            }

            // definujeme parametry z inicializačního kroku k definicím jsonu
            var sCommandParam = this.SearchCondition.CommandParameters;

            try
            {
                // The condition's parameters are passed even when the WHERE was left out.
                sResult = SqlPrikaz.ExecuteCommand(sSQLCommand, true, ref sCommandParam, null);

                // pokud se vyhledavaji nektere sloupce, ktere nejsou dostupne v datove tabulce, je potreba je
                // pridat jako pseudo sloupce
                var sPseudoItemList = _itemList.FindAll(x => x.Pseudo);
                // Each pseudo item gets an empty column of its mapped type, so the result has the
                // full requested structure before PostGetData runs.
                foreach (var sItem in sPseudoItemList)
                {
                    Type sType = sItem.DbType.ToType();
                    sResult.Columns.Add(sItem.DbColumn, sType);
                }

                // na zaver je nutno nahradit jmena z db na item nazvy
                var sDataColumns = from col in sResult.Columns.Cast<DataColumn>()
                                   select col;

                // Each result column is renamed from its database column to the item name of the
                // first item with that DbColumn. Pseudo columns were added under their DbColumn so
                // that they are renamed the same way.
                foreach (var col in sDataColumns)
                {
                    // toto jmeno je z DB
                    var sItemName = this._itemList.Where(x => x.DbColumn == col.ColumnName).FirstOrDefault().ItemName;
                    col.ColumnName = sItemName;
                }
            }
            catch (SqlException sEx)
            {
                throw sEx;
            }

            // datove sloupce typu datum, ktere nejsou v datove tabulce typu DateTime, se prevedou na DateTime
            _SetDateTimeType(sResult);

            return sResult;
        }

        /// <summary>
        /// Ze vstupni datove tabulky, vrati radky vyhovujici podmince
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        protected virtual DataTable FilterData(DataTable aData)
        {
            // Returns null for null input, and the input table unchanged when there is no
            // condition.
            if (aData == null)
                return null;

            // pokud zadne podminky nejsou, vracim cele data
            var sOut = aData;

            if (this.IsSearchCondition)
            {
                // filtrace slouzi pro porovnani radku, proto nemusi obsahovat ridici sloupce
                // v takovem pripade je nutno hazet vyjimku
                var sTableColumns = aData.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();
                // Every condition item must exist as a column under its item name, or the Select
                // expression could not be evaluated; the missing names are reported together.
                var sFilterColumns = this.SearchCondition.ItemList.FindAll(x => !sTableColumns.Contains(x.ItemName))
                                                                  .Select(x => x.ItemName)
                                                                  .ToList();
                if (sFilterColumns.Count > 0)
                {
                    throw new DataAPIException("Nelze provést filtraci dat z důvodu chybějících položek v datové struktuře: " + string.Join(", ", sFilterColumns) + ".", ErrCode.None);
                }

                // SelectClauseDataTable is a DataTable.Select expression over item-name columns.
                // CopyToDataTable throws on an empty sequence, so when nothing matches, the input
                // table is cleared instead and keeps its columns.
                var sDataFilter = aData.Select(this.SearchCondition.SelectClauseDataTable);
                if (sDataFilter.Count() > 0)
                    sOut = sDataFilter.CopyToDataTable();
                else
                    sOut.Clear(); // vymazu radky z datove tabulky, ale ponecham strukturu
            }

            return sOut;
        }

        /// <summary>
        /// Metoda odstrani z datove tabulky sloupce, ktere nejsou sucasti pozadovane struktury
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        protected virtual DataTable RemoveTableColumns(DataTable aData)
        {
            // Returns the input as is when it is null or has no columns; otherwise it is changed
            // in place.
            if (aData == null || aData.Columns.Count == 0)
                return aData;

            // Only the columns of requested items (IsInputData) are kept; helper and other columns
            // are dropped.
            var ItemNames = _itemList.FindAll(x => x.IsInputData)
                                     .Select(x => x.ItemName)
                                     .ToList();

            // Iterates from the last column because removing a column shifts the indexes of those
            // after it.
            for (int i = aData.Columns.Count - 1; i >= 0; i--)
            {
                var sColumn = aData.Columns[i];
                var sItemName = sColumn.ColumnName;
                // od posledniho sloupce
                if (ItemNames.Contains(sItemName) == false)
                {
                    // smazu datovy sloupec, ktery neni mezi zadanimi
                    aData.Columns.Remove(sColumn);
                }
            }

            return aData;
        }

        /// <summary>
        /// Přidá položku do seznamu pro čtení
        /// </summary>
        /// <param name="aItemName"></param>
        /// <param name="aCheckExist"></param>
        protected void AddReadItems(string aItemName, bool aCheckExist = false)
        {
            // The new item is not marked IsInputData, so its column is read but later removed by
            // RemoveTableColumns. With aCheckExist false, a name already in the list is added
            // again.
            bool sExist = false;
            if (aCheckExist)
            {
                sExist = this.ReadItems.Exists(x => x.ItemName == aItemName);
            }

            if (!sExist)
            {
                // nacteni struktury, ktera je pozadovana v dotazu
                var sItem = this.DataParser.GetItemByItemName(this.ItemGroup, aItemName, null, 0);
                this.ReadItems.Add(sItem);
            }
        }

        /// <summary>
        /// Přidá položku do seznamu pro čtení
        /// </summary>
        /// <param name="aItem"></param>
        /// <param name="aCheckExist"></param>
        protected void AddReadItems(Item aItem, bool aCheckExist = false)
        {
            // Same as the name overload but takes an already resolved item, as GetData(bool) does
            // for condition items.
            bool sExist = false;
            if (aCheckExist)
            {
                sExist = this.ReadItems.Exists(x => x.ItemName == aItem.ItemName);
            }

            if (!sExist)
            {
                this.ReadItems.Add(aItem);
            }
        }

        // v případě datumu je nutno převést sloupec na typ DateTime
        private void _SetDateTimeType(DataTable aData)
        {
            // Each Date item whose column type does not map to DateTime gets a DateTime column at
            // the same position. Values are copied with Convert.ChangeType and DBNull stays
            // DBNull; then the old column is removed and the new one takes its name. The column
            // must exist under the item name, so this runs after the renaming.
            foreach (var item in this.ReadItems)
            {
                if (item.DbType == DbType.Date)
                {
                    string sColName = item.ItemName;
                    if (aData.Columns[sColName].DataType.ToDbType() != DbType.DateTime)
                    {
                        using (var sColumn = new DataColumn(sColName + "_new", typeof(DateTime)))
                        {
                            int ordinal = aData.Columns[sColName].Ordinal;
                            aData.Columns.Add(sColumn);
                            sColumn.SetOrdinal(ordinal);

                            // Nastavení hodnot pro nový sloupec
                            foreach (DataRow row in aData.Rows)
                            {
                                if (row[sColName] == DBNull.Value)
                                {
                                    row[sColumn.ColumnName] = DBNull.Value;
                                }
                                else
                                {
                                    // Strings are parsed with the current culture; a value that
                                    // cannot be converted throws and ends the read.
                                    row[sColumn.ColumnName] = Convert.ChangeType(row[sColName], TypeCode.DateTime);
                                }
                            }

                            aData.Columns.Remove(sColName);
                            sColumn.ColumnName = sColName;
                        }
                    }
                }
            }
        }
    }
}
