/*
 * Renders the command buttons of a grid column itself instead of leaving this to CommandField.
 * Header and footer cells go to the base class, while each data cell gets buttons chosen by its
 * row state. InitializeCell decides which commands appear and in what order. AddButtonToCell
 * builds each button from ButtonType and stamps it with the command name and the row index as
 * command argument, so the grid's row-command handling can find the row again.
 */
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class GridViewCommandField : CommandField
    {
        /// <summary>
        /// override metody dle CommandField
        /// </summary>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // Only data cells are built here; header, footer and other cell types keep the stock
            // CommandField rendering.
            if (cellType != DataControlCellType.DataCell)
            {
                base.InitializeCell(cell, cellType, rowState, rowIndex);
            }
            else
            {
                bool showEditButton = ShowEditButton;
                bool showDeleteButton = ShowDeleteButton;
                bool showInsertButton = ShowInsertButton;
                bool showSelectButton = ShowSelectButton;
                bool showCancelButton = ShowCancelButton;
                // True until a button has been added; once false, each further button is preceded
                // by a non-breaking space so the buttons do not run together.
                bool addSpace = true;
                bool causesValidation = CausesValidation;
                string validationGroup = ValidationGroup;
                if (cellType == DataControlCellType.DataCell)
                {
                    // A row in Edit or Insert state gets commit buttons, and any other row gets
                    // Edit, Delete and Select. An Insert-state row gets only the Insert button
                    // here, with no Cancel next to it.
                    if ((rowState & (DataControlRowState.Edit | DataControlRowState.Insert)) != 0)
                    {
                        if (((rowState & DataControlRowState.Edit) != 0) & showEditButton)
                        {
                            // Update and Insert honour the field's CausesValidation and
                            // ValidationGroup, while Cancel, Edit, Delete and Select always pass
                            // false and an empty group.
                            AddButtonToCell(cell, "Update", UpdateText, causesValidation, validationGroup, rowIndex, UpdateImageUrl);

                            if (showCancelButton)
                            {
                                LiteralControl cancelSpace = new LiteralControl("&nbsp;");
                                cell.Controls.Add(cancelSpace);
                                AddButtonToCell(cell, "Cancel", CancelText, false, string.Empty, rowIndex, CancelImageUrl);
                            }
                        }
                        if (((rowState & DataControlRowState.Insert) != 0) & showInsertButton)
                        {
                            AddButtonToCell(cell, "Insert", InsertText, causesValidation, validationGroup, rowIndex, InsertImageUrl);
                        }
                    }
                    else
                    {
                        // Buttons come in the order Edit, Delete, Select, so with all three
                        // enabled the cell holds Edit, space, Delete, space, Select.
                        if (showEditButton)
                        {
                            AddButtonToCell(cell, "Edit", EditText, false, string.Empty, rowIndex, EditImageUrl);
                            addSpace = false;
                        }

                        if (showDeleteButton)
                        {
                            if (!addSpace)
                            {
                                LiteralControl deleteSpace = new LiteralControl("&nbsp;");
                                cell.Controls.Add(deleteSpace);
                            }
                            AddButtonToCell(cell, "Delete", DeleteText, false, string.Empty, rowIndex, DeleteImageUrl);
                            addSpace = false;
                        }

                        if (showSelectButton)
                        {
                            if (!addSpace)
                            {
                                LiteralControl selectSpace = new LiteralControl("&nbsp;");
                                cell.Controls.Add(selectSpace);
                            }
                            AddButtonToCell(cell, "Select", SelectText, false, string.Empty, rowIndex, SelectImageUrl);
                            addSpace = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// vytvoření buttonů dle typu
        /// </summary>
        private void AddButtonToCell(DataControlFieldCell cell, string commandName, string buttonText, bool causesValidation, string validationGroup, int rowIndex, string imageUrl)
        {
            // Control is the data control that owns this field. When it is a post-back container
            // and the button does not validate, the button is built around that container and its
            // CausesValidation is left unassigned.
            IButtonControl button;
            IPostBackContainer container = Control as IPostBackContainer;
            bool handleEvent = true;
            switch (ButtonType)
            {
                case ButtonType.Button:
                    if ((container == null) || causesValidation)
                    {
                        button = new Button();
                    }
                    else
                    {
                        button = new DataControlButton(container);
                        handleEvent = false;
                    }
                    break;
                case ButtonType.Link:
                    if ((container == null) || causesValidation)
                    {
                        button = new DataControlLinkButton(null);
                    }
                    else
                    {
                        button = new DataControlLinkButton(container);
                        handleEvent = false;
                    }
                    break;
                // Any ButtonType other than Button and Link is treated as an image button, and
                // this is the only branch that sets ImageUrl.
                default:
                    if ((container != null) && !causesValidation)
                    {
                        button = new DataControlImageButton(container);
                        handleEvent = false;
                    }
                    else
                    {
                        button = new System.Web.UI.WebControls.ImageButton();
                    }
                    ((System.Web.UI.WebControls.ImageButton)button).ImageUrl = imageUrl;
                    break;
            }
            button.Text = buttonText;
            button.CommandName = commandName;
            // The row index is written in invariant culture, e.g. row 7 gives "7".
            // InsertingGridView.OnRowCommand parses it back with the same culture when it cannot
            // find the row through the naming container.
            button.CommandArgument = rowIndex.ToString(CultureInfo.InvariantCulture);
            if (handleEvent)
            {
                button.CausesValidation = causesValidation;
            }
            button.ValidationGroup = validationGroup;
            cell.Controls.Add((WebControl)button);
        }
    }
}
