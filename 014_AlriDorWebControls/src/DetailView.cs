/*
 * Renders the rows of a bound DataTable as a table in which each cell holds one DetailViewItem
 * built from a single record, laid out either one record per table row or RepeatColumns records
 * per row. Data binding stores the source DataView's table in view state, so postbacks rebuild the
 * same items without a data source. HeaderText and FooterText add spanning rows, an empty source
 * shows EmptyDataText, and design mode shows a single item over a blank row. Postback arguments of
 * the form command$number become SelectedIndex changes and ItemCommand events, and SelectedValue
 * reads the SelectedDataKey column of the selected row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.CompilerServices;

namespace AlriDor.WebControls
{
	/// <summary>Zobrazí záznamy zdrojové tabulky jako detailní položky.</summary>
	[ToolboxData("<{0}:DetailView runat=server></{0}:DetailView>")]
	[DefaultEvent("SelectedIndexChanged"),ControlValueProperty("SelectedValue")]
	public class DetailView : CompositeDataBoundControl,IPostBackEventHandler,ILokalizace
	{
		#region Položky
		/// <summary>
		/// Its rows are exposed through Rows for markup persistence; CreateChildControls builds the
		/// rendered rows separately and doesn't add this table to Controls.
		/// </summary>
		private Table _layoutTable = new Table();
		/// <summary>
		/// Returned as FieldGroups; markup fills it through inner-property persistence.
		/// </summary>
		private List<DetailViewFieldCollection> _fieldGroups = new List<DetailViewFieldCollection>();

		/// <summary>
		/// Backing fields for the style properties; each stays null until its getter first runs.
		/// </summary>
		private Style _itemStyle;
		private Style _selectedItemStyle;
		private TableItemStyle _groupHeaderFieldStyle;
		private TableItemStyle _textFieldStyle;
		private TableItemStyle _dataFieldHeaderStyle;
		private TableItemStyle _dataFieldStyle;
		private TableItemStyle _headerStyle;
		private TableItemStyle _footerStyle;
        
		/// <summary>
		/// Makes the control's own tag a table, so the TableRow children added in
		/// CreateChildControls render directly inside it.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Table; } 
		} 

		/// <summary>
		/// Source table kept in view state across postbacks and set only while binding to a
		/// DataView. When nothing is stored, each call builds a fresh empty table that isn't saved
		/// anywhere.
		/// </summary>
		private DataTable InnerTable
		{
			get
			{
				object o= this.ViewState["InnerTable"];
				if (o != null)
					return (DataTable)o;
				return new DataTable();
			}
			set{this.ViewState["InnerTable"] = value;}
		}
		/// <summary>Tabulkové rozvržení jednoho záznamu</summary>
		[Description("Tabulkové rozvržení jednoho záznamu")]
		[Category("Layout")]		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		MergableProperty(false)]
		public TableRowCollection Rows
		{
			// Live row collection of the private layout table, not a copy.
			get{return _layoutTable.Rows;}
		}

		/// <summary>Skupiny položek</summary>
		[Description("Skupiny položek")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		MergableProperty(false)]
		public List<DetailViewFieldCollection> FieldGroups 
		{
			get{return _fieldGroups;}
		}

		/// <summary>Styl záznamu</summary>
		[Description("Styl záznamu")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public Style ItemStyle
		{
			get
			{
				// Created lazily. If the control already tracks view state, the new style starts
				// tracking too, so changes made to it afterwards are marked in its state. Every
				// other style getter below follows the same pattern.
				if (_itemStyle == null)
				{
					_itemStyle = new Style();
					if(IsTrackingViewState)
						((IStateManager)_itemStyle).TrackViewState();		
				}
				return(_itemStyle);
			}
		}

		/// <summary>Styl vybraného záznamu</summary>
		[Description("Styl vybraného záznamu")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public Style SelectedItemStyle
		{
			get
			{
				if (_selectedItemStyle == null)
				{
					_selectedItemStyle = new Style();
					if(IsTrackingViewState)
						((IStateManager)_selectedItemStyle).TrackViewState();		
				}
				return(_selectedItemStyle);
			}
		}

		/// <summary>Styl pole typu GroupTitle</summary>
		[Description("Styl pole typu GroupTitle")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public TableItemStyle GroupTitleStyle
		{
			get
			{
				if (_groupHeaderFieldStyle == null)
				{
					_groupHeaderFieldStyle = new TableItemStyle();
					if(IsTrackingViewState)
						((IStateManager)_groupHeaderFieldStyle).TrackViewState();		
				}
				return(_groupHeaderFieldStyle);
			}
		}

		/// <summary>Styl pole typu StaticText</summary>
		[Description("Styl pole typu StaticText")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public TableItemStyle TextFieldStyle
		{
			get
			{
				if (_textFieldStyle == null)
				{
					_textFieldStyle = new TableItemStyle();
					if(IsTrackingViewState)
						((IStateManager)_textFieldStyle).TrackViewState();		
				}
				return(_textFieldStyle);
			}
		}

		/// <summary>Styl hlavičky datového pole</summary>
		[Description("Styl hlavičky datového pole")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public TableItemStyle DataFieldHeaderStyle
		{
			get
			{
				if (_dataFieldHeaderStyle == null)
				{
					_dataFieldHeaderStyle = new TableItemStyle();
					if(IsTrackingViewState)
						((IStateManager)_dataFieldHeaderStyle).TrackViewState();		
				}
				return(_dataFieldHeaderStyle);
			}
		}

		/// <summary>Styl datového pole</summary>
		[Description("Styl datového pole")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public TableItemStyle DataFieldStyle
		{
			get
			{
				if (_dataFieldStyle == null)
				{
					_dataFieldStyle = new TableItemStyle();
					if(IsTrackingViewState)
						((IStateManager)_dataFieldStyle).TrackViewState();		
				}
				return(_dataFieldStyle);
			}
		}

		/// <summary>Text v hlavičce</summary>
		[Description("Text v hlavičce")]
		[DefaultValue("")]
		public string HeaderText
		{
			get
			{
				Object o=this.ViewState["HeaderText"];
				return (o==null) ? String.Empty : o.ToString();
			}
			set{this.ViewState["HeaderText"]=value;}
		}

		/// <summary>Styl hlavičky</summary>
		[Description("Styl hlavičky")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public TableItemStyle HeaderStyle
		{
			get
			{
				if (_headerStyle == null)
				{
					_headerStyle = new TableItemStyle();
					if(IsTrackingViewState)
						((IStateManager)_headerStyle).TrackViewState();		
				}
				return(_headerStyle);
			}
		}

		/// <summary>Text v patičce</summary>
		[Description("Text v patičce")]
		[DefaultValue("")]
		public string FooterText
		{
			get
			{
				Object o=this.ViewState["FooterText"];
				return (o==null) ? String.Empty : o.ToString();
			}
			set{this.ViewState["FooterText"]=value;}
		}

		/// <summary>Styl patičky</summary>
		[Description("Styl patičky")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty(true),
		DefaultValue(null)]
		public TableItemStyle FooterStyle
		{
			get
			{
				if (_footerStyle == null)
				{
					_footerStyle = new TableItemStyle();
					if(IsTrackingViewState)
						((IStateManager)_footerStyle).TrackViewState();		
				}
				return(_footerStyle);
			}
		}

		/// <summary>Vnitřní okraj buněk</summary>
		[Description("Vnitřní okraj buněk")]
		[DefaultValue(2)]
		public int CellPadding
		{
			get
			{
				Object o=this.ViewState["CellPadding"];
				// Defaults to 2 when unset; CreateControlStyle copies this together with
				// CellSpacing and GridLines.
				return (o==null) ? 2 : (int)o;
			}
			set{this.ViewState["CellPadding"]=value;}
		}

		/// <summary>Mezera mezi buňkami</summary>
		[Description("Mezera mezi buňkami")]
		[DefaultValue(0)]
		public int CellSpacing
		{
			get
			{
				Object o=this.ViewState["CellSpacing"];
				return (o==null) ? 0 : (int)o;
			}
			set{this.ViewState["CellSpacing"]=value;}
		}

		/// <summary>Počet položek na jednom řádku</summary>
		[Description("Počet položek na jednom řádku")]
		[Category("Layout")]		
		[DefaultValue(0)]
		public int RepeatColumns
		{
			get
			{
				Object o=this.ViewState["RepeatColumns"];
				return (o==null) ? 0 : (int)o;
			}
			set
			{
				// 0 means one record per table row. Negative values are rejected before they reach
				// view state.
				if(value<0)
					throw new ArgumentOutOfRangeException("value","RepeatColumns value has to be 0 for 'not set' or > 0.");
				this.ViewState["RepeatColumns"]=value;
			}
		}

		/// <summary>Text, který se zobrazí, v prázdném controlu</summary>
		[Description("Text, který se zobrazí, v prázdném controlu")]
		[DefaultValue("")]
		public string EmptyDataText
		{
			get{Object o = this.ViewState["EmptyDataText"];return o != null ? o.ToString() : "";}
			set{this.ViewState["EmptyDataText"] = value;}
		}

		/// <summary>Linky mezi buňkami</summary>
		[Description("Linky mezi buňkami")]
		[Category("Appearance")]
		[DefaultValue(GridLines.Both)]
		public GridLines GridLines
		{
			get
			{
				Object o=this.ViewState["GridLines"];
				return (o==null) ? GridLines.Both : (GridLines)o;
			}
			set{this.ViewState["GridLines"]=value;}
		}

		/// <summary>Udržuje index vybraného záznamu.</summary>
		[Bindable(true)]
		[DefaultValue(-1)]
		public virtual int SelectedIndex
		{
			get
			{
				object _selectedIndex = this.ViewState["SelectedIndex"];
				// -1, returned when nothing is stored, means no record is selected.
				return (_selectedIndex != null) ? System.Convert.ToInt32(_selectedIndex) : -1;
			}
			set{this.ViewState["SelectedIndex"] = value;}
		}
		
		/// <summary category="Public">
		/// Vrací SelectedValue.
		/// </summary>
		[Browsable(false)]
		public Object SelectedValue
		{
			get
			{
				// Returns the value only when the SelectedDataKey column exists and SelectedIndex
				// lies within 0..Rows.Count-1, otherwise null. Example: with 3 rows, SelectedIndex
				// 2 reads row 2, while SelectedIndex 3 returns null.
				if (SelectedDataKey != null)
				{
					if (InnerTable.Columns.Contains(SelectedDataKey))
					{
						if ((SelectedIndex >= 0) && (SelectedIndex < InnerTable.Rows.Count)) 
							return InnerTable.Rows[SelectedIndex][SelectedDataKey];
					}
				}
				return null;
			}
		}

		/// <summary>SelectedDataKey</summary>
		public string SelectedDataKey
		{
			get 
			{
				object o = this.ViewState["SelectedDataKey"];
				// Gives an empty string rather than null when unset.
				return o != null ? o.ToString() : "";
			}
			set{this.ViewState["SelectedDataKey"] = value;}
		}

		#endregion

		#region metody a události

		public event CommandEventHandler ItemCommand;

		public event EventHandler SelectedIndexChanged;

		protected override Style CreateControlStyle()
		{
			// The TableStyle is built over this control's own ViewState, so its padding, spacing
			// and grid-line settings live in the same state bag. The values are copied from the
			// properties when the style is created.
			TableStyle style = new TableStyle(this.ViewState);
			style.CellPadding = CellPadding;
			style.CellSpacing = CellSpacing;
			style.GridLines = GridLines;
			return style;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// Border 0 and collapsed borders are written before the base attributes, and the name
			// attribute carries UniqueID.
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			base.AddAttributesToRender(writer);
		}

		protected override int CreateChildControls(IEnumerable dataSource,bool dataBinding)
		{
			// Only a real data-binding pass replaces the stored table, and only when the source is
			// a DataView. On postback the table comes back from view state instead.
			if (dataBinding)
			{
				if (dataSource is DataView)
					InnerTable = ((DataView)dataSource).Table;
			}
			
			// Clearing first keeps a repeated call from stacking duplicate rows.
			Controls.Clear();

			// Columns per row are capped at the record count, so the header and footer span
			// matches the widest row. Example: RepeatColumns 4 with 3 records gives 3, and
			// RepeatColumns 0 stays 0, which selects the single-column layout.
			int _repeatColumns = InnerTable.Rows.Count < RepeatColumns ? InnerTable.Rows.Count : RepeatColumns;

			#region Záhlaví

			if (!String.IsNullOrEmpty(HeaderText))
			{
				TableRow hr = new TableRow();
				TableCell hc = new TableCell();
				if(_repeatColumns > 0) hc.ColumnSpan = _repeatColumns;
				hc.ApplyStyle(HeaderStyle);
				LiteralControl l = new LiteralControl(HeaderText);
				// The helper is skipped in design mode here. The empty-data text below always
				// passes through it, and the footer text never does.
				if(!this.DesignMode) WebControlHelper.ZmenaTextu(l);
				hc.Controls.Add(l);
				hr.Cells.Add(hc);
				this.Controls.Add(hr);
			}

			#endregion
			
			//prázdný panel - při DesignTime, nebudu generovat vzhled záznamu pro každý Row
			if (this.DesignMode)
			{
				// One item over a new row from NewRow, which isn't added to the table, stands in
				// for every record at design time.
				TableRow outerrow = new TableRow();
				TableCell outercell = new TableCell();
				DetailViewItem dvi = new DetailViewItem(this, InnerTable.NewRow());
				outercell.Controls.Add(dvi);
				outerrow.Cells.Add(outercell);
				this.Controls.Add(outerrow);
			}
			else
			{
				// With no records, a single row shows EmptyDataText.
				if (InnerTable.Rows.Count == 0)
				{
					TableRow rw = new TableRow();
					TableCell cl = new TableCell();
					LiteralControl l = new LiteralControl(EmptyDataText);
					WebControlHelper.ZmenaTextu(l);
					cl.Controls.Add(l);
					rw.Cells.Add(cl);
					this.Controls.Add(rw);
				}
				else
				{
					#region Více sloupců

					if (_repeatColumns > 0)
					{
						TableRow tr;
						tr = new TableRow();
						// Cells collect in tr, and the row is added after every _repeatColumns
						// records; a partly filled last row is added after the loop. Example: 5
						// records with 2 columns give rows of 2, 2 and 1 cells.
						for (int i = 0; i < InnerTable.Rows.Count; i++)
						{
							TableCell cl;
							cl = new TableCell();

							DataRow row = InnerTable.Rows[i];
							DetailViewItem dvi = new DetailViewItem(this, row);
							cl.Controls.Add(dvi);
							tr.Cells.Add(cl);
							if (((i+1) % _repeatColumns) == 0)
							{
								this.Controls.Add(tr);
								tr = new TableRow();
							}
						}
						if(tr.Cells.Count > 0) this.Controls.Add(tr);
					}

					#endregion
				
					else
					{
						#region Jeden sloupec

						// Each record gets its own table row holding one cell.
						foreach (DataRow _row in InnerTable.Rows)
						{
							TableRow tr;
							TableCell cl;
							tr = new TableRow();
							cl = new TableCell();

							DetailViewItem dvi = new DetailViewItem(this, _row);
							cl.Controls.Add(dvi);
							tr.Cells.Add(cl);
							this.Controls.Add(tr);
						}

						#endregion
					}
				}
			}

			#region Zápatí

			if (!String.IsNullOrEmpty(FooterText))
			{
				TableRow hr = new TableRow();
				TableCell hc = new TableCell();
				// The footer spans the same number of columns as the header.
				if(_repeatColumns > 0) hc.ColumnSpan = _repeatColumns;
				hc.ApplyStyle(FooterStyle);
				hc.Controls.Add(new LiteralControl(FooterText));
				hr.Cells.Add(hc);
				this.Controls.Add(hr);
			}

			#endregion

			// The record count is returned to the base class as the number of items created.
			return InnerTable.Rows.Count;
		}

		/// <summary>
		/// Vyvolá událost ItemCommand
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnItemCommand(CommandEventArgs e)
		{
			if(this.ItemCommand != null) ItemCommand(this, e);
		}

		/// <summary>
		/// Vyvolá událost SelectedIndexChanged
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (this.SelectedIndexChanged != null) SelectedIndexChanged(this, e);
		}

		#region IPostBackEventHandler Members

		/// <summary>
		/// Expects arguments shaped command$number; an argument without '$' is ignored. The text
		/// after the first '$' must parse as an int, or int.Parse throws. For "Select$3",
		/// SelectedIndex becomes 3 and SelectedIndexChanged fires before ItemCommand. Every other
		/// command only raises ItemCommand, with the parsed number as its argument.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			if (eventArgument.Contains("$"))
			{
				int pos = eventArgument.IndexOf('$');
				string cmd = eventArgument.Substring(0, pos);
				Object arg = int.Parse(eventArgument.Substring(pos + 1)); 

				switch (cmd)
				{
					case "Select":
						this.SelectedIndex = (int)arg;
						OnSelectedIndexChanged(EventArgs.Empty);
						break;
				}

				CommandEventArgs cArgs = new CommandEventArgs(cmd, arg);
				OnItemCommand(cArgs);
			}
		}

		#endregion
	}
	#endregion
}
