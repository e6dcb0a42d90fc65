/*
 * Renders a grid column for the "mes" value as an icon with a tooltip, and filters it with a
 * three-state toggle button. InitializeCell puts a Label in each data cell, and that Label's
 * DataBinding handler reads the row value and picks the icon class and tooltip. PrepareCell then
 * pads any cell left without an icon. With ClientBinding set, Initialize also installs a client
 * script that draws the same icons when rows are bound on the client. SetupFilterControls builds
 * the toggle and a filter button whose click starts client-side filtering.
 * GetCurrentFilterValueFromControl and SetCurrentFilterValueToControl translate between toggle
 * states and the grid's filter value and function, with a separate boolean mode when DataType is
 * System.Boolean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.Extensions;


namespace AlriDor.WebControls
{
	/// <summary>
	/// Empty naming container with no members of its own, hidden from the designer toolbox.
	/// </summary>
	[ToolboxItem(false)]
	public class MyTemplateContainer : Control, INamingContainer
	{
		public MyTemplateContainer() {}
	}


	public class GridMESColumn : GridColumn, IGridDataColumn
	{

		#region TEXTY A HLÁŠKY

		#region HEADER
		/// <summary>
		/// Each text property below passes its bracketed key through
		/// Obecne.ReadGlobalResource.ZmenaTextu on every read, so nothing is cached.
		/// </summary>
		private String textHeader
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%MES%]"); }
		}
		#endregion

		#region HEADER TOOLTIP
		private String textHeaderTooltip
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Mimoevidenční stav%]"); }
		}
		#endregion

		#region FILTER TOOLTIP
		private String textFilterImageTooltip
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Aplikovat filtr%]"); }
		}
		#endregion

		#region PŘI NAJETÍ MYŠÍ
		private String textJeMes
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Je v mimoevidenčním stavu%]"); }
		}
		private String textJeMesCast
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Je v mimoevidenčním stavu některým pracovním poměrem%]"); }
		}
		#endregion

		#region TOGGLE ITEMS TOOLTIPS
		private String textToggleJeMes
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Jen mimo evidenci%]"); }
		}
		private String textToggleNeniMes
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Jen v evidenci%]"); }
		}
		private String textToggleVsichni
		{
			get { return Obecne.ReadGlobalResource.ZmenaTextu("[%Všichni%]"); }
		}
		#endregion

		#endregion

		/// <summary>
		/// Fixed defaults: the column binds to, sorts by and is addressed as "mes", and is read as
		/// decimal unless markup sets DataType to System.Boolean.
		/// </summary>
		public GridMESColumn() : base()
		{
			this.DataField = "mes";
			this.HeaderText = textHeader;
			this.UniqueName = "mes";
			this.DataType = typeof(decimal);
			this.AllowFiltering = true;
			this.AllowSorting = true;
			this.SortExpression = "mes";
			this.HeaderStyle.CssClass = "ksMES";
			this.ItemStyle.CssClass = "ksMES";
			this.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
			this.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
			this.FooterStyle.HorizontalAlign = HorizontalAlign.Center;
			this.FilterImageToolTip = textFilterImageTooltip;
			this.HeaderTooltip = textHeaderTooltip;
		}

		#region Properties
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("AllowFiltering")]
		[NotifyParentProperty(true)]
		public virtual bool AllowFiltering
		{
			// Stored under ViewState key "_af" so it survives postbacks, and OnColumnChanged lets
			// the owner react; reading with nothing stored yields true.
			set
			{
				ViewState["_af"] = value;
				this.OnColumnChanged();
			}
			get
			{
				if (ViewState["_af"] != null)
				{
					return (bool)ViewState["_af"];
				}
				else
				{
					return true;
				}
			}
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("AllowSorting")]
		[NotifyParentProperty(true)]
		public virtual bool AllowSorting
		{
			set
			{
				ViewState["_as"] = value;
				this.OnColumnChanged();
			}
			get
			{
				if (ViewState["_as"] != null)
				{
					return (bool)ViewState["_as"];
				}
				else
				{
					return true;
				}
			}
		}

		[Category("Data")]
		[DefaultValue("")]
		[NotifyParentProperty(true)]
		[TypeConverter(typeof(GridStringArrayConverter))]
		public virtual string DataField
		{
			set
			{
				ViewState["DataField"] = value; this.OnColumnChanged();
			}

			get
			{
				string s = (string)ViewState["DataField"];
				if (s != null)
				{
					return s;
				}
				else
				{
					return s;
				}
			}
		}

		/// <summary>
		/// Sortability follows AllowSorting, so setting that to false removes sorting even with a
		/// SortExpression set.
		/// </summary>
		protected override bool Sortable
		{
			get { return this.AllowSorting; }
		}

		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("ClientBinding")]
		[NotifyParentProperty(true)]
		public virtual bool ClientBinding
		{
			set
			{
				ViewState["_cb"] = value;
			}
			get
			{
				if (ViewState["_cb"] != null)
				{
					return (bool)ViewState["_cb"];
				}
				else
				{
					return false;
				}
			}
		}
		#endregion

		/// <summary>
		/// CopyBaseProperties casts its argument to GridMESColumn, so it must only be given columns
		/// of this type or the cast throws.
		/// </summary>
		public override GridColumn Clone()
		{
			GridMESColumn copy = new GridMESColumn();
			copy.CopyBaseProperties(this);
			return copy;
		}

		protected override void CopyBaseProperties(GridColumn fromColumn)
		{
			base.CopyBaseProperties(fromColumn);
			GridMESColumn fromTemplateColumn = (GridMESColumn)fromColumn;
			this.AllowFiltering = fromTemplateColumn.AllowFiltering;
			this.AllowSorting = fromTemplateColumn.AllowSorting;
			this.ClientBinding = fromTemplateColumn.ClientBinding;
		}

		public override IDictionary GetCustomPropertyDataFields(object dataItemInstance)
		{
			Hashtable sortedFields = new Hashtable();
			GridColumn.AddSubPropertyFieldInfo(sortedFields, this.DataField, dataItemInstance);
			return sortedFields;
		}

		/// <summary>
		/// With the default field this yields "mes Group By mes".
		/// </summary>
		public override string GetDefaultGroupByExpression()
		{
			return this.DataField + " Group By " + this.DataField;
		}

		protected override string GetFilterDataField()
		{
			return this.DataField;
		}
		public override void Initialize()
		{
			base.Initialize();

			// The handler string is assigned to the grid's OnColumnCreated, replacing whatever
			// value that client event held. For this column it hooks rowDataBound and sets the
			// icon by value: for example 1 gives "fi fi-delete-user" with textJeMes, 0.5 gives "fi
			// fi-chart-pie-alt" with textJeMesCast, and 0 or null leaves the cell empty.
			if (this.ClientBinding)
			{
				string valueField = this.DataField;

				string script = @"function (sender, args) {{ if (args.get_column().get_uniqueName() == '{0}') {{sender.add_rowDataBound(function (grid, e) {{var cell = e.get_item().get_cell('{0}');cell.innerHTML = '';var value = e.get_dataItem()['{1}'];if (value != null) {{var t, c;if (value >= 1 ) {{t = '{2}';c = '{3}';}}else {{if (value > 0) {{t = '{4}';c = '{5}';}}}}if (c) {{var span = '<span title=""#=title#"" class=""#=class#""></span>';span = span.replace(/#=class#/g, c);span = span.replace(/#=title#/g, t);cell.innerHTML = span;}}}}}});}}}}";

				((GridTableView)base.Owner).OwnerGrid.ClientSettings.ClientEvents.OnColumnCreated
					= string.Format(script, UniqueName, valueField, textJeMes, "fi fi-delete-user", textJeMesCast, "fi fi-chart-pie-alt");

			}
		}

		public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
		{
			base.InitializeCell(cell, columnIndex, inItem);
			if (inItem.IsDataBound)
			{

				// The Label is always added so PrepareCell can find it at Controls[0], but it only
				// gets a binding handler when DataField is set.
				Label item = new Label();
				item.ID = string.Format("icon{0}", UniqueName);
				if (!String.IsNullOrEmpty(DataField))
				{
					item.DataBinding += new EventHandler(OnDataBindColumn);
				}
				cell.Controls.Add(item);
			}
		}

		/// <summary>
		/// Walks up NamingContainer links until it reaches a control whose naming container is a
		/// GridItem, which is the row whose DataItem supplies the value.
		/// </summary>
		private GridItem getBindingParentItem(Control control)
		{
			if ((control.Parent != null) && (control.NamingContainer is GridItem))
			{
				return (GridItem)control.NamingContainer;
			}
			else
			{
				return getBindingParentItem(control.NamingContainer);
			}
		}

		protected virtual void OnDataBindColumn(object sender, EventArgs e)
		{
			Label item = (Label)sender;
			GridItem parentItem = getBindingParentItem(item);
			object dataItem = parentItem.DataItem;
			object value = null;
			// Any failure evaluating the field is swallowed, leaving value null and the cell
			// without an icon.
			try
			{
				value = DataBinder.Eval(dataItem, DataField);
			}
			catch
			{ }

			if (value != null)
			{
				int mes;

				// Decimal rule: exactly 1 gives the full icon, a value above 0 but not 1 gives the
				// partial icon, and 0 or a negative value gives none.
				if (value is decimal)
				{
					decimal? a = value as decimal?;
					if (a == 1)
					{
						item.CssClass = "fi fi-delete-user";
						item.ToolTip = textJeMes;
					}
					else
					{
						if (a > 0.0M)
						{
							item.CssClass = "fi fi-chart-pie-alt";
							item.ToolTip = textJeMesCast;
						}
					}

				}

				// A decimal also reaches the else branch of this bool test, so value.TryParse runs
				// on it too and, when that yields an integer above 0, sets the full icon and
				// textJeMes.
				if (value is bool)
				{
					// A boolean value is accepted only when DataType is System.Boolean, because
					// filtering switches to the "true"/"false" mode on that same setting.
					if (this.DataType != typeof(System.Boolean))
					{
						throw new Exception("Pokud je sloupec GridMESColumn připojen na datový sloupec typu boolean musíš v definici sloupečku uvést DataType=\"System.Boolean\"");
					}

					bool? a = value as bool?;
					if (a == true)
					{
						item.CssClass = "fi fi-delete-user";
						item.ToolTip = textJeMes;
					}
				}
				else
				{
					if (value.TryParse(out mes, true))
					{
						if (mes > 0)
						{
							item.CssClass = "fi fi-delete-user";
							item.ToolTip = textJeMes;
						}
					}
				}
			}
		}

		public override void PrepareCell(TableCell cell, GridItem item)
		{
			base.PrepareCell(cell, item);
			// A Label that received no icon class gets a non-breaking space after it, so the cell
			// still holds visible content.
			if (item is GridDataItem && cell.Controls.Count > 0 && cell.Controls[0] is Label && string.IsNullOrEmpty((cell.Controls[0] as Label).CssClass))
			{
				cell.Controls.Add(new LiteralControl("&nbsp;"));
			}
		}

		protected override string GetCurrentFilterValueFromControl(TableCell cell)
		{
			// In boolean mode the toggle state maps to the filter value: "GreaterThan" to "true",
			// "EqualTo" to "false", and anything else to no filter value.
			if (this.DataType == typeof(System.Boolean))
			{
				RadToggleButton toggle = cell.FindControlRecursive<RadToggleButton>()?.FirstOrDefault();

				if (toggle != null)
				{
					switch (toggle.SelectedToggleState.Value)
					{
						case "GreaterThan":
							return "true";
						case "EqualTo":
							return "false";
						default:
							return "";
					}
				}
				return "";
			}
			else
			{
				// In decimal mode the value is always "0", and only the filter function from the
				// toggle varies. For example, GreaterThan gives mes > 0 and EqualTo gives mes = 0.
				return "0";
			}
		}

		protected override void SetCurrentFilterValueToControl(TableCell cell)
		{
			RadToggleButton toggle = cell.FindControlRecursive<RadToggleButton>()?.FirstOrDefault();
			if (toggle != null)
			{
				if (this.DataType == typeof(System.Boolean))
				{
					// Reverses GetCurrentFilterValueFromControl so the toggle shows the applied
					// filter after a postback.
					switch (this.CurrentFilterValue)
					{
						case "true":
							toggle.SetSelectedToggleStateByValue(GridKnownFunction.GreaterThan.ToString());
							toggle.ToolTip = textToggleJeMes;
							break;
						case "false":
							toggle.SetSelectedToggleStateByValue(GridKnownFunction.EqualTo.ToString());
							toggle.ToolTip = textToggleNeniMes;
							break;
						default:
							toggle.SetSelectedToggleStateByValue(GridKnownFunction.NoFilter.ToString());
							toggle.ToolTip = textToggleVsichni;
							break;
					}
				}
				else
				{
					// The toggle state values are named after GridKnownFunction members, so the
					// current function name selects the matching state directly.
					toggle.SetSelectedToggleStateByValue(this.CurrentFilterFunction.ToString());
					switch (this.CurrentFilterFunction)
					{
						case GridKnownFunction.GreaterThan:
							toggle.ToolTip = textToggleJeMes;
							break;
						case GridKnownFunction.EqualTo:
							toggle.ToolTip = textToggleNeniMes;
							break;
						case GridKnownFunction.NoFilter:
							toggle.ToolTip = textToggleVsichni;
							break;
						default:
							toggle.ToolTip = "";
							break;
					}
				}
			}
		}

		protected override void SetupFilterControls(TableCell cell)
		{
			// A FilterTemplate replaces the whole built-in toggle and button.
			if (this.FilterTemplate != null)
			{
				FilterTemplate.InstantiateIn(cell);
			}
			else
			{
				RadToggleButton toggle = new RadToggleButton();
				toggle.ID = string.Format("RTB_{0}_f", UniqueName);
				toggle.AutoPostBack = false;

				// The state order matters: the client tooltip script and the icon assignments
				// below address the states by index 0, 1 and 2.
				toggle.ToggleStates.AddRange(new List<ButtonToggleState>
					{
						new ButtonToggleState{ Value = "NoFilter"},
						new ButtonToggleState{ Value = "GreaterThan"},
						new ButtonToggleState{ Value = "EqualTo"},
					});

				toggle.ToggleStates[0].Icon.CssClass = "fi fi-user";
				toggle.ToggleStates[1].Icon.CssClass = "fi fi-delete-user";
				toggle.ToggleStates[2].Icon.CssClass = "fi fi-user-time";

				toggle.OnClientToggleStateChanged = "function(sender, args) {"
																					+ "var i = sender.get_selectedToggleStateIndex();"
																					+ "switch (i) {"
																						+ "case 0: sender.set_toolTip('" + textToggleVsichni + "'); break;"
																						+ "case 1: sender.set_toolTip('" + textToggleJeMes + "'); break;"
																						+ "case 2: sender.set_toolTip('" + textToggleNeniMes + "'); break;"
																					+ "}"
																				+ "}";

				cell.Controls.Add(toggle);

				// The button filters on the client only. The onclick defers the grid's filter call
				// with setTimeout and returns false, so clicking does not cause a postback.
				Button filterImage = new ElasticButton("t-font-icon rgIcon rgFilterIcon")
				{
					CssClass = "t-button rgActionButton ",
					Text = this.FilterImageToolTip,
				};

				if (((GridTableView)base.Owner).OwnerGrid.EnableAriaSupport)
				{
					filterImage.Attributes.Add("aria-label", this.FilterImageToolTip);
				}
				// The base class ends with a space, so this yields "t-button rgActionButton
				// rgFilter".
				filterImage.CssClass += "rgFilter";
				this._toggleColumnFilteredClass(filterImage);
				filterImage.ToolTip = this.FilterImageToolTip;
				filterImage.ID = string.Format("B_{0}_f", UniqueName);

				if (this.DataType == typeof(System.Boolean))
				{
					// Boolean mode mirrors GetCurrentFilterValueFromControl. Both "true" and
					// "false" use EqualTo, and no selection sends an empty value with NoFilter.
					filterImage.Attributes["onclick"] = string.Format("setTimeout (function () {{"
																									+ "var toggleState = $find(\"{2}\").get_selectedToggleState().get_value();"
																									+ "var fVal, fFunc;"
																									+ "switch (toggleState) {{"
																										+ "case \"GreaterThan\": fVal = \"true\"; fFunc = \"EqualTo\"; break;"
																										+ "case \"EqualTo\": fVal = \"false\"; fFunc = \"EqualTo\"; break;"
																										+ "default: fVal = \"\"; fFunc = \"NoFilter\"; break;"
																									+ "}}"
																									+ "$find(\"{0}\").filter(\"{1}\", fVal, fFunc);"
																								+ "}}, 0);return false;", this.Owner.ClientID, this.UniqueName, toggle.ClientID);
				}
				else
				{
					// Decimal mode sends value "0" and uses the toggle state value itself as the
					// filter function.
					filterImage.Attributes["onclick"] = string.Format("setTimeout (function () {{var toggleState = $find(\"{2}\").get_selectedToggleState().get_value();$find(\"{0}\").filter(\"{1}\", \"0\", toggleState);}}, 0);return false;",
						this.Owner.ClientID, this.UniqueName, toggle.ClientID);
				}

				cell.Controls.Add(filterImage);
			}
		}


		private void _toggleColumnFilteredClass(System.Web.UI.WebControls.Button filterImage)
		{
			// Adds "rgFiltered" to the button's classes while any filter function other than
			// NoFilter is active, and strips it otherwise.
			if (this.CurrentFilterFunction == GridKnownFunction.NoFilter)
			{
				filterImage.CssClass = filterImage.CssClass.Replace("rgFiltered", string.Empty).Trim();
			}
			else
			{
				filterImage.CssClass = filterImage.CssClass + " " + "rgFiltered";
			}
		}


		public override bool SupportsFiltering()
		{
			return this.AllowFiltering;
		}

		public string GetActiveDataField()
		{
			return this.GetFilterDataField();
		}

	}
}
