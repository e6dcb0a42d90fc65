/*
 * Cancellable event data that carries the index of the grid row a new-row or insert request refers
 * to; it starts uncancelled, and the index is fixed at construction.
 */
using System.ComponentModel;

namespace AlriDor.WebControls
{
    public class GridViewInsertEventArgs : CancelEventArgs
    {
        #region Private Members

        private int _rowIndex;

        #endregion

        #region Public Properties

        public int RowIndex
        {
            get
            {
                return _rowIndex;
            }
        }

        #endregion

        #region Constructors

        public GridViewInsertEventArgs(int rowIndex)
            : base(false)
        {
            _rowIndex = rowIndex;
        }

        #endregion
    }
}
