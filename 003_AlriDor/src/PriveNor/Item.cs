/*
 * Item carries one field of an item group: its database table and column, its API names, its
 * DbType and value, and flags for whether it was requested, came from the search criteria or is
 * pseudo. InputData holds the rows a connector sent, each row a list of Items. A row finds items
 * by name or database column, and its richer overloads fall back to webapi_items metadata and a
 * query on the item's table. Typed getters convert DbValue through GetNullOrData.GetValue with a
 * caller default, and ChangeAPIType remaps an item's names between the two API naming schemes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.PriveNor
{
    public class Item
    {
        public string DbTable { get; set; }
        public string DbColumn { get; set; }
        public string DbName { get; set; }
        public string ItemName { get; set; }
        public string ItemGroupName { get; set; }
        public string ItemValue { get; set; }
        public string DbTypeDescription;
        public System.Data.DbType DbType;
        public object DbValue;
        public bool DbNull;
        public string PermissionType;
        public bool IsInputData; // zadane polozky v KSAPI 
        public bool IsSearchConditionData; // true pokud je polozka z param search
        public bool ExistDescriptionOfItem; // existuje popis polozky
        public bool Pseudo;
        public int RowNumber; // Poradove cislo radku - pouze pro vstupni data
        private APIType _APIType;

        public APIType APItype => _APIType;

        public Item(APIType aAPIType)
        {
            _APIType = aAPIType;
        }

        /// <summary>
        /// Does nothing when the type is unchanged. For CyviLor it looks up the group and item
        /// names in webapi_items by db_t and db_c, with quotes doubled, and keeps the current names
        /// when a lookup returns empty. In both branches the stored API type is then updated.
        /// </summary>
        [Obsolete("Tato metoda již postrádá smysl. CyviLor i PriveNor mají sjednocené pojmenování položek a skupin údajů.")]
        public void ChangeAPIType(APIType aNewAPIType)
        {
            if (this.APItype == aNewAPIType)
            {
                return;
            }

            // For PriveNor the database table and column names serve as group and item names.
            if (aNewAPIType == APIType.PriveNor)
            {
                this.ItemGroupName = this.DbTable;
                this.ItemName = this.DbColumn;
            }
            else if (aNewAPIType == APIType.CyviLor)
            {
                var sItemGroupName = SqlPrikaz.ExecuteScalarString("SELECT skupina_udaju FROM webapi_items WHERE db_t = '" + this.DbTable?.Replace("'", "''") + "' AND db_c = '" + this.DbColumn?.Replace("'", "''") + "'", true);
                var sItemName = SqlPrikaz.ExecuteScalarString("SELECT polozka FROM webapi_items WHERE db_t = '" + this.DbTable?.Replace("'", "''") + "' AND db_c = '" + this.DbColumn?.Replace("'", "''") + "'", true);

                if (!string.IsNullOrEmpty(sItemGroupName))
                    this.ItemGroupName = sItemGroupName;
                if (!string.IsNullOrEmpty(sItemName))
                    this.ItemName = sItemName;
            }
            _APIType = aNewAPIType;
        }
    }

    /// <summary>
    /// Třída obsahující data z metody gettData konektoru
    /// </summary>
    public class InputData
    {
        private List<DataRow> _Rows;
        public List<DataRow> Rows
        {
            get
            {
                return _Rows;
            }
        }

        public InputData()
        {
            _Rows = new List<DataRow>();
        }

        public class DataRow
        {
            private APIType _APIType;
            public List<Item> Items;
            public int RowNumber { get; set; }

            public DataRow(APIType aAPIType)
            {
                _APIType = aAPIType;
                Items = new List<Item>();
            }

            /// <summary>
            /// Returns null instead of throwing when Items is null or nothing matches, because the
            /// exception from First is swallowed. By default only items marked IsInputData are
            /// searched.
            /// </summary>
            public Item GetItemByDbColumn(string aDbColumnName, bool aOnlyInputData = true)
            {
                Item res = null;
                try
                {
                    if (aOnlyInputData)
                        res = this.Items?.First(x => x.IsInputData == true && x.DbColumn == aDbColumnName);
                    else
                        res = this.Items?.First(x => x.DbColumn == aDbColumnName);
                }
                catch
                {
                }
                return res;
            }

            /// <summary>
            /// Same rules as GetItemByDbColumn, matching on item name.
            /// </summary>
            public Item GetItem(string aItemName, bool aOnlyInputData = true)
            {
                Item res = null;
                try
                {
                    if (aOnlyInputData)
                        res = this.Items?.First(x => x.IsInputData == true && x.ItemName == aItemName);
                    else
                        res = this.Items?.First(x => x.ItemName == aItemName);
                }
                catch
                {
                }
                return res;
            }

            /// <summary>
            /// First looks for a requested item with that name; if there is none, it reads db_t and
            /// db_c for the name from webapi_items. When the item is still missing, or aOnlyDbValue
            /// asks for the stored value, the value is read from the database through the
            /// table-and-column overload. Returns null when neither the row nor the metadata knows
            /// the item; any failure becomes an ItemException.
            /// </summary>
            public Item GetItem(string aItemGroup, string aItemName, SearchCondition aSearchCondition, bool aOnlyDbValue = false)
            {
                Item res = null;
                try
                {
                    string sDbColumn = null;
                    string sTable = null;

                    // nejprve pokusime cist primo z input dat. Pokud nenajde, tak kouknem primo do METADAT a zjistíme o co se jedná.
                    res = this.GetItem(aItemName);
                    if (res == null)
                    {
                        var sql = $"SELECT db_t, db_c FROM webapi_items WHERE skupina_udaju = '{aItemGroup?.Replace("'", "''")}' AND polozka = '{aItemName?.Replace("'", "''")}'";
                        using (var r = SqlPrikaz.ExecuteReader(sql, (ParametryPrikazu)null))
                        {
                            if (r.Read())
                            {
                                sTable = GetNullOrData.GetString(r, "db_t");
                                sDbColumn = GetNullOrData.GetString(r, "db_c");
                            }
                        }
                    }
                    else
                    {
                        sDbColumn = res.DbColumn;
                        sTable = res.DbTable;
                    }

                    if (aOnlyDbValue || res == null)
                    {
                        if (sTable != null && sDbColumn != null)
                        {
                            res = this.GetItem(aItemGroup, sTable, sDbColumn, aSearchCondition, aOnlyDbValue);
                        }
                    }

                }
                catch
                {
                    throw new ItemException(aItemGroup, aItemName, "Nepodařilo se načíst položku.", ErrCode.DataException);
                }
                return res;
            }

            /// <summary>
            /// Throws ItemException when the item is missing or its DbValue is null; the missing
            /// case takes the group name from the row's first item.
            /// </summary>
            public Item GetRequiredItem(string aItemName, bool aOnlyInputData = true)
            {
                var sRes = this.GetItem(aItemName, aOnlyInputData);

                if (sRes == null)
                {
                    throw new ItemException(this.Items?.First()?.ItemGroupName, aItemName, "Není vyplněn požadovaný údaj.", ErrCode.DataException);
                }

                if (sRes.DbValue == null)
                {
                    throw new ItemException(sRes, "Není vyplněn požadovaný údaj.", ErrCode.DataException);
                }

                return sRes;
            }

            /// <summary>
            /// Unless aOnlyDbValue is set, any item of the row with that column is returned,
            /// requested or not. Otherwise the value comes from SELECT column FROM table WHERE the
            /// condition's clause, run with its parameters; an empty clause gives null. The value
            /// is wrapped by DataParser, falling back to an extra String item, and a RowException
            /// is thrown if neither yields one. aSearchCondition must not be null.
            /// </summary>
            public Item GetItem(string aItemGroup, string aTable, string aDbColumnName, SearchCondition aSearchCondition, bool aOnlyDbValue = false)
            {
                Item res = null;
                if (!aOnlyDbValue)
                    res = this.GetItemByDbColumn(aDbColumnName, false);

                if (res == null)
                {
                    if (string.IsNullOrEmpty(aSearchCondition.SQLWhereClause))
                        return null;

                    var sSQLCommand = "SELECT " + aDbColumnName + " FROM " + aTable + " WHERE " + aSearchCondition.SQLWhereClause;

                    var sCommandParam = aSearchCondition.CommandParameters;
                    var sValue = SqlPrikaz.ExecuteScalar(sSQLCommand, ref sCommandParam);
                    // A parser with no not-pseudo list is created just for this lookup.
                    var sDataParser = new DataParser(_APIType, null);

                    res = sDataParser.GetItemByDbColumn(aItemGroup, aDbColumnName, sValue, this.RowNumber);
                    if (res == null)
                    {
                        res = sDataParser.GetItemExtra(aItemGroup, aDbColumnName, aTable, aDbColumnName, DbType.String, sValue, this.RowNumber);
                    }

                    if (res == null)
                    {
                        throw new RowException(this.RowNumber, "Nelze definovat požadovanou datovou strukturu.", ErrCode.DataException);
                    }
                }
                return res;
            }

            /// <summary>
            /// Returns aEmpty when the column has no item; otherwise DbValue is converted by
            /// GetNullOrData.GetValue with aEmpty as its fallback.
            /// </summary>
            public T GetItemValueByDbColumn<T>(string aDbColumnName, T aEmpty = default, bool aOnlyInputData = true)
            {
                var sItem = this.GetItemByDbColumn(aDbColumnName, aOnlyInputData);
                if (sItem == null)
                    return aEmpty;
                return GetNullOrData.GetValue<T>(sItem.DbValue, aEmpty);
            }

            /// <summary>
            /// Same as GetItemValueByDbColumn, keyed by item name.
            /// </summary>
            public T GetItemValue<T>(string aItemName, T aEmpty = default, bool aOnlyInputData = true)
            {
                var sItem = this.GetItem(aItemName, aOnlyInputData);
                if (sItem == null)
                    return aEmpty;
                return GetNullOrData.GetValue<T>(sItem.DbValue, aEmpty);
            }

            /// <summary>
            /// Like GetItemValue, but a missing item throws a RowException when ifMissingRaiseException is set.
            /// </summary>
            public T GetItemValue<T>(string aItemName, T defaultValue, bool ifMissingRaiseException, bool aOnlyInputData = true)
            {
                // With ifMissingRaiseException false, this behaves like the overload taking only a
                // default.
                var sItem = this.GetItem(aItemName, aOnlyInputData);
                if (sItem == null)
                {
                    if (ifMissingRaiseException)
                        throw new RowException(this.RowNumber, "Chybí položka " + aItemName + ".");
                    return defaultValue;
                }
                return GetNullOrData.GetValue<T>(sItem.DbValue, defaultValue);
            }
        }
    }

    public static class ItemExtension
    {
        /// <summary>
        /// aItem must not be null; the value is converted the same way as in the row getters.
        /// </summary>
        public static T GetValue<T>(this Item aItem, T aEmpty = default)
        {
            return GetNullOrData.GetValue<T>(aItem.DbValue, aEmpty);
        }
    }
}
