/*
 * Holds a parsed search condition in three forms: the source JSON, a parameterised SQL WHERE
 * clause with its CommandParameters, and a DataTable.Select expression, along with the Items it
 * refers to. The constructor creates empty parameter, condition-parameter and item collections, so
 * a new instance has no clause and no items.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor
{
    /// <summary>
    /// Trida reprezentujici vstup z parametru pro zjištění SQL prikazu z podmínky JSON
    /// </summary>
    public class SearchCondition
    {
        public SearchCondition()
        {
            CommandParameters = new Data.ParametryPrikazu();
            ConditionParamsList = new List<ConditionParams>();
            ItemList = new List<Item>();
        }

        public string JsonSearchCondition { get; set; }

        public string JsonRowPermissionCondition { get; set; }

        /// <summary>
        /// True only for a non-null, non-empty row-permission JSON string.
        /// </summary>
        public bool IsRowPermission => JsonRowPermissionCondition?.Length > 0;

        public Data.ParametryPrikazu CommandParameters { get; set; }

        public string SQLWhereClause { get; set; }

        public string SQlWhereClauseWithoutParams { get; set; }

        public string SelectClauseDataTable { get; set; }

        public List<ConditionParams> ConditionParamsList { get; set; }

        public List<Item> ItemList { get; set; }

        /// <summary>
        /// Returns the items with that DbColumn, or an empty list when none match. When ItemList is
        /// null, the null-conditional call replaces the initial empty list, so null is returned.
        /// </summary>
        public List<Item> GetItems(string aDbColumnName)
        {
            List<Item> sItems = new List<Item>();
            try
            {
                sItems = this.ItemList?.FindAll(x => x.DbColumn == aDbColumnName);
            }
            catch
            {

            }
            return sItems;
        }

        /// <summary>
        /// Vlastnost, ktera signalizuje, ze podminka obsahuje pseudo sloupce
        /// </summary>
        public bool ContainsPseudoColumns
        {
            // False when ItemList is null or holds no pseudo item.
            get
            {
                if (ItemList != null)
                {
                    return ItemList.Exists(x => x.Pseudo);
                }

                return false;
            }
        }
    }
}
