/*
 * Runs a page for issuing stock items to the person in Globals.OsCislo, and for returning,
 * cancelling or transferring items already issued, plus a bulk issue and a printable slip. Rows
 * picked in the grids are copied into three staging DataTables kept in Session (TableVydej,
 * TableVraceni, TablePrevodPomer). These are shown in popup windows (RadWindow1–3), edited there,
 * and then committed row by row through Pomucky calls in the button handlers. Page_Load hides
 * every window on each request, so a window appears only when a handler in that same request sets
 * it visible again. The attribute editor builds its text boxes in code and keeps their definitions
 * in ViewState so that Page_Load can rebuild them before the save handler reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Personal;
using AlriDor.Prava;
using AlriDor.WebControls;
using Telerik.Web.UI;


public partial class Manazer_Pomucky_PomuckyVydej : TPageZam
{

	/// <summary>
	/// Attribute rows shown in the attribute window. The EditAtrib command fills this list and
	/// saves it to ViewState["atributy"], so Page_Load can rebuild the same text boxes on the next
	/// postback.
	/// </summary>
	private List<Pomucky.atribut> AtributyList = new List<Pomucky.atribut>();

	public Manazer_Pomucky_PomuckyVydej()
	{
		IdPrava = 453;
	}

	protected override void Page_Load(object sender, EventArgs e)
	{
		
		// Controls added in code do not survive a postback. When the attribute window was open,
		// its rows are rebuilt here with the same IDs, so the posted values bind and the lookup in
		// TRB_UlozitZmeny_Click finds them. This has to run before the window flag is cleared
		// below.
		if (RadWindow_EditAtrib.VisibleOnPageLoad)
			if (ViewState["atributy"] != null)
			{
				AtributyList = (List<Pomucky.atribut>) ViewState["atributy"];
				foreach (Pomucky.atribut atr in AtributyList)
				{
					PridejRadek(atr.id, atr.nazev, atr.hodnota);
				}

			}

		// Every popup starts hidden. A handler that needs one open sets VisibleOnPageLoad to true
		// later in the same request.
		RadWindow1.VisibleOnPageLoad = false;
		RadWindow2.VisibleOnPageLoad = false;
		RadWindow3.VisibleOnPageLoad = false;
		RadWindow4.VisibleOnPageLoad = false;
		RadWindow_EditAtrib.VisibleOnPageLoad = false;

		// When Pomucky.Velikosti is false, the size and sex columns are hidden in both grids. The
		// [0] index needs each grid to have a column bound to each field, or it throws.
		if (!Pomucky.Velikosti)
		{
			TRG_VydejZam.Columns.FindAllByDataField("velikost")[0].Visible = false;
			TRG_VydejZam.Columns.FindAllByDataField("pohlavi")[0].Visible = false;
			TRG_Vydane.Columns.FindAllByDataField("velikost")[0].Visible = false;
			TRG_Vydane.Columns.FindAllByDataField("pohlavi")[0].Visible = false;
		}

		// The third tab is shown only when PravaAkce grants access for 468.
		RadTabStrip1.Tabs[2].Visible = PravaAkce.PristupPovolen(468);

	}

	/// <summary>
	/// Issue staging table, created on first read and kept in Session. Later reads return the same
	/// instance, so rows persist across postbacks. Columns added without a type are string columns,
	/// so numbers and bools are stored as text, and readers parse them back with ToString().Trim().
	/// </summary>
	protected DataTable TableVydej
	{
		get
		{
			if (Session["TableVydej"] == null)
			{
				DataTable tab = new DataTable();
				tab.Columns.Add("os_cislo");
				tab.Columns.Add("cislo_pom");
				tab.Columns.Add("id_pomucky");
				tab.Columns.Add("id_na_sklade");
                tab.Columns.Add("id_narok");
                tab.Columns.Add("nazev");
				tab.Columns.Add("id_sklad", typeof (string));
				tab.Columns.Add("perioda");
				tab.Columns.Add("mnozstvi");
				tab.Columns.Add("velikost");
				tab.Columns.Add("pohlavi");
				tab.Columns.Add("cena_akt");
				tab.Columns.Add("atributy");
				tab.Columns.Add("pomu_pozn");
				tab.Columns.Add("bezNaroku");

				Session["TableVydej"] = tab;
			}
			return (DataTable) Session["TableVydej"];
		}
		set { Session["TableVydej"] = value; }
	}

	/// <summary>
	/// Return staging table, built the same lazy way under its own Session key. An edited row is
	/// marked by a negative id_vydeje (see TRG_Vraceni_ItemCommand).
	/// </summary>
	protected DataTable TableVraceni
	{
		get
		{
			if (Session["TableVraceni"] == null)
			{
				DataTable tab = new DataTable();
				tab.Columns.Add("id_pomucky");
				tab.Columns.Add("id_vydeje");
				tab.Columns.Add("pomucka");
				tab.Columns.Add("id_sklad", typeof (string));
				tab.Columns.Add("id_na_sklade");
				tab.Columns.Add("cena_akt");
				tab.Columns.Add("velikost");
				tab.Columns.Add("pohlavi");
				tab.Columns.Add("atributy");
				tab.Columns.Add("pomu_pozn");
				tab.Columns.Add("mnozstvi");
				tab.Columns.Add("vyd_pozn");
				tab.Columns.Add("vracet");

				Session["TableVraceni"] = tab;
			}
			return (DataTable) Session["TableVraceni"];
		}
		set { Session["TableVraceni"] = value; }
	}

	/// <summary>
	/// Transfer staging table. It has the same columns as TableVraceni but a separate Session key,
	/// so staging a transfer does not wipe a pending return.
	/// </summary>
	protected DataTable TablePrevodPomer
	{
		get
		{
			if (Session["TablePrevodPomer"] == null)
			{
				DataTable tab = new DataTable();
				tab.Columns.Add("id_pomucky");
				tab.Columns.Add("id_vydeje");
				tab.Columns.Add("pomucka");
				tab.Columns.Add("id_sklad", typeof(string));
				tab.Columns.Add("id_na_sklade");
				tab.Columns.Add("cena_akt");
				tab.Columns.Add("velikost");
				tab.Columns.Add("pohlavi");
				tab.Columns.Add("atributy");
				tab.Columns.Add("pomu_pozn");
				tab.Columns.Add("mnozstvi");
				tab.Columns.Add("vyd_pozn");
				tab.Columns.Add("vracet");

				Session["TablePrevodPomer"] = tab;
			}
			return (DataTable)Session["TablePrevodPomer"];
		}
		set { Session["TablePrevodPomer"] = value; }
	}

	protected void TRadGridNarok_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		// Data is loaded only while the first tab is selected. Otherwise the grid gets an empty
		// table, so the hidden tab does not run the query.
		if (!RadTabStrip1.Tabs[0].Selected)
		{
			TRG_VydejZam.DataSource = new DataTable();
			return;
		}

		decimal os_cislo = Globals.OsCislo;

		DataTable data = Pomucky.GetPomuckyKVydeji(os_cislo);
		TRG_VydejZam.DataSource = data;

	}

	protected void TRadGridNarok_ItemDataBound(object sender, GridItemEventArgs e)
	{
		if (!(e.Item is GridDataItem)) return;
		GridDataItem dataItem = e.Item as GridDataItem;

		// Turns the entitlement cell into "remaining/total" and pre-fills the quantity box with
		// the remainder. For example, narok 3 and vydaneZam 1 show "2/3" with quantity 2. An
		// over-issue such as 5 of 3 is clamped to "0/3".
		int narok = int.Parse((dataItem["narok"]).Text);
		int vydano = int.Parse(dataItem["vydaneZam"].Text);
		int zbyvaVydat = narok - vydano;
		if (zbyvaVydat < 0) zbyvaVydat = 0;

		dataItem["narok"].Text = zbyvaVydat + "/" + dataItem["narok"].Text;

		// A remainder of 0 disables the quantity box and makes the row unselectable. Any failure
		// to find or cast the box at Controls[1] is swallowed, so that row keeps its default
		// state.
		try
		{
			RadTextBox RTB_mnozstvi = (RadTextBox)dataItem["mnozstvi"].Controls[1];
			RTB_mnozstvi.Text = zbyvaVydat.ToString();
			if (zbyvaVydat == 0)
			{
				RTB_mnozstvi.Enabled = false;
				dataItem.SelectableMode = GridItemSelectableMode.None;
			}
			else
			{
				dataItem.SelectableMode = GridItemSelectableMode.ClientAndServerSide;
			}
		}
		catch
		{
			// ignored
		}
	}

	/// <summary>
	/// Copies the selected entitlement rows into TableVydej and opens the issue window.
	/// </summary>
	protected void TRB_Vydej_Click(object sender, EventArgs e)
	{
		RadWindow1.VisibleOnPageLoad = true;

		GridItemCollection collection = TRG_VydejZam.SelectedItems;

		// Staging is cleared first, so the window shows only the current selection and not rows
		// left from an earlier click.
		TableVydej.Rows.Clear();

		foreach (GridDataItem gridItem in collection)
		{
			decimal os_cislo = Globals.OsCislo;
			int cislo_pom = int.Parse((gridItem["cislo_pom"]).Text.Trim());

			string id_pomucky = (gridItem["id_pomucky"]).Text.Trim();
			int id_na_sklade = int.Parse((gridItem["id_na_sklade"]).Text.Trim());
			int id_narok = int.Parse((gridItem["id_narok"]).Text.Trim());
			string pomucka = (gridItem["nazev"]).Text.Trim();
			string id_sklad = (gridItem["id_sklad"]).Text.Trim();
			int perioda = int.Parse((gridItem["perioda"]).Text.Trim());

			RadTextBox RTB_mnozstvi = (RadTextBox) gridItem["mnozstvi"].Controls[1];
			// The quantity comes from the editable box in the cell, not from the cell text.
			// int.Parse throws if the box is empty.
			int mnozstvi = int.Parse(RTB_mnozstvi.Text.Trim());

			string velikost = (gridItem["velikost"]).Text.Trim();
			string pohlavi = (gridItem["pohlavi"]).Text.Trim();
			decimal? cena_akt;
			// A blank price cell renders as "&nbsp;". That fails decimal.Parse, so the price is
			// stored as null.
			try
			{
				cena_akt = decimal.Parse(gridItem["cena_akt"].Text.Trim());
			}
			catch
			{
				cena_akt = null;
			}
			string atributy = (gridItem["atributy"]).Text.Trim();
			string pomu_pozn = (gridItem["pomu_pozn"]).Text.Trim();

			PridejDoVydeje(os_cislo,cislo_pom,id_pomucky,id_na_sklade,id_narok,pomucka,id_sklad,perioda,mnozstvi,velikost,pohlavi,cena_akt,atributy,pomu_pozn,false);
		}

		// The window stays closed when nothing was staged, either because nothing was selected or
		// because every quantity was 0.
		if (TableVydej.Rows.Count < 1) RadWindow1.VisibleOnPageLoad = false;
		else
			Label_Error.Visible = false;
	}

	/// <summary>
	/// Appends one staged issue row, but only when mnozstvi &gt; 0, so zero or negative quantities
	/// are dropped without a message. bezNaroku true marks a row issued without an entitlement.
	/// Callers pass null for cislo_pom, id_narok and perioda in that case.
	/// </summary>
	private void PridejDoVydeje(decimal os_cislo, int? cislo_pom, string id_pomucky, int id_na_sklade, int? id_narok, string nazev,
		string id_sklad,int? perioda, int mnozstvi, string velikost, string pohlavi, decimal? cena_akt, string atributy, string pomu_pozn,bool bezNaroku)
	{
		DataTable tab = TableVydej;
		DataRow radek = tab.NewRow();

		radek["os_cislo"] = os_cislo;
		radek["cislo_pom"] = cislo_pom;
		radek["id_pomucky"] = id_pomucky;
		radek["id_na_sklade"] = id_na_sklade;
		radek["id_narok"] = id_narok;
		radek["nazev"] = nazev;
		radek["id_sklad"] = id_sklad;
		radek["perioda"] = perioda;
		radek["mnozstvi"] = mnozstvi;
		radek["velikost"] = velikost;
		radek["pohlavi"] = pohlavi;
		radek["cena_akt"] = cena_akt;
		radek["atributy"] = atributy;
		// An empty grid cell renders as "&nbsp;". It is stored as an empty note so that literal
		// text is not saved.
		radek["pomu_pozn"] = pomu_pozn == "&nbsp;" ? "" : pomu_pozn;
		radek["bezNaroku"] = bezNaroku;

		if (mnozstvi > 0)
		{
			tab.Rows.Add(radek);
			// Assigns the table back to the Session property and rebinds TRG_Vydej so the window
			// shows the new row.
			TableVydej = tab;
			TRG_Vydej.Rebind();
		}

	}

	protected void TRG_Vydej_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		TRG_Vydej.DataSource = TableVydej;
	}

	protected void TRG_Vydej_ItemCommand(object sender, GridCommandEventArgs e)
	{
		if (!(e.Item is GridDataItem)) return;
		GridDataItem dataItem = e.Item as GridDataItem;

		if (e.CommandName == "Edit")
		{
			//uprava --> odstraneni &nbsp; z poznamky
			if (dataItem["pomu_pozn"].Text.Trim() == "&nbsp;") dataItem["pomu_pozn"].Text = "";
		}
		else if (e.CommandName == "Update")
		{
			// Update finds the staged row by stock id. It accepts either sign because an earlier
			// edit may already have negated the stored id. Negating marks the row as edited, for
			// example 57 becomes -57, and it stays -57 on later edits. TRB_Vydej2_Click then
			// splits that stock record before issuing.
			TextBox textBox = dataItem["id_na_sklade"].Controls[0] as TextBox;
			int idsklad = int.Parse(textBox.Text.Trim());

			foreach (DataRow row in TableVydej.Rows)
			{
				int idSkl = int.Parse(row["id_na_sklade"].ToString().Trim());
				if (idSkl == idsklad || idSkl == -idsklad)
				{
					if (idSkl > 0) row["id_na_sklade"] = -idSkl;

					textBox = dataItem["mnozstvi"].Controls[0] as TextBox;
					row["mnozstvi"] = textBox.Text.Trim();

					textBox = dataItem["cena_akt"].Controls[0] as TextBox;
					row["cena_akt"] = textBox.Text.Trim();

					textBox = dataItem["pomu_pozn"].Controls[0] as TextBox;					
                    string pozn = textBox.Text.Trim();
                    // A blank or "&nbsp;" note is stored as null.
                    if (string.IsNullOrEmpty(pozn) || pozn == "&nbsp;") pozn = null;
                    row["pomu_pozn"] = pozn;

                }
			}
		}
		else if (e.CommandName == "EditAtrib")
		{
			while (TableEdit.Controls.Count > 0) TableEdit.Controls.RemoveAt(1);

			// Loads the attribute definitions for the item type and the values stored on this
			// stock record. Values are matched by attribute name, and a name with no stored value
			// gives null, which PridejRadek shows as an empty box.
			string nazev = (dataItem["nazev"]).Text;
			int id_na_sklade = int.Parse((dataItem["id_na_sklade"]).Text.Trim());
			string id_pomucky = (dataItem["id_pomucky"]).Text.Trim();

			var atributyList = Pomucky.GetAtributyPomucky(id_pomucky);
			//atributy danne pomucky ze skladu
			var atributySkladu = Pomucky.GetAtributyNaSklade(id_na_sklade);

			// When the item type has no attribute definitions, an alert is shown and the window is
			// not opened.
			if (atributyList.Count < 1)
			{
				MessageBox.Alert(Page, ReadGlobalResource.ZmenaTextu("[%U této pomůcky nejsou v číselníku pomůcek vedeny žádné atributy.%]"));
				return;
			}

			foreach (Pomucky.atribut atr in atributyList)
			{
				string atributSkl = atributySkladu.Where(atribut => atribut.nazev == atr.nazev).Select(atribut => atribut.hodnota).FirstOrDefault();

				PridejRadek(atr.id, atr.nazev, atributSkl); 
				// Each row is also added to AtributyList, which goes into ViewState so Page_Load
				// can rebuild the boxes.
				AtributyList.Add(new Pomucky.atribut(atr.id, atr.nazev, atributSkl));
			}

			//ulozeni zadanych atributu do ViewState["atributy"]
			ViewState["atributy"] = AtributyList;

			int mnozstvi = int.Parse((dataItem["mnozstvi"]).Text.Trim());
			// The stock id and quantity go into hidden fields because the save happens on a later
			// postback, in TRB_UlozitZmeny_Click.
			HF_SelectedID.Value = id_na_sklade.ToString();
			HF_SelectedMn.Value = mnozstvi.ToString();

			RadWindow_EditAtrib.Title = "[%Atributy%] - " + nazev;
			RadWindow_EditAtrib.VisibleOnPageLoad = true;
            }
		Label_Error.Visible = false;
	}

	/// <summary>
	/// Commits every staged issue row in table order, then closes the window and refreshes both
	/// grids.
	/// </summary>
	protected void TRB_Vydej2_Click(object sender, EventArgs e)
	{
		DateTime? datVydej = DatePicker.SelectedDate;
        // With no date picked, the issue is dated today.
        if (!datVydej.HasValue) datVydej = DateTime.Today;

        Label_Error.Visible = false;
		int pocet = 0;
		try
		{
			foreach (DataRow row in TableVydej.Rows)
			{
				decimal os_cislo = decimal.Parse(row["os_cislo"].ToString().Trim());
				int id_na_sklade = int.Parse(row["id_na_sklade"].ToString().Trim());
				int mnozstvi = int.Parse(row["mnozstvi"].ToString().Trim());
				string cenaS = row["cena_akt"].ToString();
				// A "&nbsp;" price taken from the grid is turned into null before
				// GetNullOrData.GetDecimal converts it.
				if (string.IsNullOrEmpty(cenaS) || cenaS == "&nbsp;") cenaS = null;
					
				decimal? cena = GetNullOrData.GetDecimal(cenaS);
				string pozn = row["pomu_pozn"].ToString().Trim();

                bool bezNaroku = bool.Parse(row["bezNaroku"].ToString().Trim());

                // Rows issued without an entitlement have no cislo_pom or id_narok, so both stay
                // null. TryParse also leaves id_narok null when the cell is empty.
                int? cislo = null;
                if(!bezNaroku) cislo = int.Parse(row["cislo_pom"].ToString().Trim());

                int? id_narok = null;
                int i_narok;
                if (!bezNaroku && int.TryParse(row["id_narok"].ToString().Trim(), out i_narok))
                {
                    id_narok = i_narok;
                }

                // The stock id is made positive for the quantity check. For example, -57 checks
                // record 57 against mnozstvi before anything is written.
                int id_skl = (id_na_sklade > 0) ?  id_na_sklade : -id_na_sklade;
				Pomucky.KontrolaMnozstvi(id_skl, mnozstvi);

				// The note from RTB_poznamka is the same for every row of this issue.
				string poznamka = RTB_poznamka.Text.Trim();

				// A negative id marks a row edited in the grid. That stock record is split by
				// RozdelPomucku using the edited price and note, and the id it returns is the one
				// issued. Unedited rows are issued directly from their stock record.
				if (id_na_sklade < 0)
					id_na_sklade = Pomucky.RozdelPomucku(id_skl, mnozstvi, null, cena, null, pozn);

                Pomucky.VydejZamestnanci(os_cislo, cislo, id_na_sklade, mnozstvi, datVydej.Value,id_narok,poznamka);
				pocet++;
			}
			RadWindow1.VisibleOnPageLoad = false;
			TRG_VydejZam.Rebind();
			TRG_Vydane.Rebind();
		}
		catch (Exception chyba)
		{
			// The rows already issued are exactly the first pocet rows, because the loop runs from
			// index 0. They are removed so a retry sends only the rest. For example, if the third
			// of three rows fails, two rows are removed and one stays, with the error shown.
			while (pocet > 0)
			{
				TableVydej.Rows.Remove(TableVydej.Rows[0]);
				pocet--;
			}

			TRG_Vydej.Rebind();
			Label_Error.Text = chyba.Message;
			Label_Error.Visible = true;
			RadWindow1.VisibleOnPageLoad = true;
		}


	}

	protected void TRG_Vydane_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		TRG_Vydane.DataSource = Pomucky.GetVydaneSAtributy(Globals.OsCislo, null, null, null, null, true);
	}

	protected void TRG_Vydane_ItemCommand(object sender, GridCommandEventArgs e)
	{
		if (!(e.Item is GridDataItem)) return;
		GridDataItem dataItem = e.Item as GridDataItem;

		// Storno cancels the issue by its id, then refreshes the issued grid and the issue staging
		// grid.
		if (e.CommandName == "Storno")
		{
			int id_vydeje = int.Parse(dataItem["id_vydeje"].Text.Trim());
            Pomucky.StornujVydej(id_vydeje, null);
			TRG_Vydane.Rebind();
			TRG_Vydej.Rebind();
		}

		else if (e.CommandName == "Vratit")
		{
			// A single-row return clears staging first, so the window holds only this row.
			TableVraceni.Rows.Clear();

			string id_pomucky = dataItem["id_pomucky"].Text.Trim();
			int id_vydeje = int.Parse(dataItem["id_vydeje"].Text.Trim());
			int id_na_sklade = int.Parse(dataItem["id_na_sklade"].Text.Trim());
			string pomucka = dataItem["pomucka"].Text.Trim();
			string id_sklad = dataItem["id_sklad"].Text.Trim();
			int mnozstvi = int.Parse(dataItem["mnozstvi"].Text.Trim());
			string velikost = dataItem["velikost"].Text.Trim();
			string pohlavi = dataItem["pohlavi"].Text.Trim();
			string vyd_pozn = dataItem["vyd_pozn"].Text.Trim();
			string vracet = dataItem["vracet"].Text.Trim();
			decimal? cena_akt;
			try
			{
				cena_akt = decimal.Parse(dataItem["cena_akt"].Text.Trim());
			}
			catch
			{
				cena_akt = null;
			}
			string atributy = dataItem["atributy"].Text.Trim();
			string pomu_pozn = dataItem["pomu_pozn"].Text.Trim();

			PridejDoVraceni(id_pomucky,id_vydeje,pomucka,id_sklad,id_na_sklade,
				cena_akt,velikost,pohlavi,atributy,pomu_pozn,mnozstvi,vyd_pozn,vracet);

			RadWindow2.VisibleOnPageLoad = TableVraceni.Rows.Count > 0;
			// The warehouse drop-down is preset to the warehouse the item came from.
			if (RadWindow2.VisibleOnPageLoad) DDL_Sklady.SelectedValue = id_sklad;
		}

		else if (e.CommandName == "Preved")
		{
			//přesun pomůcky mezi pomery v tabulce evidence pomucek

			string id_pomucky = dataItem["id_pomucky"].Text.Trim();
			// Preved stages a single issued row for transfer. As in Vratit, the values are read
			// from the grid cells.
			int id_na_sklade = int.Parse(dataItem["id_na_sklade"].Text.Trim());
			int id_vydeje = int.Parse(dataItem["id_vydeje"].Text.Trim());
			string pomucka = dataItem["pomucka"].Text.Trim();
			string id_sklad = dataItem["id_sklad"].Text.Trim();
			int mnozstvi = int.Parse(dataItem["mnozstvi"].Text.Trim());
			string velikost = dataItem["velikost"].Text.Trim();
			string pohlavi = dataItem["pohlavi"].Text.Trim();
			string vyd_pozn = dataItem["vyd_pozn"].Text.Trim();
			string vracet = dataItem["vracet"].Text.Trim();
			decimal? cena_akt;
			try
			{
				cena_akt = decimal.Parse(dataItem["cena_akt"].Text.Trim());
			}
			catch
			{
				cena_akt = null;
			}
			string atributy = dataItem["atributy"].Text.Trim();
			string pomu_pozn = dataItem["pomu_pozn"].Text.Trim();

			// The staging table is cleared right before the add, so only this row is shown.
			TablePrevodPomer.Rows.Clear();
			PridejDoPrevodu(id_pomucky, id_vydeje, pomucka, id_sklad, id_na_sklade,
				cena_akt, velikost, pohlavi, atributy, pomu_pozn, mnozstvi, vyd_pozn, vracet);

			RadWindow3.VisibleOnPageLoad = TablePrevodPomer.Rows.Count > 0;
		}
	}

	protected void TRG_Vydane_ItemDataBound(object sender, GridItemEventArgs e)
	{
		if (!(e.Item is GridDataItem)) return;
		GridDataItem dataItem = e.Item as GridDataItem;

		// Items marked "n" cannot be returned, so their return button at Controls[1] is disabled
		// and given a tooltip. Lookup failures are ignored.
		string vracet = dataItem["vracet"].Text.Trim();

		try
		{
			if (vracet == "n")
			{
				TRadButton RTB_vratit = (TRadButton) dataItem["buttons"].Controls[1];
				RTB_vratit.Enabled = false;
				RTB_vratit.ToolTip = "[%Tato pomůcka se nevrací%]";
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Stages every selected returnable row and opens the return window. Rows marked "n" are
	/// skipped.
	/// </summary>
	protected void TRB_VratitVse_Click(object sender, EventArgs e)
	{
		RadWindow2.VisibleOnPageLoad = true;

		GridItemCollection items = TRG_Vydane.SelectedItems;
		TableVraceni.Rows.Clear();

		string id_sklad = null;  //budu chtit zobrazit sklad, kde jsou ty pomucky nakladene

		foreach (GridDataItem gridItem in items)
		{
			if (gridItem["vracet"].Text.Trim() == "n") continue;

			string id_pomucky = gridItem["id_pomucky"].Text.Trim();
			int id_na_sklade = int.Parse(gridItem["id_na_sklade"].Text.Trim());
			int id_vydeje = int.Parse(gridItem["id_vydeje"].Text.Trim());
			string pomucka = gridItem["pomucka"].Text.Trim();
			string skladPomucky = gridItem["id_sklad"].Text.Trim();
			int mnozstvi = int.Parse(gridItem["mnozstvi"].Text.Trim());
			string velikost = gridItem["velikost"].Text.Trim();
			string pohlavi = gridItem["pohlavi"].Text.Trim();
			string vyd_pozn = gridItem["vyd_pozn"].Text.Trim();
			string vracet = gridItem["vracet"].Text.Trim();
			decimal? cena_akt;
			try
			{
				cena_akt = decimal.Parse(gridItem["cena_akt"].Text.Trim());
			}
			catch
			{
				cena_akt = null;
			}
			string atributy = gridItem["atributy"].Text.Trim();
			string pomu_pozn = gridItem["pomu_pozn"].Text.Trim();

			PridejDoVraceni(id_pomucky, id_vydeje, pomucka, skladPomucky, id_na_sklade,
				cena_akt, velikost, pohlavi, atributy, pomu_pozn, mnozstvi, vyd_pozn, vracet);

			// The warehouse preselected in the drop-down is the first non-empty warehouse among
			// the staged rows.
			if (string.IsNullOrEmpty(id_sklad)) id_sklad = skladPomucky;
		}

		if (TableVraceni.Rows.Count < 1) RadWindow2.VisibleOnPageLoad = false;
		else DDL_Sklady.SelectedValue = id_sklad;
	}

	/// <summary>
	/// Appends one return row when mnozstvi &gt; 0, using the same pattern as PridejDoVydeje.
	/// </summary>
	private void PridejDoVraceni(string id_pomucky, int id_vydeje,
		string pomucka, string id_sklad,
		int id_na_sklade, decimal? cena_akt,
		string velikost, string pohlavi, string atributy,
		string pomu_pozn, int mnozstvi, string vyd_pozn, string vracet)
	{
		DataTable tab = TableVraceni;
		DataRow radek = tab.NewRow();

		radek["id_pomucky"] = id_pomucky;
		radek["id_vydeje"] = id_vydeje;
		radek["pomucka"] = pomucka;
		radek["id_sklad"] = id_sklad;
		radek["id_na_sklade"] = id_na_sklade;
		radek["cena_akt"] = cena_akt;
		radek["velikost"] = velikost;
		radek["pohlavi"] = pohlavi;
		radek["atributy"] = atributy;
		radek["pomu_pozn"] = pomu_pozn;
		radek["mnozstvi"] = mnozstvi;
		radek["vyd_pozn"] = vyd_pozn;
		radek["vracet"] = vracet;

		if (mnozstvi > 0)
		{
			tab.Rows.Add(radek);
			TableVraceni = tab;
			TRG_Vraceni.Rebind();
		}
	}

	/// <summary>
	/// Appends one transfer row when mnozstvi &gt; 0.
	/// </summary>
	private void PridejDoPrevodu(string id_pomucky, int id_vydeje,
		string pomucka, string id_sklad,
		int id_na_sklade, decimal? cena_akt,
		string velikost, string pohlavi, string atributy,
		string pomu_pozn, int mnozstvi, string vyd_pozn, string vracet)
	{
		DataTable tab = TablePrevodPomer;
		DataRow radek = tab.NewRow();

		radek["id_pomucky"] = id_pomucky;
		radek["id_vydeje"] = id_vydeje;
		radek["pomucka"] = pomucka;
		radek["id_sklad"] = id_sklad;
		radek["id_na_sklade"] = id_na_sklade;
		radek["cena_akt"] = cena_akt;
		radek["velikost"] = velikost;
		radek["pohlavi"] = pohlavi;
		radek["atributy"] = atributy;
		radek["pomu_pozn"] = pomu_pozn;
		radek["mnozstvi"] = mnozstvi;
		radek["vyd_pozn"] = vyd_pozn;
		radek["vracet"] = vracet;

		if (mnozstvi > 0)
		{
			tab.Rows.Add(radek);
			TablePrevodPomer = tab;
			TRG_Prevod.Rebind();
		}
	}

	/// <summary>
	/// Removes the first TableVraceni row whose stored id_vydeje equals the argument, compared as
	/// stored, so an edited row must be passed with its negative id.
	/// </summary>
	private void OdeberZVraceni(int id_vydeje)
	{
		int i = 0;

		foreach (DataRow row in TableVraceni.Rows)
		{
			int idVyd = int.Parse(row["id_vydeje"].ToString().Trim());
			if (idVyd == id_vydeje)
			{
				break;
			}
			i++;
		}

		TableVraceni.Rows.RemoveAt(i);
	}

	protected void TRG_Vraceni_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		TRG_Vraceni.DataSource = TableVraceni;
	}

	/// <summary>
	/// Returns every staged row to the warehouse chosen in DDL_Sklady.
	/// </summary>
	protected void TRB_Vratit2_Click(object sender, EventArgs e)
	{
		ErrorVraceni.Visible = false;

		string sklad = DDL_Sklady.SelectedValue;

		List<int> list = new List<int>();
		try
		{
			if (TableVraceni.Rows.Count > 0)
			{
				foreach (DataRow row in TableVraceni.Rows)
				{
					int id_vydeje = int.Parse(row["id_vydeje"].ToString().Trim());

					// A negative id marks a row edited in TRG_Vraceni. It is returned with its
					// positive id plus the edited price and note, so -120 calls VratitPomucku(120,
					// sklad, cena, pozn). The price text is read with int.Parse.
					if (id_vydeje < 0)
					{
						string cenaS = row["cena_akt"].ToString().Trim();
						int? cena = null;
						if (!string.IsNullOrEmpty(cenaS)) cena = int.Parse(cenaS);

						string pozn = row["pomu_pozn"].ToString().Trim();


						Pomucky.VratitPomucku(-id_vydeje, sklad, cena, pozn);
					}
					else
					{
						Pomucky.VratitPomucku(id_vydeje, sklad);
					}
					// Ids are recorded as stored, including the negative sign, so OdeberZVraceni
					// can match them after a failure.
					list.Add(id_vydeje);
				}
				RadWindow2.VisibleOnPageLoad = false;
				TableVydej.Clear();
			}
			else
			{
				// An empty staging table is reported through the same catch as a failed return.
				throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nejsou  vybrány žádné pomůcky pro vracení%]."));
			}
		}
		catch (Exception chyba)
		{
			// Rows already returned are dropped from staging, so a retry sends only the rows that
			// remain.
			foreach (int item in list)
			{
				OdeberZVraceni(item);
			}

			RadWindow2.VisibleOnPageLoad = true;
			ErrorVraceni.Text = chyba.Message;
			ErrorVraceni.Visible = true;
		}
		finally
		{
			// All three grids are refreshed whether the return succeeded or failed.
			TRG_Vraceni.Rebind();
			TRG_VydejZam.Rebind();
			TRG_Vydane.Rebind();
		}
	}

	protected void TRG_Vraceni_ItemCommand(object sender, GridCommandEventArgs e)
	{
		if (!(e.Item is GridDataItem)) return;
		GridDataItem dataItem = e.Item as GridDataItem;

		// Finds the row by issue id with either sign and negates it the first time it is edited.
		// TRB_Vratit2_Click then returns it with the edited price and note.
		if (e.CommandName == "Update")
		{
			TextBox textBox = dataItem["id_vydeje"].Controls[0] as TextBox;
			int idvyd = int.Parse(textBox.Text.Trim());

			foreach (DataRow row in TableVraceni.Rows)
			{
				int idVyd = int.Parse(row["id_vydeje"].ToString().Trim());
				if (idVyd == idvyd || idVyd == -idvyd)
				{
					if (idVyd > 0) row["id_vydeje"] = -idVyd;

					textBox = dataItem["mnozstvi"].Controls[0] as TextBox;
					row["mnozstvi"] = textBox.Text.Trim();

					textBox = dataItem["cena_akt"].Controls[0] as TextBox;
					row["cena_akt"] = textBox.Text.Trim();

					textBox = dataItem["pomu_pozn"].Controls[0] as TextBox;
					row["pomu_pozn"] = textBox.Text.Trim().ToString();
				}
			}
		}
	}

	protected void TRG_BezNaroku_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		// Loads only while the second tab is selected.
		if (!RadTabStrip1.Tabs[1].Selected) {TRG_BezNaroku.DataSource = new DataTable(); return; }

		TRG_BezNaroku.DataSource = Pomucky.GetKVydejiBezNaroku(true);
    }

	/// <summary>
	/// Works like TRB_Vydej_Click for items with no entitlement. cislo_pom, id_narok and perioda
	/// are null and bezNaroku is true.
	/// </summary>
	protected void TRB_VydejBezNaroku_Click(object sender, EventArgs e)
	{
		RadWindow1.VisibleOnPageLoad = true;

		GridItemCollection collection = TRG_BezNaroku.SelectedItems;

		TableVydej.Rows.Clear();

		foreach (GridDataItem gridItem in collection)
		{
			decimal os_cislo = Globals.OsCislo;

			string id_pomucky = (gridItem["id_pomucky"]).Text.Trim();
			int id_na_sklade = int.Parse((gridItem["id_na_sklade"]).Text.Trim());
			string pomucka = (gridItem["nazev"]).Text.Trim();
			string id_sklad = (gridItem["id_sklad"]).Text.Trim();

			RadTextBox RTB_mnozstvi = (RadTextBox)gridItem["mnozstvi"].Controls[1];
			int mnozstvi = int.Parse(RTB_mnozstvi.Text.Trim());

			string velikost = (gridItem["velikost"]).Text.Trim();
			string pohlavi = (gridItem["pohlavi"]).Text.Trim();
			decimal? cena_akt;
			try
			{
				cena_akt = decimal.Parse(gridItem["cena_akt"].Text.Trim());
			}
			catch
			{
				cena_akt = null;
			}
			string atributy = (gridItem["atributy"]).Text.Trim();
			string pomu_pozn = (gridItem["pomu_pozn"]).Text.Trim();

			PridejDoVydeje(os_cislo, null, id_pomucky, id_na_sklade, null, pomucka, id_sklad, null, mnozstvi, velikost, pohlavi, cena_akt, atributy, pomu_pozn, true);
		}

		if (TableVydej.Rows.Count < 1) RadWindow1.VisibleOnPageLoad = false;
		else
			Label_Error.Visible = false;
	}

	/// <summary>
	/// Stages every selected issued row for transfer. Unlike returning, rows marked "n" are not
	/// skipped.
	/// </summary>
	protected void TRB_PrevedVse_Click(object sender, EventArgs e)
	{
		RadWindow3.VisibleOnPageLoad = true;

		GridItemCollection items = TRG_Vydane.SelectedItems;
		TablePrevodPomer.Rows.Clear();
		
		foreach (GridDataItem gridItem in items)
		{
			string id_pomucky = gridItem["id_pomucky"].Text.Trim();
			int id_na_sklade = int.Parse(gridItem["id_na_sklade"].Text.Trim());
			int id_vydeje = int.Parse(gridItem["id_vydeje"].Text.Trim());
			string pomucka = gridItem["pomucka"].Text.Trim();
			string id_sklad = gridItem["id_sklad"].Text.Trim();
			int mnozstvi = int.Parse(gridItem["mnozstvi"].Text.Trim());
			string velikost = gridItem["velikost"].Text.Trim();
			string pohlavi = gridItem["pohlavi"].Text.Trim();
			string vyd_pozn = gridItem["vyd_pozn"].Text.Trim();
			string vracet = gridItem["vracet"].Text.Trim();
			decimal? cena_akt;
			try
			{
				cena_akt = decimal.Parse(gridItem["cena_akt"].Text.Trim());
			}
			catch
			{
				cena_akt = null;
			}
			string atributy = gridItem["atributy"].Text.Trim();
			string pomu_pozn = gridItem["pomu_pozn"].Text.Trim();

			PridejDoPrevodu(id_pomucky, id_vydeje, pomucka, id_sklad, id_na_sklade,
				cena_akt, velikost, pohlavi, atributy, pomu_pozn, mnozstvi, vyd_pozn, vracet);
		}

		if (TablePrevodPomer.Rows.Count < 1) RadWindow3.VisibleOnPageLoad = false;
	}

	protected void TRG_HromadnyVydej_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		// Loads only while the third tab is selected.
		if (!RadTabStrip1.Tabs[2].Selected) { TRG_HromadnyVydej.DataSource = new DataTable(); return; }

		TRG_HromadnyVydej.DataSource = Pomucky.GetPomuckyZeVsechPomeru(Globals.OsCislo);
	}

	protected void TRG_HromadnyVydej_ItemCommand(object sender, GridCommandEventArgs e)
	{
		if (!(e.Item is GridDataItem)) return;
		RadWindow4.VisibleOnPageLoad = true;

		GridDataItem dataItem = e.Item as GridDataItem;

		int id = int.Parse(dataItem["id"].Text.Trim());
		string pocetMist = dataItem["pocetMist"].Text.Trim();
		// pocetMist has the form "issued/places". For example, "3/10" gives pocObs 3, pocMist 10
		// and pocNevydano 7. Text without "/" makes Substring throw.
		string pocMist = pocetMist.Substring(pocetMist.IndexOf("/") + 1);
		string pocObs = pocetMist.Substring(0, pocetMist.IndexOf("/"));
		int pocNevydano = int.Parse(pocMist) - int.Parse(pocObs);

		string id_pomucky = dataItem["id_pomucky"].Text.Trim();
		string pomucka = dataItem["nazev"].Text.Trim();
		string misto = dataItem["misto"].Text.Trim();

		Label_HromVydej.Text = "[%Výdej%] " + pocNevydano + " [%zaměstnancům na pracovním místě%] " + misto + " [%pracovní pomůcku%] " + pomucka + ".";

		// The place id and item id are kept in hidden fields for TRB_HromVydej_Click on the next
		// postback.
		HF_misto.Value = id.ToString();
		HF_pomucka.Value = id_pomucky;
	}

	protected void TRG_Prevod_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
	{
		TRG_Prevod.DataSource = TablePrevodPomer;
	}

	/// <summary>
	/// Only the first chosen entry is kept, so the box holds at most one.
	/// </summary>
	protected void RadAutoCompleteBox1_EntryAdded(object sender, AutoCompleteEntryEventArgs e)
	{
		//nechci narvat do pole vice hodnot
		if (RadAutoCompleteBox1.Entries.Count > 1)
		{
			var x = RadAutoCompleteBox1.Entries[0];
			RadAutoCompleteBox1.Entries.Clear();
			RadAutoCompleteBox1.Entries.Add(x);
		}
	}

	protected void TRB_Prevod2_Click(object sender, EventArgs e)
	{
		if (RadAutoCompleteBox1.Entries.Count < 1) return;

		string jmeno = RadAutoCompleteBox1.Entries[0].Text;
		// The target is parsed from the entry text. For "1234 - Name (5)", the number before " -"
		// gives os_cislo 1234, and the text inside the parentheses gives id_pom 5.
		decimal os_cislo = decimal.Parse(jmeno.Substring(0, jmeno.IndexOf("-") - 1).Trim());

		string idPom = jmeno.Substring(jmeno.IndexOf("(") + 1, jmeno.IndexOf(")") - 1 - jmeno.IndexOf("("));
		int id_pom = int.Parse(idPom);

		// Each staged issue is moved in turn. No exception is caught, so a failure part way leaves
		// the earlier rows moved and the staging table uncleared.
		foreach (DataRow row in TablePrevodPomer.Rows)
		{
			int id_vydeje = int.Parse(row["id_vydeje"].ToString().Trim());
			Pomucky.PrevedVydej(id_vydeje, os_cislo, id_pom);
		}

		TablePrevodPomer.Rows.Clear();

		RadWindow3.VisibleOnPageLoad = false;
		TRG_Vydane.Rebind();
		TRG_VydejZam.Rebind();


	}

	/// <summary>
	/// Opens the slip report page in a 900 × 700 popup window.
	/// </summary>
	protected void exportPDF(object sender, EventArgs e)
	{
		string url = "~/Sestavy/Pomucky_Vydejka.aspx";
		string jmeno = "[%Výdejka%]";
		int VyskaHotovy = 700;
		int SirkaHotovy = 900;
		PopupParam parametry = new PopupParam(this, jmeno, url);
		parametry.Status = true;
		parametry.Toolbar = false;
		parametry.Location = true;
		parametry.Menubar = true;
		parametry.Titulek = jmeno;
		parametry.Height = VyskaHotovy;
		parametry.Width = SirkaHotovy;
		parametry.Show();
	}
	/// <summary>
	/// Builds the slip table from the selected issued rows. Columns not filled here stay DBNull.
	/// </summary>
	protected void TRB_Vydejka_Click(object sender, EventArgs e)
	{
		DataTable tab = new DataTable();
		tab.Columns.Add("id_vyd", typeof(int));
		tab.Columns.Add("pomucka");
		tab.Columns.Add("jednotka");
		tab.Columns.Add("dat_vyd");
		tab.Columns.Add("sklad");
		tab.Columns.Add("pocet", typeof(decimal));
		tab.Columns.Add("vel1");
		tab.Columns.Add("vel2");
		tab.Columns.Add("inv_cislo");
		tab.Columns.Add("vyr_cislo");
		tab.Columns.Add("dat_vrac");
		tab.Columns.Add("dat_stor");
		tab.Columns.Add("perioda");
		tab.Columns.Add("cena");
		tab.Columns.Add("dat_exp");
		tab.Columns.Add("uziv");
		tab.Columns.Add("podpis");
		tab.Columns.Add("znacka");
		tab.Columns.Add("model");
		tab.Columns.Add("pomu_pozn");
		tab.Columns.Add("atributy");

		GridItemCollection collection = TRG_Vydane.SelectedItems;
		foreach (GridDataItem gridItem in collection)
		{
			DataRow row = tab.NewRow();

			row["id_vyd"] = int.Parse(gridItem["id_vydeje"].Text.Trim());
			row["pomucka"] = gridItem["id_pomucky"].Text.Trim() + " - " + gridItem["pomucka"].Text.Trim();
			row["dat_vyd"] = gridItem["dat_vydeje"].Text.Trim();
			row["sklad"] = gridItem["id_sklad"].Text.Trim();
			row["pocet"] = decimal.Parse(gridItem["mnozstvi"].Text.Trim());
			// Blank grid cells render as "&nbsp;". They are stored as null so the slip prints
			// nothing for them.
			row["vel1"] = gridItem["velikost"].Text.Trim() != "&nbsp;" ? gridItem["velikost"].Text.Trim() : null;
			row["cena"] = gridItem["cena_akt"].Text.Trim() != "&nbsp;"? gridItem["cena_akt"].Text.Trim(): null;
			row["uziv"] = gridItem["vydal"].Text.Trim();
			row["pomu_pozn"] = gridItem["pomu_pozn"].Text.Trim() != "&nbsp;" ? gridItem["pomu_pozn"].Text.Trim() : null;
			row["atributy"] = gridItem["atributy"].Text.Trim() != "&nbsp;" ? gridItem["atributy"].Text.Trim() : null;

			tab.Rows.Add(row);
		}

		// With nothing selected, no slip is stored and no popup opens.
		if (tab.Rows.Count < 1) return;

		// The table is put in Session under VydejkaPomucky before the popup opens.
		Session["VydejkaPomucky"] = tab;
		exportPDF(sender, e);
	}

	protected void TRB_HromVydej_Click(object sender, EventArgs e)
	{
		int id = int.Parse(HF_misto.Value.Trim());
		string pomVykazu = HF_pomucka.Value.Trim();
		string sklad = DDL_Sklady2.SelectedValue;

		// Bulk issue for the place and item kept in the hidden fields, using the warehouse from
		// DDL_Sklady2. A non-empty returned text is shown as an alert.
		string chceno = Pomucky.VydejVsem(id, pomVykazu, sklad);
		if (!string.IsNullOrEmpty(chceno))
		{
			MessageBox.Alert(Page, chceno);
		}

		RadWindow4.VisibleOnPageLoad = false;
		TRG_HromadnyVydej.Rebind();
	}

	/// <summary>
	/// Adds one label and text box row to TableEdit. The IDs come from the attribute id, so id 4
	/// gives "TB_atrib4". The same IDs must come out of both the first build and the Page_Load
	/// rebuild, or the save handler's lookup fails.
	/// </summary>
	private void PridejRadek(int idAtr, string nazevAtr, string hodnotaAtr)
	{
		// Empty or "&nbsp;" values appear as an empty text box.
		if (hodnotaAtr == "&nbsp;" || hodnotaAtr == null) hodnotaAtr = "";

		TableRow radek = new TableRow();
		TableCell td = new TableCell();
		TableCell td2 = new TableCell();
		Label label = new Label();
		RadTextBox tb = new RadTextBox();

		radek.Controls.Add(td);
		radek.Controls.Add(td2);
		td.Controls.Add(label);
		td2.Controls.Add(tb);

		//nastavení
		label.Text = nazevAtr + ":";
		label.ID = "Label_atrib" + idAtr;
		tb.Text = hodnotaAtr;
		tb.MaxLength = 200;
		tb.CssClass += " riTextBox riEnabled";

		//vzhled
		tb.Width = Unit.Percentage(100);
		tb.ID = "TB_atrib" + idAtr;
		td.HorizontalAlign = HorizontalAlign.Right;
		td.ID = "TCN_atrib" + idAtr;
		td2.ID = "TCD_atrib" + idAtr;
		radek.ID = "TR_atrib" + idAtr;
		td.CssClass = "DataFieldHeaderStyle";
		td2.CssClass = "DataFieldStyle";

		TableEdit.Controls.Add(radek);
	}

	/// <summary>
	/// Splits the stock record behind the staged row. The original keeps prij_mn minus the issued
	/// quantity, and a new record gets that quantity with the edited attributes. For example, 10 on
	/// stock with 3 issued leaves 7 and creates a record with 3. The staged row is then pointed at
	/// the new record.
	/// </summary>
	protected void TRB_UlozitZmeny_Click(object sender, EventArgs e)
	{

		try
		{
			int id_sklad = int.Parse(HF_SelectedID.Value);
			int mnozstvi = int.Parse(HF_SelectedMn.Value);

			// Only the first returned row is used. An empty result throws and is swallowed below.
			DataRow row = Pomucky.GetPomuckuNaSklade(id_sklad).Rows[0];

			int puvMnozstvi = int.Parse(row["prij_mn"].ToString().Trim());
			string id_pomucky = row["id_pomucky"].ToString().Trim();

			List<Pomucky.atribut> seznamAtr = Pomucky.GetAtributyPomucky(id_pomucky);
			List<Pomucky.atribut> atrList = new List<Pomucky.atribut>();

			for (int i = 0; i < seznamAtr.Count; i++)
			{
				// Each box is found by its generated ID, which works only because Page_Load
				// rebuilt the boxes on this postback.
				RadTextBox textBoxHodnota = (RadTextBox)WebControlHelper.FindControl(TableEdit, "TB_atrib" + seznamAtr[i].id);
				atrList.Add(new Pomucky.atribut(seznamAtr[i].id, seznamAtr[i].nazev, textBoxHodnota.Text.Trim()));
			}

			string id_sklad_sklady = row["id_sklad"].ToString().Trim();
			decimal? cena_poriz = GetNullOrData.GetDecimal(row["cena_poriz"]);
			decimal? cena_akt = GetNullOrData.GetDecimal(row["cena_akt"]);
			string pomu_pozn = GetNullOrData.GetString(row["pomu_pozn"]);
			int? id_velikosti = GetNullOrData.GetInt32(row["id_velikosti"]);

			Pomucky.UpdateNaSklade(id_sklad, puvMnozstvi - mnozstvi,
				null, null, null, null,
				null, ReadGlobalResource.ZmenaTextu("[%Rozděleno při výdeji%]."));

			// The new record copies the warehouse, prices, note and size id of the original, with
			// the edited attributes.
			int sklad2 = Pomucky.PridejNaSklad(id_pomucky, id_sklad_sklady, mnozstvi,
				cena_poriz, cena_akt, pomu_pozn, id_velikosti,
				atrList, ReadGlobalResource.ZmenaTextu("[%Rozděleno při výdeji%]."));

			//změna v tabulce na stránce
			foreach (DataRow radekV in TableVydej.Rows)
			{
				int idskl = int.Parse(radekV["id_na_sklade"].ToString().Trim());
				if (id_sklad != idskl) continue;

				// Non-empty values are joined with ", ", so "L" and "blue" give "L, blue". The
				// trailing separator is then cut off.
				string atributy = "";
				foreach (Pomucky.atribut atr in atrList)
				{
					if (!string.IsNullOrEmpty(atr.hodnota))
							atributy = atributy + atr.hodnota + ", ";
				}
				if (!string.IsNullOrEmpty(atributy))
					atributy = atributy.Substring(0, atributy.Length - 2);

				// The staged row now issues from the new record.
				radekV["id_na_sklade"] = sklad2;
				radekV["atributy"] = atributy;
			}

		}
		catch
		{
		}
		finally
		{
			// Any error above is swallowed, and the grid is still rebound and the window closed.
			TRG_Vydej.Rebind();
			RadWindow_EditAtrib.VisibleOnPageLoad = false;
		}
	}

}
