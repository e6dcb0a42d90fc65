/*
 * Writes API input into the table of an item group. WriteData stores the call's user, connector,
 * condition and options, checks the group, connector, operation flags, options and group
 * permission, then either deletes by the search condition or parses the JSON rows and passes each
 * through _checkRow before InsertData or UpdateData. A subclass supplies the column lists and
 * flags and may override the hooks and the three virtual write methods. Hooks run in this order:
 * StartDataCheck once, UpdateSearchConditionCheck or PreInsertData once, then per row
 * StartRowCheck, PreItemCheck and ItemCheck per item, RowCheck, PreInsertRow and PostInsertRow or
 * PostUpdateRow around the write, and PostInsertData once at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.PriveNor
{
    /// <summary>
    /// Skupina údajů, kterou lze přes API i zapisovat: vložení, změna a výmaz řádků tabulky
    /// skupiny. Potomek určuje klíčové, sériové a neměnné sloupce a kontroly; WriteData vstupní
    /// JSON rozloží na řádky, zkontroluje je a zapíše (při DataValidationOnly jen zkontroluje).
    /// </summary>
    public abstract class DataWrite : DataRead
    {
        /// <summary>
        /// Kept for the CyviLor API type, which alone requires an active connector and per-row item
        /// permissions.
        /// </summary>
        private readonly APIType _apiType;
        /// <summary>
        /// Shared by WriteData, _delete and ListChangedData; cleared at the start of each WriteData
        /// call so it reflects only that call.
        /// </summary>
        private readonly List<List<Item>> _changedData = new List<List<Item>>();

        public DataWrite(APIType aAPIType) : base(aAPIType)
        {
            _apiType = aAPIType;
            // By default inserting and updating are allowed, deleting is not, a delete may hit at
            // most one row, and an update needs a search condition.
            CanBeInsert = true;
            CanBeUpdate = true;
            CanBeDelete = false;
            DeleteOnlyOneRow = true;
            IgnoreSearchCriteriaUpdate = false;
        }

        #region nastavení potomka
        /// <summary>Položky, které se doplní do vkládaného řádku přes AddingInitialValue, když chybí.</summary>
        public abstract List<string> InitialValues { get; }

        /// <summary>Sloupce, které určují řádek (podmínka změny bez search criteria).</summary>
        public abstract List<string> KeyColumns { get; }

        /// <summary>Sloupce, které se změnou nepřepisují.</summary>
        public abstract List<string> NoUpdateColumns { get; }

        /// <summary>Sloupce s hodnotou generovanou při vložení (sekvence).</summary>
        public abstract List<string> SerialColumns { get; }

        /// <summary>Položky, které musí vkládaný řádek obsahovat.</summary>
        public virtual List<string> MandatoryItems => new List<string>();

        /// <summary>Doplní hodnotu položky z InitialValues, která ve vkládaném řádku chybí (skupina bez výchozích hodnot nic nedoplní).</summary>
        public virtual void AddingInitialValue(InputData.DataRow aRow, ref Item aItem) { }

        /// <summary>
        /// Set by WriteData and read by _checkRow to choose between insert and update checks.
        /// </summary>
        public OperationType Operation { get; private set; }

        /// <summary>
        /// When true, every check and hook up to RowCheck still runs, PreInsertData included, but
        /// nothing is written, ListChangedData stays empty and PostInsertData is skipped.
        /// </summary>
        public bool DataValidationOnly { get; set; }

        public bool CanBeInsert { get; set; }

        public bool CanBeUpdate { get; set; }

        public bool CanBeDelete { get; set; }

        /// <summary>Výmaz smí zasáhnout nejvýš jeden řádek.</summary>
        public bool DeleteOnlyOneRow { get; set; }

        /// <summary>Skupina bez vlastní tabulky (zápis řeší potomek), počet řádků k výmazu se v tabulce nezjišťuje.</summary>
        public bool IsPseudoItemGroup { get; set; }

        /// <summary>Změna se řídí klíčovými sloupci řádku místo search criteria.</summary>
        public bool IgnoreSearchCriteriaUpdate { get; set; }

        /// <summary>Položky zapsaných řádků (po vložení i s vygenerovanými hodnotami).</summary>
        public List<List<Item>> ListChangedData => _changedData;
        #endregion

        #region háčky potomka
        protected virtual void StartDataCheck(InputData aData) { }
        protected virtual void StartRowCheck(InputData.DataRow aRow) { }
        protected virtual void PreItemCheck(InputData.DataRow aRow, Item aItem) { }
        protected virtual void ItemCheck(InputData.DataRow aRow, Item aItem) { }
        protected virtual void RowCheck(InputData.DataRow aRow) { }
        protected virtual void PreInsertData(InputData aData) { }
        protected virtual void PostInsertData() { }
        /// <summary>
        /// The row is passed by ref, so a subclass may replace it; the replacement is what gets
        /// inserted, passed to PostInsertRow and recorded.
        /// </summary>
        protected virtual void PreInsertRow(ref InputData.DataRow aRow) { }
        protected virtual void PostInsertRow(InputData.DataRow aRow) { }
        protected virtual void PostUpdateRow(InputData.DataRow aRow) { }
        protected virtual void UpdateSearchConditionCheck(SearchCondition aSearchCondition) { }
        protected virtual void DeleteSearchConditionCheck(SearchCondition aSearchCondition) { }
        protected virtual void DeleteSearchConditionItemCheck(Item aItem) { }
        #endregion

        /// <summary>
        /// Zápis dat skupiny: aJsonData jsou řádky, aJsonCondition podmínka změny a výmazu.
        /// </summary>
        public void WriteData(string aUserName, string aConnector, string aJsonData, string aJsonCondition, OperationType aOperationType, string aOptions = null)
        {
            Globals.User = aUserName;
            _userName = aUserName;
            _connector = aConnector;
            _jsonSearchCriteria = aJsonCondition;
            _jsonOptions = aOptions;
            Operation = aOperationType;
            // Clearing here keeps rows from an earlier call on the same instance out of
            // ListChangedData.
            _changedData.Clear();
            InitialSettings();

            // ItemGroup has to be set by the time InitialSettings returns; without it nothing else
            // is checked.
            if (string.IsNullOrWhiteSpace(ItemGroup))
                throw new Exception("Není vyplněna skupina údajů!");
            if (_apiType == APIType.CyviLor && string.IsNullOrEmpty(aConnector))
                throw new Exception("Není vyplněn konektor!");
            if (_apiType == APIType.CyviLor && !Connectors.IsActive(aConnector))
                throw new DataAPIException("Není aktivní konektor '" + aConnector + "'.", ErrCode.None);

            PermissionType permission;
            // Each operation maps to its permission type, its allowed options and its Can flag;
            // any other OperationType is rejected before any data is parsed.
            switch (aOperationType)
            {
                case OperationType.Insert:
                    permission = PermissionType.INSERT;
                    Options.CheckAllowedOptions(AllowedOptionsForInsertData);
                    if (!CanBeInsert)
                        throw new DataException(ItemGroup, "Do skupiny údajů nelze vkládat.");
                    break;
                case OperationType.Update:
                    permission = PermissionType.UPDATE;
                    Options.CheckAllowedOptions(AllowedOptionsForUpdateData);
                    if (!CanBeUpdate)
                        throw new DataException(ItemGroup, "Skupinu údajů nelze měnit.");
                    break;
                case OperationType.Delete:
                    permission = PermissionType.DELETE;
                    Options.CheckAllowedOptions(AllowedOptionsForDeleteData);
                    if (!CanBeDelete)
                        throw new DataException(ItemGroup, "Ze skupiny údajů nelze mazat.");
                    break;
                default:
                    throw new DataException(ItemGroup, "Zápis dat nepodporuje operaci " + aOperationType + ".");
            }
            Permission sPermission = new Permission(_apiType);
            // The group-level permission is checked once for the whole call, before rows are
            // parsed; per-item permissions follow in _checkRow.
            sPermission.CheckItemGroup(ItemGroup, _connector, permission);
            OptionsCheck(Options);

            // A delete is driven by the search condition alone; aJsonData is not parsed.
            if (aOperationType == OperationType.Delete)
            {
                _delete(sPermission);
                return;
            }

            InputData data = DataParser.GetInputData(aJsonData, ItemGroup);
            StartDataCheck(data);
            if (aOperationType == OperationType.Update)
            {
                // With IgnoreSearchCriteriaUpdate the condition is neither required nor used, and
                // UpdateData finds each row through KeyColumns instead.
                if (!IgnoreSearchCriteriaUpdate)
                {
                    if (!IsSearchCondition)
                        throw new DataException(ItemGroup, "Změna dat vyžaduje podmínku.");
                    UpdateSearchConditionCheck(SearchCondition);
                }
            }
            else
            {
                PreInsertData(data);
            }

            // Rows are checked and written one by one, so the loop stops at the first row that
            // fails and earlier rows have already gone through InsertData or UpdateData.
            foreach (InputData.DataRow row in data.Rows)
            {
                // Copied into a local because the foreach variable cannot be passed by ref to
                // PreInsertRow.
                InputData.DataRow sRow = row;
                _checkRow(sRow, sPermission, permission);
                if (DataValidationOnly)
                    continue;
                if (aOperationType == OperationType.Insert)
                {
                    PreInsertRow(ref sRow);
                    InsertData(sRow);
                    PostInsertRow(sRow);
                }
                else
                {
                    UpdateData(sRow, IgnoreSearchCriteriaUpdate ? null : SearchCondition);
                    PostUpdateRow(sRow);
                }
                // Recorded after the write, so an inserted row's list already contains the
                // generated serial value.
                _changedData.Add(sRow.Items);
            }
            if (aOperationType == OperationType.Insert && !DataValidationOnly)
                PostInsertData();
        }

        // Kontroly jednoho řádku: doplnění výchozích hodnot, povinné položky, práva, kontroly potomka.
        private void _checkRow(InputData.DataRow aRow, Permission aPermission, PermissionType aPermissionType)
        {
            StartRowCheck(aRow);
            if (Operation == OperationType.Insert)
            {
                // Only items absent from the row are filled: GetItemByItemName builds the item
                // with a null value, the hook may set or null it, and a null item is not added.
                foreach (string name in InitialValues)
                {
                    if (aRow.GetItem(name, false) != null)
                        continue;
                    Item item = DataParser.GetItemByItemName(ItemGroup, name, null, aRow.RowNumber);
                    AddingInitialValue(aRow, ref item);
                    if (item != null)
                        aRow.Items.Add(item);
                }
                // Runs after the initial values are filled, so a default satisfies the rule; a
                // missing item, a DbNull flag, a null value and DBNull all count as missing.
                foreach (string name in MandatoryItems)
                {
                    Item item = aRow.GetItem(name, false);
                    if (item == null || item.DbNull || item.DbValue == null || item.DbValue == DBNull.Value)
                        throw new RowException(aRow.RowNumber, "Chybí povinná položka " + name + ".");
                }
            }
            else
            {
                // On update, an input item on a NoUpdateColumns column is rejected unless that
                // column is also a key, because key columns only identify the row; the first match
                // throws.
                foreach (Item item in aRow.Items.Where(i => i.IsInputData && _obsahuje(NoUpdateColumns, i.DbColumn) && !_obsahuje(KeyColumns, i.DbColumn)))
                    throw new ItemException(item, "Položku nelze měnit.");
            }
            // Per-item permission is checked only for CyviLor with a user name, and only for items
            // that came from the input.
            if (_apiType == APIType.CyviLor && !string.IsNullOrEmpty(UserName))
                aPermission.Check(UserName, aRow.Items.FindAll(i => i.IsInputData), aPermissionType);
            // ToList takes a snapshot, so the item hooks may add to or remove from aRow.Items
            // without breaking the loop.
            foreach (Item item in aRow.Items.ToList())
            {
                PreItemCheck(aRow, item);
                ItemCheck(aRow, item);
            }
            RowCheck(aRow);
        }

        private void _delete(Permission aPermission)
        {
            if (!IsSearchCondition)
                throw new DataException(ItemGroup, "Výmaz dat vyžaduje podmínku.");
            DeleteSearchConditionCheck(SearchCondition);
            foreach (Item item in SearchCondition.ItemList)
                DeleteSearchConditionItemCheck(item);
            // Pseudo groups have no table to count in, so the one-row limit is not enforced for
            // them.
            if (DeleteOnlyOneRow && !IsPseudoItemGroup)
            {
                // The count gets its own copy of the parameters because the call takes the list by
                // ref, leaving the condition's list intact for DeleteData.
                ParametryPrikazu par = _kopie(SearchCondition.CommandParameters);
                int pocet = Convert.ToInt32(SqlPrikaz.ExecuteScalar("SELECT COUNT(*) FROM " + Table + " WHERE " + SearchCondition.SQLWhereClause, ref par));
                // For example a condition matching 3 rows throws with "(3)"; 0 or 1 matching rows
                // pass, so deleting nothing is allowed.
                if (pocet > 1)
                    throw new DataException(ItemGroup, "Podmínce výmazu odpovídá více řádků (" + pocet + ").");
            }
            if (!DataValidationOnly)
            {
                DeleteData(SearchCondition);
                // What is recorded is the condition's items, not the deleted rows.
                _changedData.Add(SearchCondition.ItemList);
            }
        }

        #region zápis do databáze
        /// <summary>
        /// Vloží řádek do tabulky skupiny; hodnoty sériových sloupců doplní do řádku. Vrací počet
        /// vložených řádků.
        /// </summary>
        protected virtual int InsertData(InputData.DataRow aRow)
        {
            // Pseudo items, items without a column and serial columns are left out, and when
            // several items map to one column only the first is kept.
            List<Item> items = aRow.Items.Where(i => !i.Pseudo && !string.IsNullOrEmpty(i.DbColumn) && !_obsahuje(SerialColumns, i.DbColumn))
                                         .GroupBy(i => i.DbColumn).Select(g => g.First()).ToList();
            ParametryPrikazu par = new ParametryPrikazu();
            foreach (Item item in items)
                par.Add(_parametr("i_", item));
            // Only the first serial column is filled by the sequence; any further serial columns
            // are left out of the insert altogether.
            string serial = SerialColumns.FirstOrDefault();
            List<string> columns = items.Select(i => i.DbColumn).ToList();
            List<string> values = items.Select(i => "@i_" + i.DbColumn).ToList();
            // Without a serial column the row count from the plain insert is returned.
            if (serial == null)
            {
                return SqlPrikaz.ExecuteNonQuery("INSERT INTO " + Table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")", ref par);
            }
            columns.Insert(0, serial);
            // The serial column goes first with a {0} placeholder left for InsertWithSerial, which
            // returns the new id.
            values.Insert(0, "{0}");
            int id = SqlPrikaz.InsertWithSerial("INSERT INTO " + Table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")", Table, serial, ref par);
            // The id is written back to the row's item, which is created from the group definition
            // when the row lacks it; if the group defines no item for that column, the row does
            // not show the id.
            Item serialItem = aRow.GetItemByDbColumn(serial, false);
            if (serialItem == null)
            {
                serialItem = DataParser.GetItemByDbColumn(ItemGroup, serial, id, aRow.RowNumber);
                if (serialItem != null)
                    aRow.Items.Add(serialItem);
            }
            if (serialItem != null)
            {
                serialItem.DbValue = id;
                serialItem.DbNull = false;
                serialItem.ItemValue = id.ToString();
            }
            // Returns 1 whenever the serial insert returns, without using an affected-row count.
            return 1;
        }

        /// <summary>
        /// Změní řádky tabulky skupiny: zadané položky kromě klíčových, sériových a neměnných
        /// sloupců. Bez podmínky se řádek určí klíčovými sloupci. Vrací počet změněných řádků.
        /// </summary>
        protected virtual int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
        {
            // Only input items are set; key, serial and NoUpdateColumns columns are never in SET,
            // and duplicate columns keep the first item.
            List<Item> items = aRow.Items.Where(i => i.IsInputData && !i.Pseudo && !string.IsNullOrEmpty(i.DbColumn) && !_obsahuje(KeyColumns, i.DbColumn)
                                                     && !_obsahuje(SerialColumns, i.DbColumn) && !_obsahuje(NoUpdateColumns, i.DbColumn))
                                         .GroupBy(i => i.DbColumn).Select(g => g.First()).ToList();
            // With nothing to set no SQL is run and 0 is returned.
            if (items.Count == 0)
                return 0;
            ParametryPrikazu par = new ParametryPrikazu();
            foreach (Item item in items)
                par.Add(_parametr("u_", item));
            string where;
            if (aSearchCondition != null && !string.IsNullOrEmpty(aSearchCondition.SQLWhereClause))
            {
                where = aSearchCondition.SQLWhereClause;
                // The condition's parameters are copied and appended, leaving the
                // SearchCondition's own list as it was for the next row.
                par.AddRange(_kopie(aSearchCondition.CommandParameters));
            }
            else
            {
                List<string> keys = new List<string>();
                // For KeyColumns A and B this builds "A = @k_A AND B = @k_B"; a key item with a
                // null value becomes DBNull, and "= NULL" matches no row.
                foreach (string key in KeyColumns)
                {
                    Item item = aRow.GetItemByDbColumn(key, false);
                    if (item == null)
                        throw new RowException(aRow.RowNumber, "Chybí klíčová položka " + key + ".");
                    par.Add(_parametr("k_", item));
                    keys.Add(key + " = @k_" + key);
                }
                if (keys.Count == 0)
                    throw new DataException(ItemGroup, "Změna dat vyžaduje podmínku.");
                where = string.Join(" AND ", keys);
            }
            // Returns the affected row count, which WriteData does not check.
            return SqlPrikaz.ExecuteNonQuery("UPDATE " + Table + " SET " + string.Join(", ", items.Select(i => i.DbColumn + " = @u_" + i.DbColumn)) + " WHERE " + where, ref par);
        }

        /// <summary>
        /// Smaže řádky tabulky skupiny podle podmínky. Vrací počet smazaných řádků.
        /// </summary>
        protected virtual int DeleteData(SearchCondition aSearchCondition)
        {
            ParametryPrikazu par = _kopie(aSearchCondition.CommandParameters);
            return SqlPrikaz.ExecuteNonQuery("DELETE FROM " + Table + " WHERE " + aSearchCondition.SQLWhereClause, ref par);
        }
        #endregion

        private static bool _obsahuje(List<string> list, string column)
        {
            // A null list contains nothing, and column names are compared ignoring case.
            return list != null && list.Exists(x => string.Equals(x, column, StringComparison.OrdinalIgnoreCase));
        }

        private static VelmeZo _parametr(string predpona, Item item)
        {
            // The DbNull flag or a null value both become DBNull.Value; the parameter is named
            // prefix plus column, as used in the SQL text.
            object hodnota = (item.DbNull || item.DbValue == null) ? DBNull.Value : item.DbValue;
            return new VelmeZo(predpona + item.DbColumn, hodnota, item.DbType);
        }

        private static ParametryPrikazu _kopie(ParametryPrikazu par)
        {
            ParametryPrikazu kopie = new ParametryPrikazu();
            if (par != null)
                kopie.AddRange(par);
            return kopie;
        }
    }
}
