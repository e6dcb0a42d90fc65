/*
 * Renders the columns chosen for a stored report definition as a drag-to-reorder list, next to a
 * multi-select list of the columns a grid on the page offers. CreateChildControls reads the grid's
 * data-bound columns into a table of field names and header texts. It then connects an
 * ObjectDataSource over VyberSloupcuData to an AjaxControlToolkit ReorderList. Rows arrive keyed
 * as name|position, and SloupecToSloupecAPoradi splits that key both for the templates that show
 * header and position and for the data methods. IdDefinice, kept in view state, selects the stored
 * definition for select, update, delete and the insert made by the insert handler.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using AjaxControlToolkit;
using System.Drawing.Design;

namespace AlriDor.WebControls
{
 public class VyberSloupcu : CompositeControl, INamingContainer
 {
  #region STYLES
  /// <summary>
  /// Styles handed to the ReorderList and its templates in CreateChildControls; each stays null
  /// until its property is first read.
  /// </summary>
  TableItemStyle _ctrlStyle = null;
  TableItemStyle _itemStyle = null;
  TableItemStyle _dragHandleStyle = null;
  TableItemStyle _insertItemStyle = null;

  /// <summary>
  /// _ds and _reorder are rebuilt on each CreateChildControls; _dsName is both the data source ID
  /// and the ReorderList's DataSourceID, so the two must match.
  /// </summary>
  ObjectDataSource _ds = null;
  ReorderList _reorder = null;
  const string _dsName = "DataSourceId";

  /// <summary>
  /// Created lazily on first read; if the control is already tracking view state, the new style
  /// starts tracking too, so later changes to it are recorded.
  /// </summary>
  [
  Description("Styl pole typu řádek"),
  Category("Styles"),
  DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
  PersistenceMode(PersistenceMode.InnerProperty),
  NotifyParentProperty(true),
  DefaultValue(null)
  ]
  public TableItemStyle ItemStyle
  {
   get
   {
    if (_itemStyle == null)
    {
     _itemStyle = new TableItemStyle();

     if (IsTrackingViewState) ((IStateManager)_itemStyle).TrackViewState();
    }

    return _itemStyle;
   }
  }
  /// <summary>
  /// Same lazy creation and view-state tracking as ItemStyle; passed to the drag handle template.
  /// </summary>
  [
  Description("Styl pole typ drag handle"),
  Category("Styles"),
  DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
  PersistenceMode(PersistenceMode.InnerProperty),
  NotifyParentProperty(true),
  DefaultValue(null)
  ]
  public TableItemStyle DragHandleStyle
  {
   get
   {
    if (_dragHandleStyle == null)
    {
     _dragHandleStyle = new TableItemStyle();

     if (IsTrackingViewState) ((IStateManager)_dragHandleStyle).TrackViewState();
    }

    return _dragHandleStyle;
   }
  }
  /// <summary>
  /// Same lazy pattern; applied to the insert panel, which is hidden when IdDefinice is 0.
  /// </summary>
  [
  Description("Styl pole typ insert"),
  Category("Styles"),
  DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
  PersistenceMode(PersistenceMode.InnerProperty),
  NotifyParentProperty(true),
  DefaultValue(null)
  ]
  public TableItemStyle InsertItemStyle
  {
   get
   {
    if (_insertItemStyle == null)
    {
     _insertItemStyle = new TableItemStyle();

     if (IsTrackingViewState) ((IStateManager)_insertItemStyle).TrackViewState();
    }

    return _insertItemStyle;
   }
  }
  /// <summary>
  /// Same lazy pattern; applied to the ReorderList itself after it is added to the panel.
  /// </summary>
  [
  Description("Styl controlu"),
  Category("Styles"),
  DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
  PersistenceMode(PersistenceMode.InnerProperty),
  NotifyParentProperty(true),
  DefaultValue(null)
  ]
  public TableItemStyle CtrlStyle
  {
   get
   {
    if (_ctrlStyle == null)
    {
     _ctrlStyle = new TableItemStyle();

     if (IsTrackingViewState) ((IStateManager)_ctrlStyle).TrackViewState();
    }

    return _ctrlStyle;
   }
  }
  #endregion

  /// <summary>
  /// Both values go to view state through the properties, so they live with the control's state
  /// rather than in fields.
  /// </summary>
  public VyberSloupcu(string sestava, int id)
  {
   GridName = sestava;
   IdDefinice = id;
  }
  /// <summary>
  /// Konstruktor bez predanych parametru
  /// </summary>
  public VyberSloupcu()
  {
   // With IdDefinice 0 the insert panel renders hidden, and VyberSloupcuData.Insert and Delete
   // return without writing.
   GridName = "nic";
   IdDefinice = 0;
  }
  /// <summary>
  /// Vytvoreni podrizenych prvku
  /// </summary>
  protected override void CreateChildControls()
  {
   Controls.Clear();
   // Without a page the grid cannot be looked up, so no children are built.
   if (Page == null) return;


   Panel pan = new Panel();
   // The grid is looked up by this fixed ID, replacing whatever GridName held before.
   GridName = "TGridView1";
   DataTable dt = new DataTable();
   dt.Columns.Add("sloupec", typeof(string));
   dt.Columns.Add("hlavicka", typeof(string));
   TGridView grid = (TGridView) WebControlHelper.FindControl(this.Page, GridName);
   GridViewHelper ghlp = new GridViewHelper(grid);

   // Command columns are skipped, and so are columns for which GetDataFieldName returns empty, so
   // dt holds one (field name, header) row per data-bound column, e.g. a column bound to Cena with
   // header Price gives (Cena, Price).
   foreach (DataControlField field in grid.Columns)
   {
    if ((field is CommandField)) continue;
   
    string hlavicka = "";
    string sloupec = ghlp.GetDataFieldName( field);
    if (!string.IsNullOrEmpty(sloupec))
    {
     // The header is read back through the column index that GridViewHelper finds for that field
     // name.
     int ii = ghlp.GetColumnIndex(sloupec);
     hlavicka = grid.Columns[ii].HeaderText;
     DataRow dr = dt.Rows.Add();
     dr["hlavicka"] = hlavicka;
     dr["sloupec"] = sloupec;
    }
   }
   // Select, update and delete get the definition id as a fixed default; the other parameters only
   // declare the names and types of values the ReorderList supplies from the item's key and sort
   // field.
   _ds = new ObjectDataSource();
   _ds.ID = _dsName;
   _ds.TypeName = "AlriDor.WebControls.VyberSloupcuData";
   _ds.SelectMethod = "Retrieve";
   _ds.SelectParameters.Add("id", TypeCode.Int32, IdDefinice.ToString());
   _ds.UpdateMethod = "Update";
   _ds.UpdateParameters.Add("id", TypeCode.Int32, IdDefinice.ToString());
   _ds.UpdateParameters.Add("sloupec", TypeCode.String, "");
   _ds.UpdateParameters.Add("hlavicka", TypeCode.String, "");
   _ds.UpdateParameters.Add("poradi", TypeCode.Int32, "");

   _ds.DeleteMethod = "Delete";
   _ds.DeleteParameters.Add("id", TypeCode.Int32, IdDefinice.ToString());
   _ds.DeleteParameters.Add("sloupec", TypeCode.String, "");
   _ds.DeleteParameters.Add("poradi", TypeCode.Int32, "");

   _ds.InsertMethod = "Insert";
   _ds.InsertParameters.Add("id", TypeCode.Int32, "");
   _ds.InsertParameters.Add("sloupce", TypeCode.String, "");



   pan.Controls.Add(_ds);
   
   // PostBackOnReorder sends a postback after a drag so the new order reaches Update; DataKeyField
   // and SortOrderField name the key (name|position) and position columns that Retrieve(int)
   // produces.
   _reorder = new ReorderList();
   _reorder.ID = "ReorderId";
   _reorder.PostBackOnReorder = true;
   _reorder.AllowReorder = true;
   _reorder.DataSourceID = _dsName;
   _reorder.DragHandleAlignment = ReorderHandleAlignment.Right;
   _reorder.ItemInsertLocation = ReorderListInsertLocation.Beginning;
   _reorder.DataKeyField = "sloupec";
   _reorder.SortOrderField = "poradi";
   _reorder.CssClass = "reorderList";
   // The item and insert templates both receive dt so they can show header texts instead of raw
   // field names.
   _reorder.ItemTemplate = new ItemTemplate(dt, ItemStyle);
   _reorder.ReorderTemplate = new ReorderItemTemplate();
   _reorder.DragHandleTemplate = new DragHandleTemplate(DragHandleStyle);
   _reorder.EmptyListTemplate = new EmptyTemplate();
   _reorder.InsertItemTemplate = new InsertItemTemplate(dt, InsertItemStyle, IdDefinice);
   // The insert button's command is handled here rather than through the data source's Insert
   // parameters.
   _reorder.InsertCommand += new EventHandler<ReorderListCommandEventArgs>(_reorder_InsertCommand);
   _reorder.Attributes.Add("class", "reorderList");
   _reorder.Style.Add(HtmlTextWriterStyle.PaddingLeft, "0px");
   _reorder.Style.Add(HtmlTextWriterStyle.PaddingRight, "0px");
   _reorder.Style.Add(HtmlTextWriterStyle.PaddingTop, "0px");
   _reorder.Style.Add(HtmlTextWriterStyle.PaddingBottom, "0px");
   _reorder.Style.Add(HtmlTextWriterStyle.MarginLeft, "0px");
   _reorder.Style.Add(HtmlTextWriterStyle.MarginTop, "0px");
   _reorder.Style.Add(HtmlTextWriterStyle.PaddingLeft, "0px");
   pan.Controls.Add(_reorder);
   _reorder.ApplyStyle(CtrlStyle);
   _reorder.Style.Add(HtmlTextWriterStyle.Padding, "0px 0px 0px 0px");
   Controls.Add(pan);
  }

  #region templaty
  /// <summary>
  /// One row per chosen column: a 150-pixel header label and an image button whose delete command
  /// the ReorderList routes to the data source's Delete.
  /// </summary>
  class ItemTemplate : ITemplate
  {
   DataTable data;
   TableItemStyle style;
   public ItemTemplate(DataTable dt, TableItemStyle st)
   {
    data = dt;
    style = st;
   }

   public void InstantiateIn(Control container)
   {
    Panel pan = new Panel();
    Table tab = new Table();
    pan.ApplyStyle(style);
    TableRow tr = new TableRow();
    tab.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
    tab.Rows.Add(tr);
    TableCell tc = new TableCell();
    tr.Cells.Add(tc);
    Label lab1 = new Label();
    lab1.DataBinding += new EventHandler(lab1_DataBinding);
    tc.Controls.Add(lab1);
    tc.Style.Add(HtmlTextWriterStyle.Width, "150px");
    TableCell tc2 = new TableCell();
    tr.Cells.Add(tc2);
    ImageButton del = new ImageButton();
    del.CommandName = "delete";
    del.ImageUrl = "~/Images/DeleteHS.png";
    tc2.Controls.Add(del);
    pan.Controls.Add(tab);
    container.Controls.Add(pan);
   }

   /// <summary>
   /// The key is name|position, e.g. Cena|2 yields Cena, which is matched against dt to find its
   /// header; a name missing from dt, or one with an empty header, is shown as the name itself.
   /// </summary>
   void lab1_DataBinding(object sender, EventArgs e)
   {
    Label lab = (Label)sender;
    ReorderListItem item = (ReorderListItem)lab.NamingContainer;
    string sloupec = DataBinder.Eval(item.DataItem, "sloupec").ToString();
    int poradi;
    sloupec = SloupecToSloupecAPoradi(sloupec, out poradi);

    string hlavicka = "";
    DataRow[]  rows = data.Select("sloupec='" + sloupec + "'");
    if (rows.Length > 0)
    {
     hlavicka = rows[0]["hlavicka"].ToString();
    }
    else hlavicka = sloupec;
    if (string.IsNullOrEmpty(hlavicka)) hlavicka = sloupec;
    lab.Text = hlavicka;

   }
  }
  /// <summary>
  /// Multi-select list of all grid columns (header as text, field name as value) plus an insert
  /// button; the list's ID List1 is what the insert handler looks up, so both must stay in step.
  /// </summary>
  class InsertItemTemplate : ITemplate
  {
   DataTable data;
   TableItemStyle style;
   int idDefinice;
   public InsertItemTemplate(DataTable dt, TableItemStyle s, int idDef)
   {
    data = dt;
    style = s;
    idDefinice = idDef;
   }

   public void InstantiateIn(Control container)
   {
    Panel pan = new Panel();
    // A definition id of 0 hides the panel, since inserts for id 0 are ignored by the data method.
    if (idDefinice == 0) pan.Style.Add(HtmlTextWriterStyle.Display, "none");
    Table tab = new Table();
    tab.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
    tab.Style.Add(HtmlTextWriterStyle.Width, "100%");
    TableRow tr = new TableRow();
    tab.Rows.Add(tr);
    TableCell tc = new TableCell();
    tc.Style.Add(HtmlTextWriterStyle.Width, "100%");
    tr.Cells.Add(tc);
    AlriDor.WebControlsAlone.TDropDownList lst = new AlriDor.WebControlsAlone.TDropDownList();
    lst.Width = 145;
    lst.Height = 220;
    lst.Style.Add(HtmlTextWriterStyle.Width, "100%");
    lst.EnableViewState = true;
    lst.ID = "List1";
    lst.SelectionMode = ListSelectionMode.Multiple;
    lst.DataSource = data;
    lst.DataTextField = "hlavicka";
    lst.DataValueField = "sloupec";
    lst.DataBind();
    tc.Controls.Add(lst);

    ImageButton ins = new ImageButton();
    ins.CommandName = "insert";
    ins.ImageUrl = "~/Images/DataContainer_NewRecordHS.png";
    TableCell tc2 = new TableCell();
    tr.Cells.Add(tc2);
    tc2.Attributes.Add("align", "right");
    tc2.Controls.Add(ins);

    pan.Controls.Add(tab);
    pan.ApplyStyle(style);
    container.Controls.Add(pan);
   }
  }
  /// <summary>
  /// Empty panel used as the ReorderList's reorder template.
  /// </summary>
  class ReorderItemTemplate : ITemplate
  {
   public void InstantiateIn(Control container)
   {
    Panel pan = new Panel();

    container.Controls.Add(pan);
   }
  }
  /// <summary>
  /// Narrow move-cursor handle whose label shows the item's one-based position.
  /// </summary>
  class DragHandleTemplate : ITemplate
  {
   TableItemStyle style;
   public DragHandleTemplate(TableItemStyle s)
   {
    style = s;
   }
   public void InstantiateIn(Control container)
   {
    Panel pan = new Panel();
    pan.Width = 20;
    pan.Style.Add(HtmlTextWriterStyle.Cursor, "move");
    Label lab = new Label();
    lab.DataBinding += new EventHandler(lab_DataBinding);
    pan.Controls.Add(lab);
    pan.ApplyStyle(style);
    container.Controls.Add(pan);
   }

   /// <summary>
   /// Position comes from the key: Cena|2 shows 3., while a key with no valid position gives -1 and
   /// so shows 0.
   /// </summary>
   void lab_DataBinding(object sender, EventArgs e)
   {
    Label lab = (Label)sender;
    ReorderListItem item = (ReorderListItem)lab.NamingContainer;
    string sloupec = DataBinder.Eval(item.DataItem, "sloupec").ToString();
    int poradi;
    sloupec = SloupecToSloupecAPoradi(sloupec, out poradi);
    lab.Text = (poradi + 1).ToString() + ".";
   }

  }
  /// <summary>
  /// Shown when the definition has no stored columns, because Retrieve(int) then returns an empty
  /// table.
  /// </summary>
  class EmptyTemplate : ITemplate
  {
   public void InstantiateIn(Control container)
   {
    Literal lit = new Literal();
    lit.Text = "empty";

    container.Controls.Add(lit);
   }
  }
  #endregion

  #region public
  /// <summary>
  /// Splits at the first pipe: Cena|2 gives Cena and 2. With no pipe the whole string is returned
  /// and poradi is -1, and a non-numeric position also ends as -1. If the part before the pipe is
  /// empty, as in |3, the whole input is returned while poradi is still 3.
  /// </summary>
  public static string SloupecToSloupecAPoradi(string sloupec, out int poradi)
  {
   string sloupecCiste = "";
   poradi = -1;
   int ipos = sloupec.IndexOf('|');
   if (ipos > -1)
   {
    sloupecCiste = sloupec.Substring(0, ipos);

    if (!int.TryParse(sloupec.Substring(ipos + 1), out poradi)) poradi = -1;
   }
   if (string.IsNullOrEmpty(sloupecCiste)) sloupecCiste = sloupec;
   return sloupecCiste;
  }
  /// <summary>
  /// Passes the values chosen in List1 as a comma-joined string to VyberSloupcuData.Insert, which
  /// appends only names not yet stored.
  /// </summary>
  void _reorder_InsertCommand(object sender, ReorderListCommandEventArgs e)
  {
   AlriDor.WebControlsAlone.TDropDownList lst = (AlriDor.WebControlsAlone.TDropDownList)e.Item.FindControl("List1");
   VyberSloupcuData.Insert(IdDefinice, lst.GetSelectedValuesCarka, 0);
  }
  #endregion

  #region properties
  /// <summary>
  /// Null when view state holds no value.
  /// </summary>
  public string GridName
  {
   get
   {
    return ViewState["GridName"] == null ? null : ViewState["GridName"].ToString();
   }
   set
   {
    ViewState["GridName"] = value;
   }
  }

  /// <summary>
  /// Reads 1 when view state holds no value; both constructors set it explicitly.
  /// </summary>
  public int IdDefinice
  {
   get
   {
    return ViewState["Id"] == null ? 1 : Convert.ToInt32(ViewState["Id"]);
   }
   set
   {
    ViewState["Id"] = value;
   }
  }
  /// <summary>
  /// Returns the stored comma-separated column list for the definition, trimmed, with the empty
  /// string passed as the fallback to ExecuteScalarString.
  /// </summary>
  public static string NactiSloupce(int id)
  {
   return Data.SqlPrikaz.ExecuteScalarString("select sloupce from prtl_sestavy where id=" + id.ToString(), "").Trim();
  }
  #endregion
 }
}
