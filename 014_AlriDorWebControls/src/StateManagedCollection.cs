/*
 * Adds typed indexing, adding and enumeration for items of type T to the view-state-aware
 * StateManagedCollection, and tells the base class how to recreate items and mark them dirty when
 * state is loaded.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Typed collection of items that keep their state in the view state of the owning control.
    /// </summary>
    public class StateManagedCollection<T> : StateManagedCollection, IEnumerable<T> where T : class, IStateManagedItem, new()
    {
        public T this[int index]
        {
            get { return (T)((System.Collections.IList)this)[index]; }
        }

        public int Add(T item)
        {
            return ((System.Collections.IList)this).Add(item);
        }

        /// <summary>
        /// The index is ignored because T is the only known type, which is why T needs a
        /// parameterless constructor.
        /// </summary>
        protected override object CreateKnownType(int index)
        {
            return new T();
        }

        protected override Type[] GetKnownTypes()
        {
            return new Type[] { typeof(T) };
        }

        protected override void SetDirtyObject(object o)
        {
            ((IStateManagedItem)o).SetDirty();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            foreach (object o in this)
                yield return (T)o;
        }
    }
}
