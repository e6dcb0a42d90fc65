/*
 * Lets a user pick one saved definition for a report grid and edit its column choice. A grid of
 * definitions (id, name, description, owner), fed by an ObjectDataSource, sits beside a
 * VyberSloupcu column selector inside a titled panel. Rows are read, inserted, updated and deleted
 * through VyberSloupcuData, keyed by Sestava and Stranka, which live in view state. Selecting a
 * row or using Details stores the row id in idDefinice and passes it to the TGridView whose ID
 * equals Sestava and to the column selector. Command icons appear only for the row's owner or a
 * superuser.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls.Expressions;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using AlriDor.WebControlsAlone;

namespace AlriDor.WebControls
{
    /// <summary>
    /// The handlers find child controls by fixed IDs (DS1, GV1, VyberSloupcu) and by fixed column
    /// positions, so renaming a control or reordering the grid columns breaks them.
    /// </summary>
    public class VyberSloupcuSeznamDefinic : CompositeControl
    {
        /// <summary>
        /// Created in CreateChildControls and used again by the Insert and Update branches of
        /// grid_RowCommand, so it is only valid once child controls have been built.
        /// </summary>
        private ObjectDataSource data;
        
        /// <summary>
        /// Writes both values to view state, so they survive postbacks like values set from markup.
        /// </summary>
        public VyberSloupcuSeznamDefinic(string sestava, string stranka)
        {
            this.Sestava = sestava;
            this.Stranka = stranka;
        }

        /// <summary>
        /// With nothing set, Sestava reads as an empty string and Stranka falls back to the page
        /// type name.
        /// </summary>
        public VyberSloupcuSeznamDefinic()
        {
        }

        /// <summary>
        /// Serves two purposes: it keys the definitions loaded and inserted, and it is the ID of
        /// the TGridView that the selection is pushed to.
        /// </summary>
        public string Sestava
        {
            get
            {
                object v = this.ViewState["Sestava"];
                return (v == null) ? "" : (string)v;
            }
            set { this.ViewState["Sestava"] = value; }
        }

        public string Stranka
        {
            // On the first read without a stored value, the page's runtime type name is saved to
            // view state, so later reads and postbacks return the same key. A Page must exist for
            // that first read.
            get
            {
                object v = this.ViewState["Stranka"];
                if (v == null)
                {
                    String page = Page.GetType().ToString();
                    this.ViewState["Stranka"] = page;
                    return page;
                }
                return (string)v;
            }
            set { this.ViewState["Stranka"] = value; }
        }

        /// <summary>
        /// Holds the id of the chosen definition, or 0 when none has been chosen. Set on selection
        /// and on Details, and passed to the column selector when it is built.
        /// </summary>
        public int idDefinice
        {
            get
            {
                object v = this.ViewState["idDefinice"];
                return (v == null) ? 0 : (int)v;
            }
            set { this.ViewState["idDefinice"] = value; }
        }
        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated call from adding a second grid and data source.
            Controls.Clear();
            // Without an HTTP context (for example at design time), only the fixed-size
            // placeholder in the else branch is rendered.
            if (HttpContext.Current != null)
            {
                TitledPanel panel = new TitledPanel();

                // Opens a two-cell table: the grid goes in the left cell and the column selector
                // in the right. The table is closed by the literals added further down.
                panel.Controls.Add(new LiteralControl("<table style='border-collapse:collapse;'><tr><td align='left' valign='top'>"));
                data = new ObjectDataSource();
                data.ID = "DS1";
                data.TypeName = "AlriDor.WebControls.VyberSloupcuData";
                data.SelectMethod = "Retrieve";
                // These become parameter default values taken when the controls are built, so a
                // later change to Sestava or Stranka does not reach the data source until the
                // children are rebuilt.
                data.SelectParameters.Add("sestava", this.Sestava);
                data.SelectParameters.Add("stranka", this.Stranka);
                data.DeleteMethod = "Delete";
                // The delete id comes from GV1's SelectedValue, which is the first data key
                // ("id"), so Delete acts on the selected row.
                System.Web.UI.WebControls.ControlParameter cp = new ControlParameter("id", "GV1", "SelectedValue");
                data.DeleteParameters.Add(cp);
                data.UpdateMethod = "Update";
                // Empty defaults. grid_RowCommand fills in id, nazev and popis just before calling
                // Update.
                data.UpdateParameters.Add("id", TypeCode.Int32, "");
                data.UpdateParameters.Add("nazev", TypeCode.String, "");
                data.UpdateParameters.Add("popis", TypeCode.String, "");
                panel.Controls.Add(data);

                data.InsertMethod = "Insert";
                // Owner keys are fixed at build time. nazev and popis are filled from the footer
                // text boxes on an Insert command.
                data.InsertParameters.Add("sestava", TypeCode.String, this.Sestava);
                data.InsertParameters.Add("stranka", TypeCode.String, this.Stranka);
                data.InsertParameters.Add("nazev", TypeCode.String, "");
                data.InsertParameters.Add("popis", TypeCode.String, "");

                TGridView grid = new TGridView();
                grid.ID = "GV1";
                grid.DataSourceID = "DS1";

                // Column order matters: 0 is select, 1 is edit commands, 2 is details, 3 is
                // hide-details, then id, name, description and owner. grid_RowCreated and
                // _znepristupniIkony address cells 0–3 by these positions.
                CommandField detailsField = new CommandField();
                detailsField.ButtonType = ButtonType.Image;
                detailsField.ShowSelectButton = true;
                detailsField.SelectImageUrl = "~/Images/select.png";
                grid.Columns.Add(detailsField);

                TemplateField commandField = new TemplateField();
                commandField.ItemTemplate = new TemplateClass(ListItemType.Item, "", "COMMAND");
                commandField.EditItemTemplate = new TemplateClass(ListItemType.EditItem, "", "COMMAND");
                // The footer of this column carries the insert command, which works with the nazev
                // and popis footer inputs below.
                commandField.FooterTemplate = new TemplateClass(ListItemType.Footer, "", "INSERT");
                grid.Columns.Add(commandField);

                commandField = new TemplateField();
                commandField.ItemTemplate = new TemplateClass(ListItemType.Item, "", "DETAILS");
                grid.Columns.Add(commandField);

                commandField = new TemplateField();
                commandField.ItemTemplate = new TemplateClass(ListItemType.Item, "", "HIDEDETAILS");
                grid.Columns.Add(commandField);

                TemplateField id = new TemplateField();
                id.ItemTemplate = new TemplateClass(ListItemType.Item, "id", "TEXT");
                // Id and owner use the Item row type even for editing, unlike nazev and popis,
                // which switch to EditItem.
                id.EditItemTemplate = new TemplateClass(ListItemType.Item, "id", "TEXT");
                id.HeaderTemplate = new TemplateClass(ListItemType.Header, "Id", "");
                grid.Columns.Add(id);

                TemplateField nazev = new TemplateField();
                nazev.ItemTemplate = new TemplateClass(ListItemType.Item, "nazev", "TEXT");
                nazev.EditItemTemplate = new TemplateClass(ListItemType.EditItem, "nazev", "TEXT");
                nazev.HeaderTemplate = new TemplateClass(ListItemType.Header, "Název", "");
                // The footer inputs for a new row. The Insert branch finds them by the names
                // "nazev" and "popis".
                nazev.FooterTemplate = new TemplateClass(ListItemType.EditItem, "nazev", "TEXT", false);
                grid.Columns.Add(nazev);

                TemplateField popis = new TemplateField();
                popis.ItemTemplate = new TemplateClass(ListItemType.Item, "popis", "TEXT");
                popis.EditItemTemplate = new TemplateClass(ListItemType.EditItem, "popis", "TEXT");
                popis.HeaderTemplate = new TemplateClass(ListItemType.Header, "Popis", "");
                popis.FooterTemplate = new TemplateClass(ListItemType.EditItem, "popis", "TEXT", false);
                grid.Columns.Add(popis);

                TemplateField uzivatel = new TemplateField();
                uzivatel.ItemTemplate = new TemplateClass(ListItemType.Item, "uzivatel", "TEXT");
                uzivatel.EditItemTemplate = new TemplateClass(ListItemType.Item, "uzivatel", "TEXT");
                uzivatel.HeaderTemplate = new TemplateClass(ListItemType.Header, "Uživatel", "");
                grid.Columns.Add(uzivatel);

                // Key 0 ("id") is what SelectedValue returns and is cast to int in the handlers.
                // Key 1 ("uzivatel") is the owner used for the visibility checks.
                grid.DataKeyNames = new string[] { "id", "uzivatel" };

                // The footer must be shown, or there is no row to type a new definition into.
                grid.ShowFooter = true;
                grid.EnableViewState = true;
                grid.RowCommand += new GridViewCommandEventHandler(grid_RowCommand);
                grid.RowCreated += new GridViewRowEventHandler(grid_RowCreated);
                grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
                grid.RowDataBound += new GridViewRowEventHandler(grid_RowDataBound);
                grid.DataBound += new EventHandler(grid_DataBound);

                panel.Controls.Add(grid);
                grid.ApplyStyleSheetSkin(Page);

                panel.Controls.Add(new LiteralControl("</td><td align='left' valign='top'>"));

                // Built with the current Sestava and idDefinice. The handlers find it by the ID
                // "VyberSloupcu" to change its definition and visibility.
                VyberSloupcu vyberSloupcu = new VyberSloupcu(this.Sestava, this.idDefinice);
                vyberSloupcu.ID = "VyberSloupcu";
                vyberSloupcu.ApplyStyleSheetSkin(base.Page);
                panel.Controls.Add(vyberSloupcu);

                panel.Controls.Add(new LiteralControl("</td></tr></table>"));

                Controls.Add(panel);
            }
            else
            {
                Panel panel = new Panel();
                panel.Width = new Unit(150);
                panel.Height = new Unit(50);
                Label label = new Label();
                label.Text = "Výběr sloupců";
                panel.Controls.Add(label);
                Controls.Add(panel);
            }
        }

        private void grid_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Only data rows carry command icons. Header and footer rows are left alone.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                object id = DataBinder.Eval(e.Row.DataItem, "id");
                // A row whose id is DBNull has no real definition behind it, so every command icon
                // in cells 0–3 is hidden.
                if (id == DBNull.Value)
                {
                    if (e.Row.Cells[0].Controls.Count > 0) e.Row.Cells[0].Controls[0].Visible = false;
                    if (e.Row.Cells[1].Controls.Count > 0)
                    {
                        e.Row.Cells[1].Controls[0].Visible = false;
                        e.Row.Cells[1].Controls[1].Visible = false;
                    }
                    if (e.Row.Cells[2].Controls.Count > 0) e.Row.Cells[2].Controls[0].Visible = false;
                    if (e.Row.Cells[3].Controls.Count > 0) e.Row.Cells[3].Controls[0].Visible = false;
                }
                else
                {
                    // Reads the owner from data key 1. A null or DBNull owner becomes "", so only
                    // a superuser gets edit commands for it.
                    object uzivatel = ((TGridView)sender).DataKeys[e.Row.DataItemIndex][1];
                    string uz = "";
                    if (uzivatel != DBNull.Value && uzivatel != null) uz = uzivatel.ToString();
                    if (e.Row.Cells[0].Controls.Count > 0) e.Row.Cells[0].Controls[0].Visible = true;
                    if (e.Row.Cells[1].Controls.Count > 0)
                    {
                        // Example: with owner "A", user "A" sees the edit commands, user "B" does
                        // not, and a superuser always does. Both controls in the cell share this
                        // visibility.
                        e.Row.Cells[1].Controls[0].Visible = uz == Globals.User || Globals.SuperUser;
                        e.Row.Cells[1].Controls[1].Visible = e.Row.Cells[1].Controls[0].Visible;
                    }
                }
            }
        }

        /// <summary>
        /// After each binding, this reapplies the rule that details icons show only on the selected
        /// row.
        /// </summary>
        void grid_DataBound(object sender, EventArgs e)
        {
            _znepristupniIkony(sender, e);
        }

        void grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Stores the row index as the argument, which the Details branch converts and
                // checks to be above -1.
                ImageButton button = (ImageButton)e.Row.FindControl("ibtnDetails");
                if (button != null)
                {
                    button.CommandArgument = e.Row.RowIndex.ToString();
                }
            }
        }

        void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            TGridView grid = (TGridView)sender;
            // SelectedValue is the row's "id" key, cast straight to int.
            this.idDefinice = (int)grid.SelectedValue;
            TGridView gt = (TGridView)WebControlHelper.FindControl(Page, this.Sestava);
            gt.IdSestavy = this.idDefinice;
            // The target grid drops the previous definition's filters and columns before it works
            // with the new id.
            gt.ClearFilters();
            gt.Columns.Clear();
            VyberSloupcu vs = (VyberSloupcu)WebControlHelper.FindControl(Page, "VyberSloupcu");
            vs.IdDefinice = this.idDefinice;
            vs.DataBind();
            // The selector gets the new definition but stays hidden until the Details command is
            // used.
            vs.Visible = false;
            _znepristupniIkony(sender, e);
        }

        /// <summary>
        /// For every row, the details and hide-details icons (cells 2 and 3) show only on the
        /// selected row, and only for its owner or a superuser. With SelectedIndex -1, no row
        /// matches and all of them are hidden. With row 1 selected and owned by the current user,
        /// only row 1 shows both icons.
        /// </summary>
        private void _znepristupniIkony(object sender, EventArgs e)
        {
            TGridView grid = (TGridView)sender;
            int selectedRow = grid.SelectedIndex;
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                if (i == selectedRow)
                {
                    object uzivatel = grid.DataKeys[i][1];
                    string uz = "";
                    if (uzivatel != DBNull.Value && uzivatel != null) uz = uzivatel.ToString();
                    grid.Rows[i].Cells[2].Controls[0].Visible = uz == Globals.User || Globals.SuperUser;
                    grid.Rows[i].Cells[3].Controls[0].Visible = uz == Globals.User || Globals.SuperUser;
                }
                else
                {
                    grid.Rows[i].Cells[2].Controls[0].Visible = false;
                    grid.Rows[i].Cells[3].Controls[0].Visible = false;
                }
            }
        }
        
        private void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            TGridView grid = (TGridView)sender;
            // Reads the new name and description from the footer row. An empty name means nothing
            // is inserted. After inserting, the grid rebinds and leaves edit mode.
            if (e.CommandName == "Insert")
            {
                TextBox nazev = (TextBox)grid.FooterRow.FindControl("nazev");
                TextBox popis = (TextBox)grid.FooterRow.FindControl("popis");
                string n = nazev.Text;
                string p = popis.Text;
                if (n != string.Empty)
                {
                    if (p == null) p = "";
                    data.InsertParameters["nazev"].DefaultValue = n;
                    data.InsertParameters["popis"].DefaultValue = p;
                    data.Insert();
                    grid.DataBind();
                    grid.EditIndex = -1;
                }
            }
            else if (e.CommandName == "Update")
            {
                // EditIndex -1 means no row is in edit mode, so the command does nothing.
                if (grid.EditIndex > -1)
                {
                    TextBox nazev = (TextBox)grid.Rows[grid.EditIndex].FindControl("nazev");
                    TextBox popis = (TextBox)grid.Rows[grid.EditIndex].FindControl("popis");
                    string n = nazev.Text;
                    string p = popis.Text;
                    if (n != string.Empty)
                    {
                        if (p == null) p = "";
                        // The id comes from the edited row's data keys, not from the text boxes.
                        data.UpdateParameters["id"].DefaultValue = grid.DataKeys[grid.EditIndex].Values["id"].ToString();
                        data.UpdateParameters["nazev"].DefaultValue = n;
                        data.UpdateParameters["popis"].DefaultValue = p;
                        data.Update();
                        data.DataBind();
                    }
                }
            }
            else if (e.CommandName.ToString() == "Details")
            {
                // Without a selected row, there is no definition to show, so the command is
                // ignored.
                if (grid.SelectedValue == null) return;
                int item = Convert.ToInt32(e.CommandArgument);
                if (item > -1)
                {
                    // Passes the selected id to this grid, the Sestava grid and the column
                    // selector, then makes the selector visible.
                    this.idDefinice = (int)grid.SelectedValue;
                    grid.IdSestavy = this.idDefinice;
                    TGridView gt = (TGridView)WebControlHelper.FindControl(Page, this.Sestava);
                    gt.IdSestavy = this.idDefinice;
                    VyberSloupcu vs = (VyberSloupcu)WebControlHelper.FindControl(Page, "VyberSloupcu");
                    vs.IdDefinice = this.idDefinice;
                    vs.DataBind();
                    vs.Visible = true;
                }
            }
            else if (e.CommandName.ToString() == "HideDetails")
            {
                // Only hides the selector. idDefinice and the selection stay as they were.
                VyberSloupcu vs = (VyberSloupcu)WebControlHelper.FindControl(Page, "VyberSloupcu");
                vs.Visible = false;
            }
        }
    }
}
