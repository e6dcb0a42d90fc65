using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Finds the data fields behind the columns of a GridView.
    /// </summary>
    public class GridViewHelper
    {
        private readonly GridView _grid;

        public GridViewHelper(GridView grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// The data field a column shows, or "" for a column without one.
        /// </summary>
        public string GetDataFieldName(DataControlField field)
        {
            if (field is BoundField) return ((BoundField)field).DataField;
            if (field is CheckBoxField) return ((CheckBoxField)field).DataField;
            if (field is HyperLinkField) return ((HyperLinkField)field).DataTextField;
            if (field is ButtonField) return ((ButtonField)field).DataTextField;
            return field.SortExpression ?? "";
        }

        /// <summary>
        /// The index of the column that shows the data field, or -1.
        /// </summary>
        public int GetColumnIndex(string dataField)
        {
            for (int i = 0; i < _grid.Columns.Count; i++)
                if (GetDataFieldName(_grid.Columns[i]) == dataField) return i;
            return -1;
        }
    }
}
