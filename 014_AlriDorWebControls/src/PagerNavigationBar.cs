/*
 * Builds a paging bar for the nearest TGridView ancestor, made of first, previous, next and last
 * image buttons, a page drop-down, the range of record numbers shown, and a hidden page-size
 * editor. The arrow buttons only carry a Page command and its argument and leave the paging to
 * their containers, while the drop-down and the page-size editor set PageIndex and PageSize on the
 * grid directly. OnPreRender runs Nastavit after the postback events, so the labels, the selected
 * page and the enabled buttons match the grid's final state. Saving a page size also raises
 * SetPageSize so the page can reload its data.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace AlriDor.WebControls
{
	#region class PagerNavigationBar : CompositeControl

	/// <summary>DesignTime informace pro PagerNavigationBar</summary>
	public sealed class PagerNavigationBarDesigner : System.Web.UI.Design.ControlDesigner
	{
		
	}

	/// <summary>Navigační Panel při čtení z velkých tabulek v IPro3. obsahuje náhledy a editaci velikosti stránky.</summary>
	[Designer(typeof(PagerNavigationBarDesigner),typeof(IDesigner))]
	[ToolboxData("<{0}:PagerNavigationBar runat='server'></{0}:PagerNavigationBar>")]
	public class PagerNavigationBar : CompositeControl
	{
		#region Položky

		/// <summary>
		/// Holds the last grid found by SourceTGrid and is kept when a later search finds none.
		/// </summary>
		private TGridView _grid;

		private TextBox _velikostStranky;
		private Label _zaznamOd;
		private Label _zaznamDo;
		private Label _pageCount;
		private Label _popisek;
		private ImageButton _imgFirst;
		private ImageButton _imgPrev;
		private ImageButton _imgNext;
		private ImageButton _imgLast;
		/// <summary>
		/// Created with the control rather than in CreateChildControls, which then fills it with
		/// page numbers.
		/// </summary>
		private DropDownList _strana = new DropDownList();
		private ImageButton _editace;
		private ImageButton _nastavit;
		private ImageButton _zrusit;
		private Table _table;

		/// <summary>
		/// Walks up the parent chain and returns the first TGridView ancestor. Every member that
		/// reads or sets paging state goes through here.
		/// </summary>
		protected TGridView SourceTGrid
		{
			get
			{
				for (Control t = this.Parent; t != null; t = t.Parent)
				{
					if (t is TGridView)
					{
						_grid = (TGridView)t;
						break;
					}
				}
				return _grid;
			}
		}
		#endregion

		#region metody a události
		public event EventHandler SetPageSize;
		/// <summary>
		/// Copies the grid's paging state into the child controls. CreateChildControls must have
		/// run first, because this writes to the labels and buttons it creates.
		/// </summary>
		protected virtual void Nastavit()
		{
			int _pageSize = SourceTGrid.PageSize;
			int _startRow = 0;
			int _endRow = 0;

			#region Položky
			_velikostStranky.Text = _pageSize.ToString();
			_strana.SelectedValue = (SourceTGrid.PageIndex + 1).ToString();

				_pageCount.Text = "(" + SourceTGrid.PageCount.ToString() + ")";

			#endregion

			// Example: PageIndex 2, PageSize 10 and 7 rows on the page show records 21 to 27. The
			// end uses the grid's actual row count, so a short last page shows its real end.
			_startRow = (SourceTGrid.PageIndex) * _pageSize + 1; // číslo záznamu na začátku
			_zaznamOd.Text = Convert.ToString(_startRow);
			_zaznamDo.Text = Convert.ToString(_startRow + SourceTGrid.Rows.Count -1); // konec záznamů na stránce

			#region Nastavení dostupnosti tlačítek
			// First and previous are disabled on page 0, and next and last on page PageCount-1.
			_imgFirst.Enabled = SourceTGrid.PageIndex > 0;
			_imgPrev.Enabled = SourceTGrid.PageIndex > 0;
			_imgNext.Enabled = SourceTGrid.PageIndex <  SourceTGrid.PageCount - 1;
			_imgLast.Enabled = SourceTGrid.PageIndex < SourceTGrid.PageCount - 1;
			#endregion
		}

		#region Overrides

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Literal HTML tags are interleaved with the child controls, so the order of the
			// Controls.Add calls is the rendered order.
			Controls.Add(new LiteralControl("<table style=\"border-collapse:collapse\">"));
			Controls.Add(new LiteralControl("<tr>"));

			#region Návrat na první stránku
			Controls.Add(new LiteralControl("<td>"));
				_imgFirst = new ImageButton();
				_imgFirst.ImageUrl = "~/Images/DataContainer_MoveFirstHS.png";
				// The arrow buttons raise CommandName Page with First, Prev, Next or Last. No
				// handler is attached here, so the command travels up to the containers.
				_imgFirst.CommandName = "Page";
				_imgFirst.BorderColor = Color.White;
				_imgFirst.BorderStyle = BorderStyle.Solid;
				_imgFirst.BorderWidth = Unit.Pixel(1);
				_imgFirst.CommandArgument = "First";
				Controls.Add(_imgFirst);
				Controls.Add(new LiteralControl("</td>"));
			#endregion

			#region Návrat na předcházející stránku
			Controls.Add(new LiteralControl("<td>"));
				_imgPrev = new ImageButton();
				_imgPrev.ImageUrl = "~/Images/DataContainer_MovePreviousHS.png";
				_imgPrev.CommandName = "Page";
				_imgPrev.BorderColor = Color.White;
				_imgPrev.BorderStyle = BorderStyle.Solid;
				_imgPrev.BorderWidth = Unit.Pixel(1);
				_imgPrev.CommandArgument = "Prev";
				Controls.Add(_imgPrev);
				Controls.Add(new LiteralControl("</td>"));
			#endregion

			#region strana
			Controls.Add(new LiteralControl("<td valign='middle'>"));
				// Page numbers are 1-based. Item 1 is always added, and the numbers up to
				// PageCount follow.
				_strana.Items.Add("1");
				for (int i = 2; i <= SourceTGrid.PageCount; i++)
					_strana.Items.Add(i.ToString());

				// AutoPostBack makes a choice post back at once and reach
				// _strana_SelectedIndexChanged.
				_strana.AutoPostBack = true;
				_strana.SelectedIndexChanged += new EventHandler(_strana_SelectedIndexChanged);
				Controls.Add(_strana);

				_pageCount = new Label();
				Controls.Add(_pageCount);
				Controls.Add(new LiteralControl("</td>"));
			#endregion

			#region další stránka
			Controls.Add(new LiteralControl("<td>"));
				_imgNext = new ImageButton();
				_imgNext.ImageUrl = "~/Images/DataContainer_MoveNextHS.png";
				_imgNext.CommandName = "Page";
				_imgNext.BorderColor = Color.White;
				_imgNext.BorderStyle = BorderStyle.Solid;
				_imgNext.BorderWidth = Unit.Pixel(1);
				_imgNext.CommandArgument = "Next";
				Controls.Add(_imgNext);
				Controls.Add(new LiteralControl("</td>"));
			#endregion

			#region na poslední stránku
			Controls.Add(new LiteralControl("<td>"));
				_imgLast = new ImageButton();
				_imgLast.ImageUrl = "~/Images/DataContainer_MoveLastHS.png";
				_imgLast.CommandName = "Page";
				_imgLast.CommandArgument = "Last";
				_imgLast.BorderColor = Color.White;
				_imgLast.BorderStyle = BorderStyle.Solid;
				_imgLast.BorderWidth = Unit.Pixel(1);
				Controls.Add(_imgLast);
				Controls.Add(new LiteralControl("</td>"));
			#endregion

			#region zobrazení zazn. od do

			Controls.Add(new LiteralControl("<td>"));
				_zaznamOd = new Label();
				_zaznamOd.ID = "zazn_od";
				_zaznamOd.Attributes.Add("width", "40px");
				_zaznamOd.Attributes.Add("align", "center");
				_zaznamOd.Text = "0";
				Controls.Add(_zaznamOd);

				Label lb = new Label();
				lb.Text = "-";
				lb.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
				Controls.Add(lb);

				_zaznamDo = new Label();
				_zaznamDo.ID = "zazn_do";
				_zaznamDo.Text = "0";
				_zaznamDo.Attributes.Add("width", "40px");
				_zaznamDo.Attributes.Add("align", "center");
				Controls.Add(_zaznamDo);
				Controls.Add(new LiteralControl("</td>"));
			#endregion

			#region editovat

				Controls.Add(new LiteralControl("<td style='padding-left:10px;'>"));
				_editace = new ImageButton();
				_editace.ImageUrl = "~/Images/EditCodeHS.png";
				_editace.Command += new CommandEventHandler(_editace_Command);
				Controls.Add(_editace);
				Controls.Add(new LiteralControl("</td>"));

				Controls.Add(new LiteralControl("<td>"));
					_table = new Table();
					// The page-size editor starts hidden; _editace shows it and _zrusit hides it
					// again.
					_table.Visible = false;
					_table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
					_table.Style.Add(HtmlTextWriterStyle.BackgroundColor, "gray");
					TableRow tr_table = new TableRow();
					_table.Rows.Add(tr_table);
					TableCell tc_table = new TableCell();
					tr_table.Cells.Add(tc_table);

				Controls.Add(_table);

					_popisek = new Label();
					_popisek.Text = "[%Velikost strany%]";
					_popisek.ForeColor = System.Drawing.Color.White;
					tc_table.Controls.Add(_popisek);

					tc_table = new TableCell();
					tr_table.Cells.Add(tc_table);

					_velikostStranky = new TextBox();
					_velikostStranky.Width = 30;
					_velikostStranky.MaxLength = 4;
					_velikostStranky.Text = "";
					_velikostStranky.ID = "velikost_stranky";
					_velikostStranky.EnableViewState = true;
					tc_table.Controls.Add(_velikostStranky);

					tc_table = new TableCell();
					tr_table.Cells.Add(tc_table);

					_nastavit = new ImageButton();
					_nastavit.ImageUrl = "~/Images/SaveHS.png";
					_nastavit.ID = "nastav_velikost_stranky";
					// Saving goes straight to OnSetPageSize.
					_nastavit.Command += OnSetPageSize;
					tc_table.Controls.Add(_nastavit);

					tc_table = new TableCell();
					tr_table.Cells.Add(tc_table);
					_zrusit = new ImageButton();
					_zrusit.ImageUrl = "~/Images/Edit_UndoHS.png";
					_zrusit.ID = "zrus_velikost_stranky";
					_zrusit.Command += new CommandEventHandler(_zrusit_Command);
					tc_table.Controls.Add(_zrusit);
					Controls.Add(new LiteralControl("</table>"));
			#endregion
		}

		private void _zrusit_Command(object sender, CommandEventArgs e)
		{
			_table.Visible = false;
			_editace.Visible = true;
		}

		private void _editace_Command(object sender, CommandEventArgs e)
		{
			_table.Visible = true;
			_editace.Visible = false;
		}

		private void _strana_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The selected value is the 1-based page number, while PageIndex is 0-based.
			int _strn = Convert.ToInt32(_strana.SelectedValue);
			SourceTGrid.PageIndex = _strn - 1;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Runs after the postback handlers, so the display reflects page changes made during
			// this request.
			Nastavit();
		}

		protected virtual void OnSetPageSize(object sender, EventArgs e)
		{
			#region načtení z inputu velikost stránky

				string _velikostSTr = _velikostStranky.Text;
				int _velStra;

				// A parsed value of 0 or less becomes 1.
				if (int.TryParse(_velikostSTr, out _velStra))
					if(_velStra <= 0)
					_velStra = 1;

			#endregion

				// The new size is set on the grid and then handed to SavePageSize.
				SourceTGrid.PageSize = Convert.ToInt32(_velStra);
				SourceTGrid.SavePageSize(Convert.ToInt32(_velStra));
			
			#region načtení z inputu aktuální stránky

				string _straSTr = _strana.SelectedValue;
				
				// The same variable is reused for the drop-down page number, which is made 0-based
				// before it becomes PageIndex.
				if (int.TryParse(_straSTr, out _velStra))
				{
					_velStra --;
					if (_velStra >= 0)
						SourceTGrid.PageIndex = _velStra;
				}

			#endregion

				// Subscribers receive the save button's sender and event arguments.
				if (SetPageSize != null)
				{
					#region vyvolat událost, aby se vše nanovo načetlo
					SetPageSize(sender, e);
					#endregion

				}

			// Closes the editor the same way as cancelling does.
			_table.Visible = false;
			_editace.Visible = true;
		}

		#endregion 
		#endregion
	}

	#endregion
}
