/*
 * Delegates and an enum for grid row insertion: handlers for insert, inserted and
 * new-row-inserting events (the last reuses the insert arguments), a Top or Bottom position, and a
 * callback that initializes a new DataRow.
 */
using System.Data;

namespace AlriDor.WebControls
{
    public delegate void GridViewInsertEventHandler(object sender, GridViewInsertEventArgs e);

    public enum GridViewInsertRowPosition
    {
        Top = 0,
        Bottom = 1
    }

    public delegate void GridViewInsertedEventHandler(object sender, GridViewInsertedEventArgs e);

    public delegate void GridViewNewRowInsertingEventHandler(object sender, GridViewInsertEventArgs e);

    public delegate void InitNewDataRowEventHandler(DataRow row);
}
