/*
 * Backs a page of Telerik grids over records that Pomucky returns per sklad. TRadGridSklad shows
 * summed totals, and selecting one of its rows fills TRadGridPomucka with the individual
 * id_na_sklade records. An edit dialog (RadWindow1) then saves, splits, merges or invalidates one
 * record. Rows can be dropped or commanded into a session-held table (TablePrevod) and sent to
 * another sklad by RB_Prevezt_Click, while pending transfers are listed, inspected, accepted,
 * cancelled or returned through TRadGridPrijem and TRadGridDetail. State between postbacks lives
 * in hidden fields, in ViewState (dialog attributes and the issued list) and in Session (the
 * transfer table). Attribute columns and edit rows are created at run time and linked by the
 * "atrib" + id naming, so Page_Load must rebuild the edit rows before the save handlers look them
 * up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.WebControls;
using AlriDor.Personal;

public partial class Manazer_Pomucky_PomuckyInventura : TPage {

    public Manazer_Pomucky_PomuckyInventura() {
        IdPrava = 459;
    }

    #region Variables

    /// <summary>
    /// Attribute id, name and value for the record open in the edit dialog. The editovat command
    /// fills it and stores it in ViewState["atributy"], and Page_Load reads it back on later
    /// postbacks to rebuild the same input rows.
    /// </summary>
    List<Pomucky.atribut> AtributyList = new List<Pomucky.atribut>();

    #endregion

    protected override void Page_Load(object sender, EventArgs e) {
        base.Page_Load(sender, e);
        if (!IsPostBack) {

        }

        // Controls added by PridejRadek do not survive a postback. While the dialog flag is "true"
        // they are rebuilt on every load with the same IDs, so the posted text can be loaded into
        // them and the save handlers can find the TB_atrib<id> textboxes.
        if (RadWindow1Field.Value == "true") {
            if (ViewState["atributy"] != null) {
                AtributyList = (List<Pomucky.atribut>)ViewState["atributy"];
                foreach (Pomucky.atribut a in AtributyList) {
                    PridejRadek(a.id, a.nazev, a.hodnota);
                }
            }
        }

        // When Pomucky.Velikosti is false, the size and pohlavi columns and TableRow6 are hidden.
        // FindAllByDataField(...)[0] expects each of these grids to have a column bound to that
        // field.
        if (!Pomucky.Velikosti) {
            TRadGridPomucka.Columns.FindAllByDataField("velikost")[0].Visible = false;
            TRadGridPomucka.Columns.FindAllByDataField("pohlavi")[0].Visible = false;
            TRadGridDetail.Columns.FindAllByDataField("velikost")[0].Visible = false;
            TableRow6.Visible = false;
        }

        // Reset on every request. The handlers that open these windows set VisibleOnPageLoad back
        // to true, so a window shows only in the response to the action that opened it.
        RadWindow3.VisibleOnPageLoad = false;
        RadWindow4.VisibleOnPageLoad = false;

        // zakaz storno a pohrbu u vybraneho zakaznika
        if (AlriDor.Zakaznik.IsCurrent("ZAKAZNIK_A")) {
            TRB_ZrusitPrevod.Visible = false;
            TRadGridDetail.Columns.FindByUniqueName("editCol").Visible = false;
            TRadGridDetail.Columns.FindByUniqueName("deleteCol").Visible = false;
        }

    }

    /// <summary>
    /// Runs after all postback handlers, so the RadWindow1Field value they leave behind decides the
    /// dialog's visibility, whatever RadWindow1.Visible was set to earlier in the request.
    /// </summary>
    protected override void OnPreRenderComplete(EventArgs e) {
        base.OnPreRenderComplete(e);
        RadWindow1.Visible = RadWindow1Field.Value == "true";
    }

    /// <summary>
    /// Imports each uploaded file separately, so one failing file does not stop the others. Success
    /// lines are collected first and failure lines, each with its exception message, are appended
    /// after them; for example, if file a succeeds and file b fails, one success line is followed
    /// by b's failure line and its error text.
    /// </summary>
    protected void TRB_uploadFile_Click(object sender, EventArgs e) {
        string vyjimka = "";
        string oznameni = "";
        foreach (UploadedFile file in RAU_ImportSklady.UploadedFiles) {
            string nazev = file.FileName;
            System.IO.Stream obsah = file.InputStream;
            try {
                Pomucky.ImportPomucek(obsah, nazev);
                oznameni += "\n[%Pomůcky ze souboru%] " + nazev + " [%úspěšně importovány%].";
            }
            catch (Exception ex) {
                vyjimka += "\n[%Soubor%] " + nazev + " [%NEBYL importován kvůli chybám na řádcích%]:";
                vyjimka += ex.Message;
            }
        }
        oznameni += vyjimka;

        // Every message starts with a newline, so only the very first newline is dropped to avoid
        // a blank first line. An empty result stays empty.
        if (!string.IsNullOrEmpty(oznameni)) if (oznameni.Substring(0, 1) == "\n") oznameni = oznameni.Substring(1);
        RTB_vystupniText.Text = oznameni;
    }

    /// <summary>
    /// Changing the selection hides the detail section, because TRadGridPomucka still refers to the
    /// sklad chosen earlier through HF_sklad.
    /// </summary>
    protected void TDropDown3_SelectedIndexChanged(object sender, EventArgs e) {
        DIV_NaSklade.Visible = false;
        TRadGridSklad.Rebind();
    }

    /// <summary>
    /// Chooses what TRadGridSklad shows from TDropDownSklad's items and selection, then fills
    /// Label1 to Label3 with totals. With more than two items, index 0 shows nothing, index 1
    /// merges the data of every sklad from GetSklady, and a higher index shows one sklad. With one
    /// or two items the selected value is used directly.
    /// </summary>
    protected void TRadGridSklad_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        int prijato = 0;
        int vydano = 0;
        DataTable pomucky_na_sklade = null;
        // The controls for creating a new record start hidden and are made visible only in the
        // single-sklad branch.
        TRB_ZalozNovou.Visible = false;
        TDD_VyberPomucku.Visible = false;

        if (!(TDropDownSklad.SelectedIndex >= 1 || TDropDownSklad.Items.Count <= 2) || TDropDownSklad.Items.Count == 0) {

            TRadGridSklad.DataSource = new DataTable();
            DIV_NaSklade.Visible = false;

        } else if (TDropDownSklad.SelectedIndex == 1 && TDropDownSklad.Items.Count > 2) {

            DataTable sklady = Pomucky.GetSklady();
            foreach (DataRow r in sklady.Rows) {
                String sklad = r["sklad"].ToString().Trim();
                // The first sklad's table becomes the accumulator, and the rows of the others are
                // copied into it through ItemArray, so every call must return the same column
                // layout.
                if (pomucky_na_sklade == null)
                    pomucky_na_sklade = Pomucky.GetPomuckyNaSklade(sklad, null, null, false);
                else {
                    DataTable dtp = Pomucky.GetPomuckyNaSklade(sklad, null, null, false);
                    foreach (DataRow dr in dtp.Rows) {
                        pomucky_na_sklade.Rows.Add(dr.ItemArray);
                    }
                }

            }

        } else if (TDropDownSklad.Items.Count > 0) {
            // Values have the form "code - text", and the part before the first "-" is the sklad
            // code; for example, "S1 - North" gives "S1". The "---" entry returns before the
            // labels are updated, so they keep their earlier text.
            String sklad = TDropDownSklad.SelectedValue;
            if (sklad.Trim() == "---")
                return;

            int index = sklad.IndexOf("-");
            sklad = sklad.Substring(0, index).Trim();
            pomucky_na_sklade = Pomucky.GetPomuckyNaSklade(sklad, null, null, false);

            TRB_ZalozNovou.Visible = true;
            TDD_VyberPomucku.Visible = true;

        }


        // Merges rows that share id_pomucky, id_sklad and nazev and sums their quantities, so each
        // combination appears once. For example, two rows with prij_mn 5 and 3 become one row with
        // 8.
        if (pomucky_na_sklade != null) {
            var grouped = from p in pomucky_na_sklade.AsEnumerable()
                          group p by new { id_pomucky = p.Field<string>("id_pomucky"), id_sklad = p.Field<string>("id_sklad"), nazev = p.Field<string>("nazev") } into g
                          select new { id_pomucky = g.Key.id_pomucky, id_sklad = g.Key.id_sklad, nazev = g.Key.nazev, prij_mn = g.Sum(row => row.Field<int>("prij_mn")), vydano = g.Sum(row => row.Field<int>("vydano")), skladem = g.Sum(row => row.Field<int>("skladem")) };

            DataTable grupovani = new DataTable();
            grupovani.Columns.Add("id_pomucky", typeof(string));
            grupovani.Columns.Add("id_sklad", typeof(string));
            grupovani.Columns.Add("nazev", typeof(string));
            grupovani.Columns.Add("prij_mn", typeof(int));
            grupovani.Columns.Add("vydano", typeof(int));
            grupovani.Columns.Add("skladem", typeof(int));

            foreach (var p in grouped) {
                DataRow radek = grupovani.NewRow();
                radek["id_pomucky"] = p.id_pomucky;
                radek["id_sklad"] = p.id_sklad;
                radek["nazev"] = p.nazev;
                radek["prij_mn"] = p.prij_mn;
                radek["vydano"] = p.vydano;
                radek["skladem"] = p.skladem;
                grupovani.Rows.Add(radek);
                // Running totals over all groups feed the labels below.
                prijato = prijato + p.prij_mn;
                vydano = vydano + p.vydano;
            }

            TRadGridSklad.DataSource = grupovani;
        }

        Label1.Text = prijato.ToString();
        Label2.Text = vydano.ToString();

        // The balance shown is received minus issued; for example, 12 and 5 give 7. With no data
        // all three labels show 0.
        int stavPom = prijato - vydano;
        Label3.Text = stavPom.ToString();
    }

    /// <summary>
    /// "vybrat" loads TRadGridPomucka for the chosen row and rebuilds its attribute columns.
    /// "zobrazVydane" opens RadWindow4 with the issued list for the whole id_pomucky in that sklad.
    /// </summary>
    protected void TRadGridSklad_ItemCommand(object sender, GridCommandEventArgs e) {
        if (e.CommandName == "vybrat" && e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            // A non-empty CommandArgument is read as a row index into TRadGridSklad.Items, and
            // that row replaces the clicked item.
            if (!string.IsNullOrEmpty(e.CommandArgument.ToString())) {
                int idR = int.Parse(e.CommandArgument.ToString());
                item = (GridDataItem)TRadGridSklad.Items[idR];
            }
            // These hidden fields carry the selection to TRadGridPomucka_NeedDataSource and to
            // later commands. The caption has the form "id_sklad - nazev", and later code recovers
            // nazev from the text after " - ".
            HF_sklad.Value = item["id_sklad"].Text.ToString().Trim();
            HF_pomucka.Value = item["id_pomucky"].Text.ToString().Trim();
            TRadGridPomucka.MasterTableView.Caption = item["id_sklad"].Text.ToString().Trim() + " - " + item["nazev"].Text.ToString().Trim();

            List<Pomucky.atribut> atributy = Pomucky.GetAtributyPomucky(item["id_pomucky"].Text.ToString().Trim());
            // Every column after pomu_pozn is treated as an attribute column: all of them are
            // removed, and one is added for each attribute of this id_pomucky, named "atrib" + id
            // so the save handlers can split the id back out. Each column joins the collection
            // before its properties are set, which is what lets Telerik keep the state of columns
            // added in code.
            int startIndex = TRadGridPomucka.MasterTableView.Columns.IndexOf(TRadGridPomucka.MasterTableView.GetColumn("pomu_pozn")) + 1;
            while (TRadGridPomucka.MasterTableView.Columns.Count > startIndex) {
                TRadGridPomucka.MasterTableView.Columns.Remove(TRadGridPomucka.MasterTableView.Columns[startIndex]);
            }
            foreach (Pomucky.atribut a in atributy) {
                GridBoundColumn column = new GridBoundColumn();
                TRadGridPomucka.MasterTableView.Columns.Add(column);
                column.HeaderText = a.nazev;
                string colname = "atrib" + a.id;
                column.DataField = colname;
                column.SortExpression = colname;
                column.UniqueName = colname;
            }

            DIV_NaSklade.Visible = true;
            TRadGridPomucka.Rebind();
        } else if (e.CommandName == "zobrazVydane" && (object)e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            string pomucka = item["id_pomucky"].Text.ToString().Trim();
            string sklad = item["id_sklad"].Text.ToString().Trim();
            string nazev = item["nazev"].Text.ToString().Trim();

            // GetVydane is filtered only by pomucka and sklad here. An extra jmeno column is
            // filled for each row from os_cislo.
            DataTable datove_zdroje = Pomucky.GetVydane(null, null, pomucka, sklad, null, null, null, false);
            datove_zdroje.Columns.Add("jmeno");
            foreach (DataRow dr in datove_zdroje.Rows) {
                decimal oscis = (decimal)AlriDor.Data.GetNullOrData.GetDecimal(dr["os_cislo"]);
                dr["jmeno"] = AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno(oscis);
            }

            RadWindow4.VisibleOnPageLoad = true;
            TRG_Vydane.MasterTableView.Caption = "[%Sklad%] " + sklad + ": [%pomůcka%] " + pomucka + " - " + nazev;
            // The table is kept in ViewState so TRG_Vydane_NeedDataSource can rebind it on later
            // requests, such as paging or sorting, without querying again.
            ViewState["TRG_Vydane"] = datove_zdroje;
            TRG_Vydane.Rebind();
        }
    }

    /// <summary>
    /// Nothing is bound until a TRadGridSklad row has set HF_sklad. An empty HF_pomucka becomes
    /// null, and CHB_Zneplatnene supplies the last argument.
    /// </summary>
    protected void TRadGridPomucka_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        if (!string.IsNullOrEmpty(HF_sklad.Value.ToString().Trim())) {
            string pomucka = (!string.IsNullOrEmpty(HF_pomucka.Value.ToString().Trim())) ? HF_pomucka.Value.Trim() : null;
            TRadGridPomucka.DataSource = Pomucky.GetPomuckyNaSklade(HF_sklad.Value.ToString().Trim(), pomucka, null, CHB_Zneplatnene.Checked);
        }

    }

    /// <summary>
    /// "editovat" opens RadWindow1 filled from the clicked row, "Prevod" adds the row to the
    /// transfer table, and "zobrazVydane" shows the issued list for this single id_na_sklade.
    /// </summary>
    protected void TRadGridPomucka_ItemCommand(object sender, GridCommandEventArgs e) {
        if (e.CommandName == "editovat" && e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;

            // This hidden field keeps the dialog open across postbacks; Page_Load and
            // OnPreRenderComplete both read it.
            RadWindow1Field.Value = "true";
            RadWindow1.Visible = true;

            // The size list always starts with "---" (value 0). Rows without hodnota or
            // id_velikosti are left out, and a pohlavi value is appended in brackets; for example,
            // hodnota "L" with pohlavi "x" gives "L (x)".
            DataTable velikosti = Pomucky.GetVeliostiNaSklade((int.Parse(item["id_na_sklade"].Text.Trim())));
            TDropDownVelikost.Items.Clear();
            TDropDownVelikost.Items.Add(new ListItem("---", "0"));
            foreach (DataRow dr in velikosti.Rows) {
                if (!string.IsNullOrEmpty(dr["hodnota"].ToString().Trim()) && !string.IsNullOrEmpty(dr["id_velikosti"].ToString().Trim())) {
                    string textv = dr["hodnota"].ToString().Trim();
                    if (!string.IsNullOrEmpty(dr["pohlavi"].ToString().Trim()))
                        textv += " (" + dr["pohlavi"].ToString().Trim() + ")";
                    TDropDownVelikost.Items.Add(new ListItem(textv, dr["id_velikosti"].ToString().Trim()));
                }
            }
            // An empty grid cell renders its text as "&nbsp;", so that value means no size. -1
            // keeps the "---" entry (value 0) selected.
            int idvel = (item["id_velikosti"].Text.Trim() != "&nbsp;") ? int.Parse(item["id_velikosti"].Text.Trim()) : -1;
            if (idvel > 0)
                TDropDownVelikost.SelectedValue = idvel.ToString();

            RTB_Id_na_sklade.Text = item["id_na_sklade"].Text.Trim();
            RTB_Prijato.Text = item["prij_mn"].Text.Trim();
            RTB_Vydano.Text = item["vydano"].Text.Trim();
            RTB_CenaPoriz.Text = (item["cena_poriz"].Text.Trim() != "&nbsp;") ? item["cena_poriz"].Text.Trim() : "";
            RTB_CenaAkt.Text = (item["cena_akt"].Text.Trim() != "&nbsp;") ? item["cena_akt"].Text.Trim() : "";
            RTB_Poznamka.Text = (item["pomu_pozn"].Text.Trim() != "&nbsp;") ? item["pomu_pozn"].Text.Trim() : "";

            // Shows the [%Zneplatnit%] text when dat_znepl is empty and [%Obnovit%] otherwise.
            // These match the two actions RB_Zneplatnit_Click chooses between using
            // JePomuckaPlatna.
            string datzneplat = item["dat_znepl"].Text.Trim();
            if (String.IsNullOrEmpty(datzneplat) || datzneplat == "&nbsp;")
                RB_Zneplatnit.Text = "[%Zneplatnit%]";
            else
                RB_Zneplatnit.Text = "[%Obnovit%]";

            // The code maps cell i to column i - 2, so attribute cells start three places after
            // pomu_pozn's column index. For example, with pomu_pozn at column 9, the attributes
            // are columns 10 onwards and cells 12 onwards.
            int startAttrIndex = TRadGridPomucka.MasterTableView.Columns.IndexOf(TRadGridPomucka.MasterTableView.GetColumn("pomu_pozn")) + 3;
            AtributyList.Clear();
            if (item.Cells.Count > startAttrIndex) {

                for (int i = startAttrIndex; i < item.Cells.Count; i++) {
                    TableCell tc = item.Cells[i];
                    string idS = TRadGridPomucka.MasterTableView.Columns[i - 2].UniqueName;
                    idS = idS.Substring("atrib".Length);
                    int id = int.Parse(idS);

                    // The row is added now for this response, and the list entry lets Page_Load
                    // add the same row again on following postbacks.
                    PridejRadek(id, TRadGridPomucka.MasterTableView.Columns[i - 2].HeaderText.Trim(), tc.Text.Trim());
                    AtributyList.Add(new Pomucky.atribut(id, TRadGridPomucka.MasterTableView.Columns[i - 2].HeaderText.Trim(), tc.Text.Trim()));
                }
                ViewState["atributy"] = AtributyList;
            }

        } else if (e.CommandName == "Prevod" && e.Item is GridDataItem) {
            PrevodDoTabulky((GridDataItem)e.Item);
        } else if (e.CommandName == "zobrazVydane" && (object)e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            string pomucka = HF_pomucka.Value;
            string sklad = HF_sklad.Value;
            // nazev is recovered from the caption set by the "vybrat" command, taking the text
            // after the first " - ".
            string nazev = TRadGridPomucka.MasterTableView.Caption.Substring(TRadGridPomucka.MasterTableView.Caption.IndexOf(" - ") + 3);
            int id_na_sklade = int.Parse(item["id_na_sklade"].Text.Trim());

            DataTable datove_zdroje = Pomucky.GetVydane(null, null, pomucka, sklad, id_na_sklade, null, null, false);
            datove_zdroje.Columns.Add("jmeno");
            foreach (DataRow dr in datove_zdroje.Rows) {
                decimal oscis = (decimal)AlriDor.Data.GetNullOrData.GetDecimal(dr["os_cislo"]);
                dr["jmeno"] = AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno(oscis);
            }

            RadWindow4.VisibleOnPageLoad = true;
            TRG_Vydane.MasterTableView.Caption = "[%Sklad%] " + sklad + ": [%pomůcka%] " + pomucka + " - " + nazev + " (ID: " + id_na_sklade + ")";
            ViewState["TRG_Vydane"] = datove_zdroje;
            TRG_Vydane.Rebind();
        }
    }

    /// <summary>
    /// Builds one label/textbox row for an attribute and appends it to TableEdit. The IDs are built
    /// from the attribute id (TB_atrib&lt;id&gt;, Label_atrib&lt;id&gt; and so on), and the save
    /// handlers find the values through them, so attribute ids must be unique within the dialog.
    /// The label gets a trailing ":" that TRB_UlozitNovou_Click strips off again.
    /// </summary>
    private void PridejRadek(int idAtr, String nazevAtr, string hodnotaAtr) {
        // "&nbsp;" coming from an empty grid cell is shown as an empty textbox.
        if (hodnotaAtr == "&nbsp;") hodnotaAtr = "";

        TableRow tr1 = new TableRow();
        TableCell tc1 = new TableCell();
        TableCell tc2 = new TableCell();
        Label lab1 = new Label();
        RadTextBox tb1 = new RadTextBox();

        tr1.Controls.Add(tc1);
        tr1.Controls.Add(tc2);
        tc1.Controls.Add(lab1);
        tc2.Controls.Add(tb1);

        lab1.Text = nazevAtr + ":";
        lab1.ID = "Label_atrib" + idAtr;

        tb1.Text = hodnotaAtr;
        tb1.MaxLength = 200;
        tb1.CssClass += " riTextBox riEnabled";
        tb1.Width = Unit.Percentage(100);
        tb1.ID = "TB_atrib" + idAtr;

        tc1.HorizontalAlign = HorizontalAlign.Right;

        tc1.ID = "TCN_atrib" + idAtr;
        tc2.ID = "TCD_atrib" + idAtr;
        tr1.ID = "TR_atrib" + idAtr;

        tc1.CssClass = "DataFieldHeaderStyle";
        tc2.CssClass = "DataFieldStyle";

        TableEdit.Controls.Add(tr1);
    }

    /// <summary>
    /// Saves the dialog onto the existing record. UpdateNaSklade returns an id: when it differs
    /// from the edited one, RadWindow2 offers to merge the two and HF_IdNaSklade keeps the other id
    /// for TRB_Spojit_Click; otherwise the dialog closes and its attribute rows are removed.
    /// </summary>
    protected void TRB_UlozitZmeny_Click(object sender, EventArgs e) {
        const int min = 1;
        ErrorZalozeni.Visible = false;

        int idNaSkl = int.Parse(RTB_Id_na_sklade.Text.Trim());
        int prijato = int.Parse(RTB_Prijato.Text.Trim());
        // Blank or "&nbsp;" prices become 0, and any price below min (1) is then stored as null;
        // for example, "0.50" becomes null and "12" stays 12. A size of "---" (value 0) likewise
        // becomes null.
        decimal? cenaPor = (!string.IsNullOrEmpty(RTB_CenaPoriz.Text.Trim()) && RTB_CenaPoriz.Text.Trim() != "&nbsp;") ? decimal.Parse(RTB_CenaPoriz.Text.Trim()) : 0;
        decimal? cenaAkt = (!string.IsNullOrEmpty(RTB_CenaAkt.Text.Trim()) && RTB_CenaAkt.Text.Trim() != "&nbsp;") ? decimal.Parse(RTB_CenaAkt.Text.Trim()) : 0;
        if (cenaPor < min)
            cenaPor = null;
        if (cenaAkt < min)
            cenaAkt = null;
        String vystupPozn = (!string.IsNullOrEmpty(RTB_Poznamka.Text.Trim()) && RTB_Poznamka.Text.Trim() != "&nbsp;") ? RTB_Poznamka.Text.Trim() : null;
        int? IdVelikosti = int.Parse(TDropDownVelikost.SelectedItem.Value);
        if (IdVelikosti < min)
            IdVelikosti = null;
        List<Pomucky.atribut> listAtribut = new List<Pomucky.atribut>();
        // Unlike the cell loop in the editovat command, this loop walks columns, so the first
        // attribute comes directly after pomu_pozn with no offset. Each column's "atrib" + id name
        // leads to the TB_atrib<id> textbox that Page_Load rebuilt.
        int startAttrIndex = TRadGridPomucka.MasterTableView.Columns.IndexOf(TRadGridPomucka.MasterTableView.GetColumn("pomu_pozn")) + 1;

        if (TRadGridPomucka.MasterTableView.Columns.Count > startAttrIndex) {
            for (int i = startAttrIndex; i < TRadGridPomucka.MasterTableView.Columns.Count; i++) {
                string idS = TRadGridPomucka.MasterTableView.Columns[i].UniqueName;
                idS = idS.Substring("atrib".Length);
                int id = int.Parse(idS);
                RadTextBox val = (RadTextBox)AlriDor.WebControls.WebControlHelper.FindControl(TableEdit, "TB_atrib" + id);
                Pomucky.atribut atrib = new Pomucky.atribut();
                atrib.hodnota = val.Text.Trim();
                atrib.id = id;
                listAtribut.Add(atrib);
            }
        }

        int id_n_sk = Pomucky.UpdateNaSklade(idNaSkl, prijato, cenaPor, cenaAkt, vystupPozn, IdVelikosti, listAtribut, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Editace v Inventuře%]"));

        if (!(id_n_sk == idNaSkl)) {
            RadWindow2.VisibleOnPageLoad = true;
            HF_IdNaSklade.Value = id_n_sk.ToString();
        } else {
            RadWindow1Field.Value = "false";
            RadWindow1.Visible = false;
            PromazTableEdit();
            TRadGridPomucka.Rebind();
        }

        TRadGridSklad.Rebind();
    }

    /// <summary>
    /// Removes every control after the first seven in TableEdit. PridejRadek appends attribute rows
    /// at the end, so this clears them. The save and split handlers call it when they close the
    /// dialog.
    /// </summary>
    private void PromazTableEdit() {
        while (TableEdit.Controls.Count > 7)
            TableEdit.Controls.RemoveAt(7);
    }

    /// <summary>
    /// Splits the edited record: the quantity typed into RTB_Prijato moves to a new record with the
    /// dialog's prices, note, size and attributes, and the original keeps the rest. The original is
    /// re-read through GetPomuckuNaSklade for its id_pomucky, id_sklad and stored prij_mn.
    /// </summary>
    protected void TRB_UlozitNovou_Click(object sender, EventArgs e) {
        const int min = 1;
        ErrorZalozeni.Visible = false;

        int idNaSkl = int.Parse(RTB_Id_na_sklade.Text.Trim());
        int prijato = int.Parse(RTB_Prijato.Text.Trim());
        decimal? cenaPor = (!string.IsNullOrEmpty(RTB_CenaPoriz.Text.Trim()) && RTB_CenaPoriz.Text.Trim() != "&nbsp;") ? decimal.Parse(RTB_CenaPoriz.Text.Trim()) : 0;
        decimal? cenaAkt = (!string.IsNullOrEmpty(RTB_CenaAkt.Text.Trim()) && RTB_CenaAkt.Text.Trim() != "&nbsp;") ? decimal.Parse(RTB_CenaAkt.Text.Trim()) : 0;
        if (cenaPor < min)
            cenaPor = null;
        if (cenaAkt < min)
            cenaAkt = null;
        String vystupPozn = (!string.IsNullOrEmpty(RTB_Poznamka.Text.Trim()) && RTB_Poznamka.Text.Trim() != "&nbsp;") ? RTB_Poznamka.Text.Trim() : null;
        int? IdVelikosti = int.Parse(TDropDownVelikost.SelectedItem.Value);
        if (IdVelikosti < min)
            IdVelikosti = null;
        List<Pomucky.atribut> listAtribut = new List<Pomucky.atribut>();
        int startAttrIndex = TRadGridPomucka.MasterTableView.Columns.IndexOf(TRadGridPomucka.MasterTableView.GetColumn("pomu_pozn")) + 1;

        if (TRadGridPomucka.MasterTableView.Columns.Count > startAttrIndex) {
            for (int i = startAttrIndex; i < TRadGridPomucka.MasterTableView.Columns.Count; i++) {
                string idS = TRadGridPomucka.MasterTableView.Columns[i].UniqueName;
                idS = idS.Substring("atrib".Length);
                int id = int.Parse(idS);
                RadTextBox val = (RadTextBox)AlriDor.WebControls.WebControlHelper.FindControl(TableEdit, "TB_atrib" + id);
                Label nazev = (Label)AlriDor.WebControls.WebControlHelper.FindControl(TableEdit, "Label_atrib" + id);
                Pomucky.atribut atrib = new Pomucky.atribut();
                atrib.hodnota = val.Text.Trim();
                atrib.id = id;
                // Drops the last character, which is the ":" that PridejRadek appended to the
                // label.
                atrib.nazev = nazev.Text.Trim().Substring(0, nazev.Text.Length - 1);
                listAtribut.Add(atrib);
            }
        }


        DataTable na_sklade = Pomucky.GetPomuckuNaSklade(idNaSkl);
        string id_pomucky = na_sklade.Rows[0]["id_pomucky"].ToString().Trim();
        string id_sklad = na_sklade.Rows[0]["id_sklad"].ToString().Trim();
        int prij_mn = int.Parse(na_sklade.Rows[0]["prij_mn"].ToString().Trim());
        // The new part must be strictly smaller than the stored quantity. With 10 stored and 3
        // entered, the original is left with 7 and a new record gets 3; entering 10 or more shows
        // ErrorZalozeni and changes nothing.
        if (prij_mn <= prijato) {
            ErrorZalozeni.Text = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Nelze rozdělit veškeré nebo větší množství než je na skladě. Pokud chcete uložit změny pro všechny pomůcky, klikněte na tlačítko 'Uložit'%].");
            ErrorZalozeni.Visible = true;
            return;
        }

        // The original is reduced before the new record is added, and both calls receive the same
        // note text.
        Pomucky.UpdateMnozstviNaSklade(idNaSkl, prij_mn - prijato, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Rozděleno v Inventuře%]"));
        int newIdNaSk = Pomucky.PridejNaSklad(id_pomucky, id_sklad, prijato, cenaPor, cenaAkt, vystupPozn, IdVelikosti, listAtribut, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Rozděleno v Inventuře%]"));

        RadWindow1Field.Value = "false";
        RadWindow1.Visible = false;
        PromazTableEdit();
        TRadGridPomucka.Rebind();
    }

    /// <summary>
    /// Merges the edited record with the id that UpdateNaSklade returned, kept in HF_IdNaSklade,
    /// then hides both windows.
    /// </summary>
    protected void TRB_Spojit_Click(object sender, EventArgs e) {
        int id = int.Parse(RTB_Id_na_sklade.Text.Trim());
        int id_druheho = int.Parse(HF_IdNaSklade.Value.Trim());
        Pomucky.SpojitPomucky(id, id_druheho);

        RadWindow2.VisibleOnPageLoad = false;
        RadWindow1Field.Value = "false";
        RadWindow1.Visible = false;

        TRadGridPomucka.Rebind();
    }

    /// <summary>
    /// Declining the merge only hides RadWindow2. The change already saved by UpdateNaSklade stays,
    /// and RadWindow1 stays however RadWindow1Field left it.
    /// </summary>
    protected void TRB_Nespojovat_Click(object sender, EventArgs e) {
        RadWindow2.VisibleOnPageLoad = false;
    }

    protected void CHB_Zneplatnene_CheckedChanged(object sender, EventArgs e) {
        TRadGridPomucka.Rebind();
    }

    /// <summary>
    /// Toggles the validity of the record in the dialog: a valid record is invalidated and an
    /// invalid one restored. Any exception keeps the dialog visible and shows the exception message
    /// in ErrorZalozeni.
    /// </summary>
    protected void RB_Zneplatnit_Click(object sender, EventArgs e) {
        ErrorZalozeni.Visible = false;
        try {

            int id = int.Parse(RTB_Id_na_sklade.Text.Trim());
            if (Pomucky.JePomuckaPlatna(id))
                Pomucky.ZneplatnitNaSklade(id, null);
            else
                Pomucky.ObnovPlatnost(id);
            RadWindow1Field.Value = "false";
            RadWindow1.Visible = false;
            TRadGridPomucka.Rebind();

        } catch (Exception ex) {
            RadWindow1.Visible = true;
            ErrorZalozeni.Text = ex.Message;
            ErrorZalozeni.Visible = true;
        }
    }

    /// <summary>
    /// Binds the transfer grid to the session table. Reading TablePrevod here also creates the
    /// table on first use.
    /// </summary>
    protected void TRadGrid1_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        TRadGridPrevod.DataSource = TablePrevod;
    }

    /// <summary>
    /// Session-backed list of rows chosen for transfer, shared by all requests of the same session.
    /// The getter creates an empty five-column table on first access. If the session entry cannot
    /// be read as a DataTable, the entry is cleared and a new table that is not stored is returned.
    /// </summary>
    protected DataTable TablePrevod {
        get {
            try {
                if (Session["TablePrevod"] == null) {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("id_sklad");
                    dt.Columns.Add("id_pomucky");
                    dt.Columns.Add("nazev");
                    dt.Columns.Add("id_na_sklade");
                    dt.Columns.Add("mnozstvi");
                    Session["TablePrevod"] = dt;
                }
                return (DataTable)Session["TablePrevod"];
            } catch {
                Session["TablePrevod"] = null;
            }

            return new DataTable();
        }
        set {
            Session["TablePrevod"] = value;
        }
    }

    /// <summary>
    /// Only drops onto TRadGridPrevod are handled. Each dragged row goes through PrevodDoTabulky,
    /// which ignores rows already in the table.
    /// </summary>
    protected void TRadGridPomucka_RowDrop(object sender, GridDragDropEventArgs e) {
        if (e.DestinationGrid.ID == TRadGridPrevod.ID) {
            foreach (GridDataItem draggedItem in e.DraggedItems) {
                PrevodDoTabulky(draggedItem);
            }
        }
    }

    /// <summary>
    /// Adds one TRadGridPomucka row to the session transfer table, reading cells by fixed position
    /// (4 for id_na_sklade, 5 for the quantity). It does nothing when that id_na_sklade is already
    /// listed. It reads Session directly, so the table must already have been created by
    /// TablePrevod's getter.
    /// </summary>
    protected void PrevodDoTabulky(GridDataItem draggedItem) {
        DataTable dt = (DataTable)Session["TablePrevod"];
        int id_na_skl = int.Parse(draggedItem.Cells[4].Text.Trim());
        bool exists = false;
        foreach (DataRow dr in dt.Rows) {
            if (int.Parse(dr["id_na_sklade"].ToString().Trim()) == id_na_skl)
                exists = true;
        }

        if (!exists) {
            // sklad and id_pomucky come from the stored record, and nazev from the caption after "
            // - ". The added values follow TablePrevod's column order.
            DataTable dtp = AlriDor.Personal.Pomucky.GetPomuckuNaSklade(id_na_skl);
            string nazev = TRadGridPomucka.MasterTableView.Caption.Substring(TRadGridPomucka.MasterTableView.Caption.IndexOf(" - ")).Substring(3);
            string sklad = dtp.Rows[0]["id_sklad"].ToString().Trim();
            string id_pomucky = dtp.Rows[0]["id_pomucky"].ToString().Trim(); ;

            int mnozstvi = int.Parse(draggedItem.Cells[5].Text.Trim());

            decimal? cena_por = (draggedItem.Cells[8].Text.Trim() != "&nbsp;") ? decimal.Parse(draggedItem.Cells[8].Text.Trim()) : 0;
            decimal? cena_akt = (draggedItem.Cells[9].Text.Trim() != "&nbsp;") ? decimal.Parse(draggedItem.Cells[9].Text.Trim()) : 0;
            if (cena_por == 0) cena_por = null;
            if (cena_akt == 0) cena_akt = null;

            string dat_vyst = (draggedItem.Cells[11].Text.Trim() != "&nbsp;") ? draggedItem.Cells[11].Text.Trim() : null;
            string dat_navr_vratit = (draggedItem.Cells[12].Text.Trim() != "&nbsp;") ? draggedItem.Cells[12].Text.Trim() : null;
            string dat_vraceni = (draggedItem.Cells[13].Text.Trim() != "&nbsp;") ? draggedItem.Cells[13].Text.Trim() : null;

            dt.Rows.Add(new object[] { sklad, id_pomucky, nazev, id_na_skl, mnozstvi });

            TablePrevod = dt;
            TRadGridPrevod.DataSource = dt;
            TRadGridPrevod.Rebind();
        }
    }

    /// <summary>
    /// Edits the session transfer table in place. "Delete" removes the row with the matching
    /// id_na_sklade. "Update" writes the edited quantity, storing any value below 1 as 0; for
    /// example, -2 becomes 0.
    /// </summary>
    protected void TRadGridPrevod_ItemCommand(object sender, GridCommandEventArgs e) {
        if (e.CommandName == "Delete" && e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            int id_na_sklade = int.Parse(item["id_na_sklade"].Text.Trim());

            DataTable dt = (DataTable)Session["TablePrevod"];
            int index = -1;
            foreach (DataRow dr in dt.Rows) {
                if (int.Parse(dr["id_na_sklade"].ToString().Trim()) == id_na_sklade)
                    index = dt.Rows.IndexOf(dr);
            }

            if (index > -1)
                dt.Rows.RemoveAt(index);

            Session["TablePrevod"] = dt;
        } else if (e.CommandName == "Update" && e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            TextBox tb_id_na_sklade = (TextBox)item["id_na_sklade"].Controls[0];
            int id_na_sklade = int.Parse(tb_id_na_sklade.Text.Trim());

            DataTable dt = (DataTable)Session["TablePrevod"];

            foreach (DataRow dr in dt.Rows) {
                if (int.Parse(dr["id_na_sklade"].ToString().Trim()) == id_na_sklade) {
                    TextBox tb_mnozstvi = (TextBox)item["mnozstvi"].Controls[0];
                    int mnozst = int.Parse(tb_mnozstvi.Text.Trim());
                    if (mnozst < 1) mnozst = 0;
                    dr["mnozstvi"] = mnozst;
                }
            }
        }
    }

    /// <summary>
    /// Sends every row of the transfer grid to the sklad chosen in TDropDown1. All rows are checked
    /// for enough stock before anything moves. Rows are then grouped by source sklad so that each
    /// source gets one transfer from ZalozPrevod.
    /// </summary>
    protected void RB_Prevezt_Click(object sender, EventArgs e) {
        string sklad_prij = TDropDown1.SelectedValue;
        // Sorting by id_sklad and rebinding puts rows of the same source next to each other. The
        // loop below needs this, because it starts a new transfer only when id_sklad changes.
        TRadGridPrevod.MasterTableView.SortExpressions.Clear();
        GridSortExpression expr = new GridSortExpression();
        expr.FieldName = "id_sklad";
        expr.SortOrder = GridSortOrder.Ascending;
        TRadGridPrevod.MasterTableView.SortExpressions.AddSortExpression(expr);
        TRadGridPrevod.Rebind();
        string that_sklad = "";
        int id_prevodu = -1;
        if (TRadGridPrevod.MasterTableView.Items.Count < 1) {
            AlriDor.WebControls.MessageBox.NotifikaceInfo(AlriDor.WebControls.WebControlHelper.ZmenaTextu("[%Nebyly zadány žádné pomůcky pro převod%]."));
            return;
        }
        string poznamka = RTB_PoznamkaPrevod.Text.Trim();
        if (string.IsNullOrEmpty(poznamka))
            poznamka = null;

        // Kontrola, zda je na skladě dostatečné množství pomůcek
        foreach (GridDataItem item in TRadGridPrevod.MasterTableView.Items) {
            // The available amount is prij_mn minus the summed mnozstvi that GetVydane returns for
            // the record; for example, prij_mn 10 with 4 issued allows up to 6. One failing row
            // aborts the whole action before any transfer is created.
            int id_na_sk = int.Parse(item["id_na_sklade"].Text.ToString().Trim());
            int vydano_mn = DataTableExtensions.AsEnumerable(Pomucky.GetVydane(null, null, null, null, id_na_sk, null, null, false)).Sum(row => row.Field<int>("mnozstvi"));
            int prij_mn = int.Parse(Pomucky.GetPomuckuNaSklade(id_na_sk).Rows[0]["prij_mn"].ToString().Trim());
            int mn = int.Parse(item["mnozstvi"].Text.ToString().Trim());
            if (mn > (prij_mn - vydano_mn)) {
                string nazev = item["nazev"].Text.ToString().Trim();
                MessageBox.Alert(Page, nazev + AlriDor.WebControls.WebControlHelper.ZmenaTextu(": [%Nelze převést větší množství pomůcky než je na skladě%]."));
                return;
            }
        }

        foreach (GridDataItem item in TRadGridPrevod.MasterTableView.Items) {
            // A new group starts when id_sklad differs from the previous row's. When a group's
            // source equals the target, ZalozPrevod is not called and the row that starts the
            // group is skipped.
            if (item["id_sklad"].Text.Trim() != that_sklad) {
                that_sklad = item["id_sklad"].Text.ToString().Trim();
                if (that_sklad == sklad_prij) {
                    continue;
                }
                string uzivatel = AlriDor.Globals.User;

                id_prevodu = Pomucky.ZalozPrevod(that_sklad, sklad_prij, DateTime.Now, uzivatel, poznamka);
            }
            int id_na_skl = int.Parse(item["id_na_sklade"].Text.ToString().Trim());
            int mnozst = int.Parse(item["mnozstvi"].Text.ToString().Trim());

            // id_prevodu starts at -1, so nothing is moved until a transfer has been created.
            if (id_prevodu > 0) Pomucky.PrevodPomucky(id_prevodu, id_na_skl, mnozst, sklad_prij, false);
        }

        // After the move, the session table is emptied in place and every affected grid is
        // rebound.
        DataTable dt = (DataTable)Session["TablePrevod"];
        dt.Rows.Clear();
        Session["TablePrevod"] = dt;
        TRadGridPrevod.Rebind();
        TRadGridSklad.Rebind();
        TRadGridPomucka.Rebind();
        TRadGridPrijem.Rebind();
        AlriDor.WebControls.MessageBox.NotifikaceInfo(AlriDor.WebControls.WebControlHelper.ZmenaTextu("[%Pomůcky byly expedovány na sklad%] " + TDropDown1.SelectedValue));
    }

    protected void TRadGridPrijem_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        TRadGridPrijem.DataSource = Pomucky.GetPrevodyMeziSklady();
    }

    protected void TRadGridPrijem_ItemCommand(object sender, GridCommandEventArgs e) {
        // "Prijmout" accepts a transfer straight from the list. "Detail" opens RadWindow3 for it
        // and stores its id in HF_VybranyPrevod, which the detail grid and the accept, return,
        // cancel and detail-row handlers all read.
        if (e.CommandName == "Prijmout" && e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            int id_prevodu = int.Parse(item["id_prevodu"].Text.Trim());
            Pomucky.PrijmoutPrevod(id_prevodu);
            TRadGridPrijem.Rebind();
            TRadGridSklad.Rebind();
        } else if (e.CommandName == "Detail" && e.Item is GridDataItem) {
            GridDataItem item = (GridDataItem)e.Item;
            int id_prevodu = int.Parse(item["id_prevodu"].Text.Trim());
            string sklad_ze = item["sklad_ze"].Text.Trim();
            string sklad_na = item["sklad_na"].Text.Trim();
            string uzivatel = item["uzivatel"].Text.Trim();
            string datum = item["datum_expedice"].Text.Trim();
            RadWindow3.VisibleOnPageLoad = true;
            string pozn = item["poznamka"].Text.Trim();
            if (pozn == "&nbsp;") pozn = "";
            RTB_poznamka_detail.Text = pozn;
            HF_VybranyPrevod.Value = id_prevodu.ToString();
            TRadGridDetail.MasterTableView.Caption = "[%Převod ze%] " + sklad_ze + " [%na%] " + sklad_na + " ([%exportováno dne%] " + datum + " [%uživatelem%] " + uzivatel + ")";
            TRadGridDetail.Rebind();
        }
    }

    /// <summary>
    /// TRadGridSklad_NeedDataSource depends on TDropDownSklad's items, so the grid is rebound once
    /// they are loaded.
    /// </summary>
    protected void TDropDownSklad_DataBound(object sender, EventArgs e) {

        TRadGridSklad.Rebind();
    }

    protected void TRadGridDetail_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        // With no transfer selected the grid gets no data source. Any exception, such as a
        // non-numeric id, also leaves it without one.
        try {
            if (String.IsNullOrEmpty(HF_VybranyPrevod.Value)) return;
            int IdPrevodu = int.Parse(HF_VybranyPrevod.Value.Trim());
            TRadGridDetail.DataSource = Pomucky.GetPrevadenePomucky(IdPrevodu);
        } catch (Exception) {
        }
    }

    protected void TRadGridPrijemSklad_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        TRadGridPrijemSklad.DataSource = Pomucky.GetPrijatePomucky();
    }

    /// <summary>
    /// Deletes the selected transfer, clears the selection and hides RadWindow3.
    /// </summary>
    protected void TRB_ZrusitPrevod_Click(object sender, EventArgs e) {
        int idP = int.Parse(HF_VybranyPrevod.Value.Trim());
        Pomucky.DeletePrevod(idP);
        HF_VybranyPrevod.Value = null;
        RadWindow3.VisibleOnPageLoad = false;
        TRadGridPrijem.Rebind();
    }

    /// <summary>
    /// Rebinds TRadGridSklad for export with one row per record and extra columns. id_sk is set
    /// when one sklad is selected (more than two items and an index above 1) or when the list has
    /// exactly one item; because &amp;&amp; binds tighter than ||, the one-item case stands on its
    /// own.
    /// </summary>
    protected void ExportButton_Exporting(object sender, EventArgs e) {
        string id_sk = null;
        if (TDropDownSklad.Items.Count > 2 && TDropDownSklad.SelectedIndex > 1 || TDropDownSklad.Items.Count == 1) {
            id_sk = TDropDownSklad.SelectedValue;
            int index = id_sk.IndexOf("-");
            id_sk = id_sk.Substring(0, index).Trim();
        }
        DataTable pomucky_na_sklade = Pomucky.GetPomuckyNaSklade(id_sk, null, null, false);
        // id_na_sklade is inserted at column index 4, and the other columns are appended in this
        // order.
        TRadGridSklad_AddExportColumn(4, "ID na skladě", "id_na_sklade");
        TRadGridSklad_AddExportColumn(null, "Velikost", "velikost");
        TRadGridSklad_AddExportColumn(null, "Cena pořizovací", "cena_poriz");
        TRadGridSklad_AddExportColumn(null, "Cena aktualní", "cena_akt");
        TRadGridSklad_AddExportColumn(null, "Atributy", "atributy");
        TRadGridSklad_AddExportColumn(null, "Poznámka", "pomu_pozn");
        pomucky_na_sklade.Columns.Add("atributy");
        // Non-empty attribute values are joined with ", " and the trailing separator is cut off;
        // for example, "red", "" and "XL" give "red, XL". A record with no non-empty values gets
        // "".
        foreach (DataRow dr in pomucky_na_sklade.Rows) {
            List<Pomucky.atribut> atributy = Pomucky.GetAtributyNaSklade(int.Parse(dr["id_na_sklade"].ToString().Trim()));
            string atribs = "";
            foreach (Pomucky.atribut a in atributy) {
                if (!string.IsNullOrEmpty(a.hodnota))
                    atribs += a.hodnota + ", ";
            }
            if (!string.IsNullOrEmpty(atribs)) atribs = atribs.Substring(0, atribs.Length - 2);
            dr["atributy"] = atribs;
        }
        pomucky_na_sklade.DefaultView.Sort = "id_sklad, id_pomucky, velikost, cena_poriz, cena_akt, atributy, pomu_pozn";
        TRadGridSklad.DataSource = pomucky_na_sklade;
        TRadGridSklad.Rebind();
    }

    /// <summary>
    /// Adds a bound column to TRadGridSklad at index, or at the end when index is null. The column
    /// joins the collection before its properties are set.
    /// </summary>
    protected void TRadGridSklad_AddExportColumn(int? index, string nazev, string datafield) {
        GridBoundColumn column = new GridBoundColumn();
        if (index != null)
            TRadGridSklad.Columns.Insert((int)index, column);
        else
            TRadGridSklad.Columns.Add(column);
        column.HeaderText = nazev;
        column.DataField = datafield;
        column.SortExpression = datafield;
        column.UniqueName = datafield;
    }

    /// <summary>
    /// Applies Delete or Update to one row of the selected transfer. When Pomucky reports failure,
    /// the selection is cleared, RadWindow3 is hidden and the transfer list is rebound. On success,
    /// and for any other command, the window stays open.
    /// </summary>
    protected void TRadGridDetail_ItemCommand(object sender, GridCommandEventArgs e) {
        if (!(e.Item is GridDataItem))
            return;
        GridDataItem item = (GridDataItem)e.Item;

        int id_prevodu = int.Parse(HF_VybranyPrevod.Value);
        bool chyba = false;

        if (e.CommandName == "Delete") {
            int id_na_sklade = int.Parse(item["id_na_sklade"].Text.Trim());
            chyba = !Pomucky.DeletePomuckuZPrevodu(id_prevodu, id_na_sklade);
        } else if (e.CommandName == "Update") {
            TextBox tb_id_na_sklade = (TextBox)item["id_na_sklade"].Controls[0];
            int id_na_sklade = int.Parse(tb_id_na_sklade.Text.Trim());
            // The same variable is reused for the quantity textbox.
            tb_id_na_sklade = (TextBox)item["mnozstvi"].Controls[0];
            int mnozst = int.Parse(tb_id_na_sklade.Text.Trim());

            chyba = !Pomucky.UpdateMnozstviPrevod(id_prevodu, id_na_sklade, mnozst);
        }

        if (chyba) {
            HF_VybranyPrevod.Value = null;
            RadWindow3.VisibleOnPageLoad = false;
            TRadGridPrijem.Rebind();
        } else {
            RadWindow3.VisibleOnPageLoad = true;
        }
    }

    /// <summary>
    /// Accepts the selected transfer, clears the selection, hides RadWindow3 and DIV_NaSklade, then
    /// rebinds both grids.
    /// </summary>
    protected void TRB_Prijmout_Click(object sender, EventArgs e) {
        int idP = int.Parse(HF_VybranyPrevod.Value);
        Pomucky.PrijmoutPrevod(idP);
        HF_VybranyPrevod.Value = null;
        RadWindow3.VisibleOnPageLoad = false;
        DIV_NaSklade.Visible = false;

        TRadGridPrijem.Rebind();
        TRadGridSklad.Rebind();
    }

    /// <summary>
    /// Sends the selected transfer back with the note from the detail window. A "&amp;nbsp;" there,
    /// coming from an empty cell, counts as no text.
    /// </summary>
    protected void TRB_Vratit_Click(object sender, EventArgs e) {
        int idP = int.Parse(HF_VybranyPrevod.Value);
        string poz = RTB_poznamka_detail.Text.Trim();
        if (poz == "&nbsp;") poz = "";
        Pomucky.VratitPrevodZpet(idP, poz);
        TRadGridPrijem.Rebind();
        HF_VybranyPrevod.Value = null;
        RadWindow3.VisibleOnPageLoad = false;
    }

    /// <summary>
    /// Creates a record with quantity 1 and no prices, note, size or attributes, for the id_pomucky
    /// chosen in TDD_VyberPomucku and the selected sklad. These controls are visible only when one
    /// sklad is selected, which the split on "-" relies on.
    /// </summary>
    protected void TRB_ZalozNovou_Click(object sender, EventArgs e) {
        string sklad = TDropDownSklad.SelectedValue;
        int index = sklad.IndexOf("-");
        sklad = sklad.Substring(0, index).Trim();
        string id_pomucky = TDD_VyberPomucku.SelectedValue;

        int idNaSk = Pomucky.PridejNaSklad(id_pomucky, sklad, 1, null, null, null, null, new List<Pomucky.atribut>(), null);

        TRadGridSklad.Rebind();
    }

    /// <summary>
    /// Binds the issued list that zobrazVydane stored in ViewState, or an empty table if none has
    /// been shown yet.
    /// </summary>
    protected void TRG_Vydane_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
        if (ViewState["TRG_Vydane"] == null) {
            TRG_Vydane.DataSource = new DataTable();
        } else {
            DataTable dt = (DataTable)ViewState["TRG_Vydane"];
            TRG_Vydane.DataSource = dt;
        }
    }
}
