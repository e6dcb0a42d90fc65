/*
 * Holds SimpleSourceColumn items in the untyped list from CollectionBase, adding typed access and
 * lookup by column name.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.ComponentModel;

namespace AlriDor.WebControls.SimpleDataSource
{
    public class SimpleSourceColumnCollection : System.Collections.CollectionBase
    {
        public SimpleSourceColumnCollection()
        {

        }
        /// <summary>
        /// NotifyParentProperty tells the designer that edits made through this indexer also change
        /// the owning property; the getter's cast throws for an item of another type.
        /// </summary>
        [NotifyParentProperty(true)]
        public SimpleSourceColumn this[int index]
        {
            get { return ((SimpleSourceColumn)List[index]); }
            set { List[index] = value; }
        }
        /// <summary>
        /// Returns the index the column was stored at, which equals the former Count.
        /// </summary>
        public int Add(SimpleSourceColumn column) { return (List.Add(column)); }
        public void Insert(int index, SimpleSourceColumn column) { List.Insert(index, column); }
        public void Remove(SimpleSourceColumn column) { List.Remove(column); }
        public bool Contains(SimpleSourceColumn column) { return (List.Contains(column)); }
        /// <summary>
        /// Scans in order with case-sensitive equality: with duplicate names the first wins, and
        /// with no match it returns null.
        /// </summary>
        public SimpleSourceColumn FindColumn(string ColumnName)
        {
            foreach (SimpleSourceColumn column in this)
            {
                if (ColumnName == column.ColumnName) return column;
            }
            return null;
        }
        public int IndexOf(SimpleSourceColumn item)
        {
            return this.List.IndexOf(item);
        }
        public void CopyTo(SimpleSourceColumn[] array, int index)
        {
            this.List.CopyTo(array, index);
        }
    }
}
