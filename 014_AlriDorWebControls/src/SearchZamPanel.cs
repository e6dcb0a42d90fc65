/*
 * Shows a closable search panel with a paged grid of people found by a search string. The grid
 * draws its rows through an ObjectDataSource that calls NajdiZam with the "search" parameter.
 * DataBind fills that parameter from SearchCriteria and attaches the grid only when the criteria
 * are not empty. When the result has exactly one row, that row's os_cislo is passed to
 * OsCisloZmena.Nastavit. Selecting a row, closing the panel and a one-row result all register the
 * same startup script, which sets the client flag avce_zobr to false. Rows whose exit date has
 * passed are painted red.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Data;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Vestavěný ovládací prvek
    /// </summary>
    [ToolboxData("<{0}:SearchZamPanel runat=server></{0}:SearchZamPanel>")]
    public class SearchZamPanel : CompositeControl
    {
        /// <summary>
        /// Both are set only in CreateChildControls when Page is present, and DataBind reads them.
        /// </summary>
        private TGridView _grid;
        private ObjectDataSource _ds;
        
        public string SearchCriteria
        {
            get
            {
                // Kept in view state across postbacks; returns an empty string when never set.
                return (ViewState["SearchCriteria"] == null)? "" : (string)ViewState["SearchCriteria"];
            }
            set { ViewState["SearchCriteria"] = value; }
        }

        public SearchZamPanel(string searchKriteria)
        {
            SearchCriteria = searchKriteria;
        }

        public SearchZamPanel()
        {
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from adding a second set of children.
            Controls.Clear();

            // Without a page no children are built, so the grid and data source fields stay unset.
            if (Page == null) return;

            //Panel
            Panel panel = new Panel();

            Panel p = new Panel();
            p.Attributes["align"] = "right";
            p.Style.Add(HtmlTextWriterStyle.PaddingRight, "4px");
            p.Style.Add(HtmlTextWriterStyle.PaddingBottom, "4px");

            ImageButton ib = new ImageButton();
            ib.ImageUrl = "~/Images/close.png";
            // The close button only registers the script that clears avce_zobr; it does not remove
            // the panel on the server.
            ib.Command += new CommandEventHandler(butt_Command);
            p.Controls.Add(ib);

            panel.Controls.Add(p);

            panel.BackColor = Color.White;
            panel.Style.Add(HtmlTextWriterStyle.Padding, "10px");
            
            //grid
            _grid = new TGridView();
            _grid.ID = "grid_search_zam";
            _grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
            _grid.RowDataBound += new GridViewRowEventHandler(_grid_RowDataBound);
            _grid.DataBound += new EventHandler(_grid_DataBound);
            _grid.PreRender += new EventHandler(_grid_PreRender);
            // os_cislo is the data key; the one-row handler reads it through DataKeys and the
            // selection handler reads it through SelectedValue.
            _grid.DataKeyNames = new string[] { "os_cislo" };
            _grid.EnableTheming = true;

            TemplateField tf = new TemplateField();
            tf.ItemTemplate = new TemplateClass(ListItemType.Item, "", "SELECT");
            tf.EditItemTemplate = new TemplateClass(ListItemType.EditItem, "", "SELECT");
            tf.FooterTemplate = new TemplateClass(ListItemType.Footer, "", "SELECT");
            _grid.Columns.Add(tf);

            BoundField bf = new BoundField();
            bf.DataField = "os_cislo"; bf.SortExpression = "os_cislo";
            bf.HeaderText = "Os. číslo";
            _grid.Columns.Add(bf);
            bf = new BoundField();
            bf.DataField = "prijmeni"; bf.SortExpression = "prijmeni";
            bf.HeaderText = "Příjmení";
            _grid.Columns.Add(bf);
            bf = new BoundField();
            bf.DataField = "jmeno"; bf.SortExpression = "jmeno";
            bf.HeaderText = "Jméno";
            _grid.Columns.Add(bf);
            bf = new BoundField();
            bf.DataField = "kmen_str"; bf.SortExpression = "kmen_str";
            bf.HeaderText = "Kmen. stř.";
            _grid.Columns.Add(bf);
            bf = new BoundField();
            bf.DataField = "datum_nastupu"; bf.SortExpression = "datum_nastupu";
            bf.HeaderText = "Dat. nástupu";
            // With encoding off, the date columns show the value formatted as a short date.
            bf.HtmlEncode = false;
            bf.DataFormatString = "{0:d}";
            bf.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
            _grid.Columns.Add(bf);
            bf = new BoundField();
            bf.DataField = "datum_vystupu"; bf.SortExpression = "datum_vystupu";
            bf.HeaderText = "Dat. výstupu";
            bf.HtmlEncode = false;
            bf.DataFormatString = "{0:d}";
            bf.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
            _grid.Columns.Add(bf);

            panel.Controls.Add(_grid);

            // The select parameter starts empty, and DataBind replaces its default with the
            // current SearchCriteria.
            _ds = new ObjectDataSource("AlriDor.Funkce.Pracovnici", "NajdiZam");
            _ds.ID = "ds_search";
            _ds.SelectParameters.Add("search", TypeCode.String, string.Empty);
            panel.Controls.Add(_ds);

            _grid.ShowEmptyTable = true;
            // Shows 30 rows per page.
            _grid.PageSize = 30;
            _grid.AllowPaging = true;

            Controls.Add(panel);
        }

        private void butt_Command(object sender, CommandEventArgs e)
        {
            // Asynchroni referesh na hlavni strance  
            ScriptManager.RegisterStartupScript(this, this.GetType(), "avce_hide", "avce_zobr=false;", true);
        }

        void _grid_PreRender(object sender, EventArgs e)
        {
            TGridView grid = (TGridView)sender;

            // Rows holds only the rows of the current page. A count of one means the grid shows a
            // single person.
            if (grid.Rows.Count == 1)
                // Asynchroni referesh na hlavni strance   
                ScriptManager.RegisterStartupScript(this, this.GetType(), "avce_hide", "avce_zobr=false;", true);
        }

        void _grid_DataBound(object sender, EventArgs e)
        {
            TGridView grid = (TGridView)sender;
            if (grid.Rows.Count == 1)
            {
                // With one row, DataKeys[0] holds that person's os_cislo, which is passed on as
                // the chosen person without a click.
                decimal os_cislo = Convert.ToDecimal(grid.DataKeys[0]["os_cislo"]);
                OsCisloZmena.Nastavit(this, os_cislo);
            }
        }

        void _grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DateTime? d_nastupu = null;
                DateTime? d_vyst = null;

                // The start date is cast directly, so this expects datum_nastupu to be a value and
                // not DBNull. Only the exit date is checked for DBNull.
                d_nastupu = (DateTime)DataBinder.Eval(e.Row.DataItem, "datum_nastupu");
                if (DataBinder.Eval(e.Row.DataItem, "datum_vystupu") != DBNull.Value)
                {
                    d_vyst = Convert.ToDateTime(DataBinder.Eval(e.Row.DataItem, "datum_vystupu"));

                    // The comparison is strict and uses today's date. An exit dated yesterday
                    // paints the row red, but an exit dated today does not.
                    if (d_vyst < DateTime.Now.Date)
                        e.Row.BackColor = Color.Red;
                }
            }
        }

        public override void DataBind()
        {
            // With empty criteria nothing is bound, and the grid keeps no data source.
            if (!String.IsNullOrEmpty(SearchCriteria))
            {
                _ds.SelectParameters[0].DefaultValue = SearchCriteria;
                // The grid gets its DataSourceID only here, so it shows no data until criteria are
                // set and DataBind runs.
                _grid.DataSourceID = "ds_search";

                base.DataBind();
            }
        }

        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            TGridView grid = (TGridView)sender;

            // SelectedValue is the os_cislo key of the clicked row, through DataKeyNames.
            OsCisloZmena.Nastavit(this, Convert.ToDecimal(grid.SelectedValue.ToString()));

            // Asynchroni referesh na hlavni strance    
            ScriptManager.RegisterStartupScript(this, this.GetType(), "avce_hide", "avce_zobr=false;", true);
        }
    }
}
