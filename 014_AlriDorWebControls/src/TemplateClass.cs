using System;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Builds grid template content from the template type and a control kind: COMMAND, SELECT,
    /// TEXT, DETAILS, HIDEDETAILS, or INSERT in the footer.
    /// </summary>
    public class TemplateClass : ITemplate
    {
        //A variable to hold the type of ListItemType object.
        ListItemType lstTemplateType;
        //A string to hold the column name that a template is bound to.
        string strFieldName;
        //A string to specify the type of control to be created for a template.
        string strInfoType;
        //A Boolean variable to check whether binding has to be done while instantiating template or not
        bool bind=true;


        //For templates which require binding with particular fields, like in item template
        public TemplateClass(ListItemType Template, string FieldName, string FieldValueType,bool dataBind)
            : this(Template, FieldName, FieldValueType)
        {
            // With dataBind false, TEXT controls are created empty and never filled from the data
            // item.
            bind = dataBind;
        }
        //Constructor to specify the ListItemType, FieldName and the type of the control to be created for the template.
        public TemplateClass(ListItemType Template, string FieldName, string FieldValueType)
        {
            // Stores the type of the control.
            strInfoType = FieldValueType;

            // Stores the column name.
            strFieldName = FieldName;

            //Stores the template type.
            switch (Template)
            {
                // Each case copies the value as it is; any type not listed keeps the field default
                // ListItemType.Header.
                case ListItemType.AlternatingItem:
                    lstTemplateType = ListItemType.AlternatingItem;
                    break;
                case ListItemType.EditItem:
                    lstTemplateType = ListItemType.EditItem;
                    break;
                case ListItemType.Footer:
                    lstTemplateType = ListItemType.Footer;
                    break;
                case ListItemType.Header:
                    lstTemplateType = ListItemType.Header;
                    break;
                case ListItemType.Item:
                    lstTemplateType = ListItemType.Item;
                    break;
                case ListItemType.Pager:
                    lstTemplateType = ListItemType.Pager;
                    break;
                case ListItemType.SelectedItem:
                    lstTemplateType = ListItemType.SelectedItem;
                    break;
                case ListItemType.Separator:
                    lstTemplateType = ListItemType.Separator;
                    break;
            }
        }
        //Implementation of ITemplate Interface InstantiateIn() method
        public void InstantiateIn(Control container)
        {
            // AlternatingItem, SelectedItem, Pager and Separator templates add nothing, and an
            // unknown kind string adds no control.
            switch (lstTemplateType)
            {
                case ListItemType.EditItem:
                    // The kind is trimmed and made upper case, so " text " matches TEXT; a null
                    // kind throws here.
                    switch (strInfoType.Trim().ToUpper())
                    {
                        case "COMMAND":
                            //Create Update button
                            ImageButton logBut = new ImageButton();
                            // IDs are fixed, so each template instance should get each command
                            // kind only once to keep IDs unique in its naming container.
                            logBut.ID = "ibtnUpdate";
                            logBut.ImageUrl = "~/Images/saveHS.png";
                            // CommandName values Update, Cancel, Select, Edit, Delete and Insert
                            // match the grid's built-in commands; Details and HideDetails need
                            // their own handling.
                            logBut.CommandName = "Update";
                            logBut.ToolTip = "Update";
                            container.Controls.Add(logBut);

                            //create Cancel button
                            ImageButton btnCancel = new ImageButton();
                            btnCancel.ID = "ibtnCancel";
                            btnCancel.ImageUrl = "~/Images/Edit_UndoHS.png";
                            btnCancel.CommandName = "Cancel";
                            btnCancel.ToolTip = "Cancel";
                            container.Controls.Add(btnCancel);
                            break;
                        case "SELECT":
                            //create Select button
                            ImageButton btnSelect = new ImageButton();
                            btnSelect.ID = "ibtnSelect";
                            btnSelect.ImageUrl = "~/Images/select.png";
                            btnSelect.CommandName = "Select";
                            btnSelect.ToolTip = "Výběr záznamu";
                            container.Controls.Add(btnSelect);
                            break;
                        case "TEXT":
                            //create a text box
                            TextBox txtValue = new TextBox();
                            // The field name doubles as the control ID, so it must be a valid ID
                            // and unique within the row.
                            txtValue.ID = strFieldName;
                            txtValue.Text = string.Empty;
                            if (bind)
                                //bind database values at only run time
                                txtValue.DataBinding += new EventHandler(OnDataBinding);
                            container.Controls.Add(txtValue);
                            break;
                        case "DETAILS":
                            //create Details button
                            ImageButton btnDetails = new ImageButton();
                            btnDetails.ID = "ibtnDetails";
                            btnDetails.ImageUrl = "~/Images/EditInformationHS.png";
                            btnDetails.CommandName = "Details";
                            btnDetails.ToolTip = "Detaily";
                            container.Controls.Add(btnDetails);
                            break;
                        case "HIDEDETAILS":
                            //create Hide Details button
                            ImageButton btnHideDetails = new ImageButton();
                            btnHideDetails.ID = "ibtnHideDetails";
                            btnHideDetails.ImageUrl = "~/Images/Folder.png";
                            btnHideDetails.CommandName = "HideDetails";
                            btnHideDetails.ToolTip = "Skrýt Detaily";
                            container.Controls.Add(btnHideDetails);
                            break;
                    }
                    break;
                case ListItemType.Item:
                    // Item mode shows the value in a read-only Label, while EditItem uses a
                    // TextBox under the same ID.
                    switch (strInfoType.Trim().ToUpper())
                    {
                        case "COMMAND":
                            //create Edit button
                            ImageButton btnEdit = new ImageButton();
                            btnEdit.ID = "ibtnEdit";
                            btnEdit.ImageUrl = "~/Images/EditInformationHS.png";
                            btnEdit.CommandName = "Edit";
                            btnEdit.ToolTip = "Edit";
                            container.Controls.Add(btnEdit);
                            //create Delete button
                            ImageButton btnDel = new ImageButton();
                            btnDel.ID = "ibtnDelete";
                            btnDel.ImageUrl = "~/Images/DeleteHS.png";
                            btnDel.CommandName = "Delete";
                            btnDel.ToolTip = "Delete";
                            container.Controls.Add(btnDel);
                            break;
                        case "SELECT":
                            //create Select button
                            ImageButton btnSelect = new ImageButton();
                            btnSelect.ID = "ibtnSelect";
                            btnSelect.ImageUrl = "~/Images/select.png";
                            btnSelect.CommandName = "Select";
                            btnSelect.ToolTip = "Výběr záznamu";
                            container.Controls.Add(btnSelect);
                            break;
                        case "TEXT":
                            //create a label
                            Label lblValue = new Label();
                            lblValue.ID = strFieldName;
                            lblValue.Text = string.Empty;
                            if (bind)
                                //bind database values at only run time
                                lblValue.DataBinding += new EventHandler(OnDataBinding);
                            container.Controls.Add(lblValue);

                            break;
                        case "DETAILS":
                            //create Details button
                            ImageButton btnDetails = new ImageButton();
                            btnDetails.ID = "ibtnDetails";
                            btnDetails.ImageUrl = "~/Images/OpenSelectedItemHS.png";
                            btnDetails.CommandName = "Details";
                            btnDetails.ToolTip = "Detaily";
                            container.Controls.Add(btnDetails);
                            break;
                        case "HIDEDETAILS":
                            //create Hide Details button
                            ImageButton btnHideDetails = new ImageButton();
                            btnHideDetails.ID = "ibtnHideDetails";
                            btnHideDetails.ImageUrl = "~/Images/Folder.png";
                            btnHideDetails.CommandName = "HideDetails";
                            btnHideDetails.ToolTip = "Skrýt Detaily";
                            container.Controls.Add(btnHideDetails);
                            break;

                    }
                    break;
                case ListItemType.Header:
                    //create a literal control and assign column name to it
                    Literal lHeader = new Literal();
                    // The field name goes into the header HTML without encoding.
                    lHeader.Text = "<B>" + strFieldName + "</B>";
                    container.Controls.Add(lHeader);
                    break;
                // The footer has only an Insert button; every other kind leaves the footer empty.
                case ListItemType.Footer:
                    switch (strInfoType.Trim().ToUpper())
                    {
                        case "INSERT":
                            //create Insert button
                            ImageButton btnInsert = new ImageButton();
                            btnInsert.ID = "ibtnInsert";
                            btnInsert.ImageUrl = "~/Images/DataContainer_NewRecordHS.png";
                            btnInsert.CommandName = "Insert";
                            btnInsert.ToolTip = "Vložit";
                            container.Controls.Add(btnInsert);
                            break;
                    }
                    break;
            }
        }
        //Implement an event handler for binding the data
        public void OnDataBinding(Object sender, EventArgs e)
        {
            // Get the Control on which the data needs to be bound.
            Control ctrl = (Control)sender;

            // Get the row instance from the container.
            IDataItemContainer dataContainer = (IDataItemContainer)ctrl.NamingContainer;

            // Get the value from the record being bound and populate the field.

            object value = DataBinder.Eval(dataContainer.DataItem, strFieldName.Trim());

            // The cast follows the template type, so this handler only fits controls built by
            // InstantiateIn; a null field value throws at ToString.
            switch (lstTemplateType)
            {
                case ListItemType.EditItem:
                    TextBox tbox = (TextBox)sender;
                    tbox.Text = value.ToString();
                    break;
                case ListItemType.Item:
                    Label lbl = (Label)sender;
                    lbl.Text = value.ToString();
                    break;
            }
        }
    }
}
