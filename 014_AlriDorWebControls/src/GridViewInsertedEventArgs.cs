/*
 * Event data raised after an insert; a handler that sets KeepInEditMode to true stops the grid
 * from closing its insert row.
 */
using System;

namespace AlriDor.WebControls
{
    public class GridViewInsertedEventArgs : EventArgs
    {
        public bool KeepInEditMode
        {
            get
            {
                return _keepInEditMode;
            }
            set
            {
                _keepInEditMode = value;
            }
        }

        private bool _keepInEditMode = false;
    }
}
