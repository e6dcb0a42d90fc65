using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design.Serialization;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Kolekce rozšíření sloupců systémů DetailView
    /// </summary>
    [ToolboxItem(false)]
    public class DetailViewFieldCollection : IList<DVField>
    {
        /// <summary>
        /// List of DVField instances defined in collection.
        /// </summary>
        private List<DVField> _fields = new List<DVField>();



        /// <summary>
        /// Null by default, matching its DefaultValue attribute.
        /// </summary>
        private string _title;

        /// <summary>
        /// Nadpis
        /// </summary>
        [Description("Nadpis"), Category("Appearance"), DefaultValue((string)null), NotifyParentProperty(true)]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Seznam položek
        /// </summary>
        [Description("Seznam položek"), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), MergableProperty(false)]
        public List<DVField> Fields
        {
            // Returns the same list the IList members work on, so changes made through either one
            // show up in both. There is no setter because serialization fills this list in place.
            get { return _fields; }
        }

        /// <summary>
        /// Starts at Unit.Empty to match the DefaultValue attribute, so an unset width counts as
        /// the default.
        /// </summary>
        Unit _dataHeaderWidth = Unit.Empty;
        /// <summary>
        /// Šířka hlavičky datových položek
        /// </summary>
        [Description("Šířka hlavičky datových položek"), Category("Layout"), DefaultValue(typeof(Unit), ""), NotifyParentProperty(true)]
        public Unit DataHeaderWidth
        {
            get { return _dataHeaderWidth; }
            set { _dataHeaderWidth = value; }
        }

        TableStyle _style;
        /// <summary>
        /// Styl skupiny položek
        /// </summary>
        [Description("Styl skupiny položek"), Category("Style"), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableStyle Style
        {
            // Creates the style on first read, so markup and designer serialization, which fill it
            // in place, always get an object. Setting it to null only means the next read makes a
            // new empty one.
            get { if (_style == null) _style = new TableStyle(); return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// Implements the IList.IndexOf method by returning the '_fields'
        /// collection's index of the given item.
        /// </summary>
        public int IndexOf(DVField item)
        {
            return _fields.IndexOf(item);
        }

        /// <summary>
        /// Implements the IList.Insert method by inserting the given item into
        /// the '_fields' collection at the given index.
        /// </summary>
        public void Insert(int index, DVField item)
        {
            // An index equal to Count appends. Anything outside 0..Count throws
            // ArgumentOutOfRangeException.
            _fields.Insert(index, item);
        }

        /// <summary>
        /// Implements the IList.RemoveAt method by removing the item located at
        /// the given index from the '_fields' collection.
        /// </summary>
        public void RemoveAt(int index)
        {
            _fields.RemoveAt(index);
        }

        /// <summary>
        /// Implements the IList.Item[Int32] indexer.
        /// </summary>
        public DVField this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException unless 0 <= index < Count.
                return _fields[index];
            }
            set
            {
                _fields[index] = value;
            }
        }

        /// <summary>
        /// Implements the ICollection.Add method by appending the given item to 
        /// the end of this fields (_fields property) collection.
        /// </summary>
        public void Add(DVField item)
        {
            // Duplicates are not rejected. The same field can be added more than once.
            _fields.Add(item);
        }

        /// <summary>
        /// Implements the ICollection.Clear method by removing all elements from 
        /// the '_fields' collection.
        /// </summary>
        public void Clear()
        {
            _fields.Clear();
        }

        /// <summary>
        /// Implements the ICollection.Contains method by returning a value indicating whether
        /// the '_fields' collection contains the given item.
        /// </summary>
        public bool Contains(DVField item)
        {
            return _fields.Contains(item);
        }

        /// <summary>
        /// Implements the ICollection.CopyTo method by copying the element in this
        /// fields (_fields property) collection to the array provided,
        /// starting at the arrayindex provided.
        /// </summary>
        public void CopyTo(DVField[] array, int arrayIndex)
        {
            // Throws if the array has fewer than Count slots from arrayIndex onward.
            _fields.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Implements the ICollection.Count property by returning the number of
        /// elements in the '_fields' collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _fields.Count;
            }
        }

        /// <summary>
        /// Implements the ICollection.IsReadOnly property by returning a 
        /// value indicating whether this object is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Always false, so adding, removing and replacing fields are always allowed.
                return false;
            }
        }

        /// <summary>
        /// Implements the ICollection.Remove method by removing the first occurrence
        /// of the given item in the '_fields' collection.
        /// </summary>
        public bool Remove(DVField item)
        {
            // Returns false when the item is absent. With duplicates, only the first match is
            // removed.
            return _fields.Remove(item);
        }

        #region IEnumerable Members

        /// <summary>
        /// Implements the IEnumerable.GetEnumerator method by returning an IEnumerator
        /// using default functionality of List class.
        /// </summary>
        public IEnumerator<DVField> GetEnumerator()
        {
            // The List enumerator throws if fields are added or removed while it is in use.
            return _fields.GetEnumerator();
        }

        /// <summary>
        /// Implements the IEnumerable.GetEnumerator method by returning an IEnumerator
        /// using default functionality of List class.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        #endregion
    }
}
