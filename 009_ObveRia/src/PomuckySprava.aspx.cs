/*
 * Code-behind for an administration page that manages items and their lookup lists through Telerik
 * grids. It creates an item from a popup form, edits and deletes items in TRadGrid_pomucky, and
 * maintains sizes per type, units and risks in three further grids. Every write goes through
 * static methods of Pomucky; the page reads form controls, converts their values, then reloads or
 * rebinds. Editing an item happens in two steps: the Edit command copies the row's displayed texts
 * into ViewState, and the DataBound handlers of the edit form's drop-downs later read those keys
 * to preselect matching entries. A hidden field keeps the creation popup open across postbacks
 * until a successful create redirects to the same URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Telerik.Web.UI.Calendar;
using AlriDor;
using AlriDor.Data;
using AlriDor.WebControls;
using System.Web.UI.WebControls.Expressions;
using System.Data.SqlClient;
using AlriDor.Personal;
using Itenso.TimePeriod;

public class Manazer_Pomucky_PomuckySprava : TPage
{
    protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
    protected global::Telerik.Web.UI.RadCodeBlock RadScriptBlock1;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource2;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource3;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource4;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource5;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource6;
    protected global::AlriDor.WebControls.TRadGrid TRadGrid_pomucky;
    /// <summary>
    /// OnPreRenderComplete derives RadWindow1's visibility from this value on every request, so it
    /// decides whether the creation popup is shown.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField RadWindow1Field;
    protected global::Telerik.Web.UI.RadWindow RadWindow1;
    protected global::System.Web.UI.WebControls.Table TableRow1;
    protected global::System.Web.UI.WebControls.TableRow ZalozPomuckuTR1;
    protected global::System.Web.UI.WebControls.TableCell TableCell1;
    protected global::System.Web.UI.WebControls.Label Label3;
    protected global::System.Web.UI.WebControls.TableCell TableCell2;
    protected global::Telerik.Web.UI.RadTextBox RTB_ZalozID;
    protected global::System.Web.UI.WebControls.TableRow TableRow2;
    protected global::System.Web.UI.WebControls.TableCell TableCell3;
    protected global::System.Web.UI.WebControls.Label Label1;
    protected global::System.Web.UI.WebControls.TableCell TableCell4;
    protected global::Telerik.Web.UI.RadTextBox RTB_ZalozNazev;
    protected global::System.Web.UI.WebControls.TableRow TableRow3;
    protected global::System.Web.UI.WebControls.TableCell TableCell5;
    protected global::System.Web.UI.WebControls.Label Label2;
    protected global::System.Web.UI.WebControls.TableCell TableCell6;
    protected global::AlriDor.WebControls.TDropDown TDropDown;
    protected global::System.Web.UI.WebControls.TableRow TableRow4;
    protected global::System.Web.UI.WebControls.TableCell TableCell7;
    protected global::System.Web.UI.WebControls.Label Label4;
    protected global::System.Web.UI.WebControls.TableCell TableCell8;
    protected global::Telerik.Web.UI.RadTextBox RadTextBox1;
    protected global::System.Web.UI.WebControls.TableRow TableRow5;
    protected global::System.Web.UI.WebControls.TableCell TableCell10;
    protected global::System.Web.UI.WebControls.Label Label6;
    protected global::System.Web.UI.WebControls.TableCell TableCell11;
    protected global::Telerik.Web.UI.RadRadioButtonList RBL1;
    protected global::System.Web.UI.WebControls.TableRow TableRow6;
    protected global::System.Web.UI.WebControls.TableCell TableCell12;
    protected global::System.Web.UI.WebControls.Label Label7;
    protected global::System.Web.UI.WebControls.TableCell TableCell13;
    protected global::Telerik.Web.UI.RadTextBox RadTextBox2;
    protected global::System.Web.UI.WebControls.TableRow TableRow7;
    protected global::System.Web.UI.WebControls.TableCell TableCell9;
    protected global::System.Web.UI.WebControls.Label Label5;
    protected global::System.Web.UI.WebControls.TableCell TableCell14;
    protected global::AlriDor.WebControls.TDropDown TDropDown2;
    protected global::System.Web.UI.WebControls.TableRow TableRow8;
    protected global::System.Web.UI.WebControls.TableCell TableCell15;
    protected global::System.Web.UI.WebControls.Label Label8;
    protected global::System.Web.UI.WebControls.TableCell TableCell16;
    protected global::AlriDor.WebControls.TDropDown TDropDown1;
    protected global::System.Web.UI.WebControls.TableRow TableRow9;
    protected global::System.Web.UI.WebControls.TableCell TableCell17;
    protected global::System.Web.UI.WebControls.Label Label9;
    protected global::System.Web.UI.WebControls.TableCell TableCell18;
    protected global::AlriDor.WebControls.TDropDown TDropDownAmortizace;
    protected global::System.Web.UI.WebControls.TableRow TableRow10;
    protected global::System.Web.UI.WebControls.TableCell TableCell19;
    protected global::System.Web.UI.WebControls.Label LabelAtr;
    protected global::System.Web.UI.WebControls.TableCell TableCell20;
    protected global::Telerik.Web.UI.RadAutoCompleteBox RadAutoCompleteBox1;
    protected global::System.Web.UI.WebControls.Label ErrorZalozeni;
    protected global::Telerik.Web.UI.RadButton TRB_Zalozit;
    protected global::System.Web.UI.WebControls.Label Label10;
    protected global::System.Web.UI.WebControls.Label Label11;
    protected global::AlriDor.WebControls.TDropDown TDropDown3;
    protected global::Telerik.Web.UI.RadTextBox RadTextBox3;
    protected global::Telerik.Web.UI.RadButton TRB_PridatTyp;
    protected global::AlriDor.WebControls.TRadGrid TRadGridVelikosti;
    protected global::AlriDor.WebControls.TRadGrid TRadGridJednotky;
    protected global::AlriDor.WebControls.TRadGrid TRadGridRizika;

    public Manazer_Pomucky_PomuckySprava()
    {
        // Sets IdPrava, a property inherited from TPage, before any page event runs.
        IdPrava = 448;
    }

    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        // The visibility changes are made only on the first GET. Later postbacks keep them because
        // ASP.NET saves a control's Visible value in ViewState.
        if (!Page.IsPostBack)
        {
            // When Pomucky.Velikosti is false, the grid of sizes per type is hidden entirely.
            if (!AlriDor.Personal.Pomucky.Velikosti)
            {
                TRadGridVelikosti.Visible = false;
            }

            // Only for these three customer codes are two things shown: the amortizace column of
            // the item grid and the amortizace row of the creation form (TableRow9, holding
            // TDropDownAmortizace). Otherwise their markup defaults apply.
            if (Zakaznik.IsCurrent("JALRITOR") || Zakaznik.IsCurrent("MELRETIA") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                TRadGrid_pomucky.MasterTableView.GetColumn("amortizace").Visible = true;
                TableRow9.Visible = true;
            }
        }

    }

    /// <summary>
    /// Fires after completion of the  Method > OnPreRender  
    /// Allows modification of controls after the Implicit OnPreRender code.
    /// Do not use Explicit Calling of any Render or  PreRender or events
    /// it will cause multiple firings of some methods, which will result in error.
    /// </summary>
    protected override void OnPreRenderComplete(EventArgs e)
    {
        base.OnPreRenderComplete(e);
        // This runs after all event handlers, so it overrides TRB_Nova_Click setting Visible
        // directly: the window is shown exactly when the hidden field holds "true". After a
        // successful create, the redirect loads the page fresh, the field starts empty and the
        // window stays closed.
        RadWindow1.Visible = RadWindow1Field.Value == "true";
    }

    protected void TRB_Zalozit_Click(object sender, EventArgs e)
    {
        // Hides the error left from a previous attempt before the new values are read.
        ErrorZalozeni.Visible = false;
        string id = RTB_ZalozID.Text.Trim();
        string nazev = RTB_ZalozNazev.Text.Trim();
        // The unit drop-down holds the display meaning, and the stored code is looked up from
        // univ_cisel.
        string jednotka = GetCisloPodleVyznamu(TDropDown.SelectedValue);
        // Parsing happens before the try block, so a non-numeric period or minimum quantity throws
        // a FormatException that the error label below does not catch.
        int perioda = int.Parse(RadTextBox1.Text.ToString().Trim());
        // "ano" maps to "a" and "ne" to "n". The next line then turns any other selection,
        // including none, into "j".
        string vracet = RBL1.SelectedValue == "ano" ? "a" : "n";
        if (RBL1.SelectedValue != "ano" && RBL1.SelectedValue != "ne") vracet = "j";
        int min_vydani = int.Parse(RadTextBox2.Text.ToString().Trim());
        string rizika = null;
        // Index 0 leaves rizika null. Other values have the form "code - text", and only the
        // trimmed part before the first hyphen is kept, e.g. "07 - xyz" gives "07".
        if (TDropDown2.SelectedIndex != 0)
        {
            string data1 = TDropDown2.SelectedValue.ToString();
            int stred1 = data1.IndexOf("-");
            rizika = data1.Substring(0, stred1).Trim();
        }
        int? typ = null;
        // Same parsing for the type, but the code is parsed as an integer: "12 - xyz" gives 12,
        // and index 0 leaves typ null.
        if (TDropDown1.SelectedIndex != 0)
        {
            string data1 = TDropDown1.SelectedValue.ToString();
            int stred1 = data1.IndexOf("-");
            data1 = data1.Substring(0, stred1).Trim();
            typ = int.Parse(data1);
        }
        // Only the value "a" counts as true.
        bool amortizace = TDropDownAmortizace.SelectedValue == "a";
        // Attributes are entered as one semicolon-separated string. "a; b;;" splits into "a", "
        // b", "" and "", and the loop below trims each part and skips the blanks, creating "a" and
        // "b".
        List<string> myList = RadAutoCompleteBox1.Text.Split(';').ToList();
        try
        {
            // The item is created first because every attribute is saved against its id.
            AlriDor.Personal.Pomucky.ZalozNovouPomucku(id, nazev, jednotka,
                perioda, vracet, min_vydani, rizika, typ, amortizace);

            foreach (var slovo in myList)
            {
                if (!string.IsNullOrEmpty(slovo.Trim()))
                    AlriDor.Personal.Pomucky.ZalozAtribut(id, slovo.Trim());
            }
            // Reloading the same URL on success discards the posted form, and with it the hidden
            // field that kept the popup open.
            Response.Redirect(Request.RawUrl);
        }

        catch (Exception ex)
        {
            // Failures from creation or from attributes are shown in the popup's label. The popup
            // stays open because the hidden field is still "true".
            ErrorZalozeni.Text = ex.Message;
            ErrorZalozeni.Visible = true;
        }
    }

    protected string GetCisloPodleVyznamu(string vyzman)
    {
        // Translates a unit's display meaning into its code by querying univ_cisel rows with id
        // 10. A null argument becomes an empty string, and single quotes are doubled so the value
        // stays inside the SQL string literal: a'b becomes 'a''b'.
        string sel = "select cislo from univ_cisel where id = 10 and vyznam='" + (vyzman ?? "").Replace("'", "''") + "'";
        // The scalar result is cast to string and trimmed before being returned.
        string cislo = (string)SqlPrikaz.ExecuteScalar(sel, null);
        return cislo.Trim();
    }

    protected void TRadGrid_pomucky_ItemCommand(object sender, GridCommandEventArgs e)
    {
        // Edit: the row is still in display mode, so each template column's control at index 1 is
        // a Label with the shown text. The texts are stored under PS_* keys for the edit form's
        // drop-down DataBound handlers, which run when the grid rebinds into edit mode.
        if (e.CommandName == RadGrid.EditCommandName && e.Item is GridDataItem)
        {
            GridDataItem editeditem = e.Item as GridDataItem;
            Label LBjednotka = (Label)((GridEditableItem)editeditem)["jednotka"].Controls[1];
            Label LBvracet = (Label)((GridEditableItem)editeditem)["vracet"].Controls[1];
            Label LBtyp = (Label)((GridEditableItem)editeditem)["typ"].Controls[1];
            Label LBrizika = (Label)((GridEditableItem)editeditem)["rizika"].Controls[1];
            Label LBamortizace = (Label)((GridEditableItem)editeditem)["amortizace"].Controls[1];

            this.ViewState["PS_jednotka"] = LBjednotka.Text.Trim();
            this.ViewState["PS_vracet"] = LBvracet.Text.Trim();
            this.ViewState["PS_typ"] = LBtyp.Text.Trim();
            this.ViewState["PS_rizika"] = LBrizika.Text.Trim();
            this.ViewState["PS_amortizace"] = LBamortizace.Text.Trim();
        }

        // Update reads the edit form. Bound columns expose their TextBox at index 0 and template
        // columns their DropDownList at index 1. The values go through the same conversions as in
        // TRB_Zalozit_Click.
        if (e.CommandName == RadGrid.UpdateCommandName && e.Item is GridDataItem)
        {
            //Retrieve the updated values
            GridDataItem item = e.Item as GridDataItem;
            TextBox id_pomuckyTB = (((GridEditableItem)item)["id_pomucky"].Controls[0]) as TextBox;
            string id_pomucky = id_pomuckyTB.Text.Trim();
            TextBox nazevTB = (((GridEditableItem)item)["nazev"].Controls[0]) as TextBox;
            string nazev = nazevTB.Text.Trim();
            DropDownList jednotkaTB = (((GridEditableItem)item)["jednotka"].Controls[1]) as DropDownList;
            string jednotka = GetCisloPodleVyznamu(jednotkaTB.SelectedValue);
            TextBox period = (((GridEditableItem)item)["perioda"].Controls[0]) as TextBox;
            int perioda = int.Parse(period.Text.Trim());
            DropDownList vracetTB = (((GridEditableItem)item)["vracet"].Controls[1]) as DropDownList;
            // Unlike the create form, vracet is taken as the drop-down value itself, one of the
            // codes that TDropDownVracet_DataBound selects.
            string vracet = vracetTB.SelectedValue;
            TextBox min_vydani = (((GridEditableItem)item)["min_vyd_mn"].Controls[0]) as TextBox;
            int minvydani = int.Parse(min_vydani.Text.Trim());
            string rizika = null;
            DropDownList rizikaTB = (((GridEditableItem)item)["rizika"].Controls[1]) as DropDownList;
            if (rizikaTB.SelectedIndex != 0)
            {
                string data1 = rizikaTB.SelectedValue.ToString();
                int stred1 = data1.IndexOf("-");
                rizika = data1.Substring(0, stred1).Trim();
            }
            int? typ = null;
            DropDownList typTB = (((GridEditableItem)item)["typ"].Controls[1]) as DropDownList;
            if (typTB.SelectedIndex != 0)
            {
                string data1 = typTB.SelectedValue.ToString();
                int stred1 = data1.IndexOf("-");
                data1 = data1.Substring(0, stred1).Trim();
                typ = int.Parse(data1);
            }
            DropDownList amortizaceTB = (((GridEditableItem)item)["amortizace"].Controls[1]) as DropDownList;
            bool amortizace = amortizaceTB.SelectedValue == "a";

            try
            {
                AlriDor.Personal.Pomucky.UpdatePomucku(id_pomucky, nazev, jednotka, perioda, vracet,
                                                         minvydani, rizika, typ, amortizace);
            }
            catch (Exception ex)
            {
                // Update failures are reported by a browser alert rather than a label.
                MessageBox.Alert(Page, ex.Message);
            }
        }

        // Smazat is a custom command, and the id is read from the display cell's text, not from an
        // editor.
        if (e.CommandName == "Smazat")
        {
            GridDataItem item = e.Item as GridDataItem;
            string id_pomucky = (((GridEditableItem)item)["id_pomucky"].Text.Trim());
            try
            {
                AlriDor.Personal.Pomucky.DeletePomucku(id_pomucky);
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message);
                // Returning skips the rebind, so the row stays listed when the delete fails.
                return;
            }
            TRadGrid_pomucky.Rebind();
        }

    }

    protected void TRB_Nova_Click(object sender, EventArgs e)
    {
        // Opens the creation popup and records that in the hidden field, so OnPreRenderComplete
        // keeps it open on later postbacks.
        RadWindow1.Visible = true;
        RadWindow1Field.Value = "true";

    }

    protected void TDropDown3_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing the selected type loads its sizes into TRadGridVelikosti, and index 0 clears
        // the grid. Example: "5 - xyz" gives type 5, which is cast to short for GetVelikostiTypu.
        if (TDropDown3.SelectedIndex != 0)
        {
            string data1 = TDropDown3.SelectedValue.ToString();
            int stred1 = data1.IndexOf("-");
            data1 = data1.Substring(0, stred1).Trim();
            TRadGridVelikosti.DataSource = AlriDor.Personal.Pomucky.GetVelikostiTypu((short)int.Parse(data1));
            TRadGridVelikosti.Rebind();
        }
        else
        {
            TRadGridVelikosti.DataSource = null;
            TRadGridVelikosti.Rebind();
        }
    }

    /// <summary>
    /// Supplies the same data whenever the grid asks for it, for example after the Rebind calls
    /// below.
    /// </summary>
    protected void TRadGridVelikosti_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        if (TDropDown3.SelectedIndex != 0)
        {
            string data1 = TDropDown3.SelectedValue.ToString();
            int stred1 = data1.IndexOf("-");
            // Unlike the SelectedIndexChanged handler, this returns without setting a source when
            // the value has no hyphen or starts with one (stred1 below 1). That keeps Substring
            // from getting a length below 1.
            if (stred1 < 1) return;
            data1 = data1.Substring(0, stred1).Trim();
            TRadGridVelikosti.DataSource = AlriDor.Personal.Pomucky.GetVelikostiTypu((short)int.Parse(data1));
        }
        else
        {
            TRadGridVelikosti.DataSource = null;
        }
    }

    protected void TRadGridVelikosti_ItemCommand(object sender, GridCommandEventArgs e)
    {
        // PerformInsert adds a size for the type currently selected in TDropDown3, not for a type
        // stored in the row.
        if (e.CommandName == RadGrid.PerformInsertCommandName && e.Item is GridDataItem)
        {
            GridDataItem item = e.Item as GridDataItem;
            TextBox hodnotaTB = (((GridEditableItem)item)["hodnota"].Controls[0]) as TextBox;
            string hodnota = hodnotaTB.Text.Trim();
            DropDownList pohlaviTB = (((GridEditableItem)item)["pohlavi"].Controls[1]) as DropDownList;
            string pohlavi = pohlaviTB.SelectedValue;

            string data1 = TDropDown3.SelectedValue.ToString();
            int stred1 = data1.IndexOf("-");
            data1 = data1.Substring(0, stred1).Trim();
            int typ = int.Parse(data1);

            try
            {
                // char.Parse needs pohlavi to be exactly one character; otherwise it throws inside
                // the try and the message is alerted. The char is turned back into a string for
                // ZalozVelikost.
                AlriDor.Personal.Pomucky.ZalozVelikost(hodnota.Trim(), (char.Parse(pohlavi).ToString()), typ);
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message.Trim());
            }
            // Rebinds whether or not the insert succeeded, and the data is reloaded through
            // TRadGridVelikosti_NeedDataSource.
            TRadGridVelikosti.Rebind();
        }
        else if (e.CommandName == RadGrid.UpdateCommandName && e.Item is GridDataItem)
        {
            GridDataItem item = e.Item as GridDataItem;
            TextBox hodnotaTB = (((GridEditableItem)item)["hodnota"].Controls[0]) as TextBox;
            string hodnota = hodnotaTB.Text.Trim();
            DropDownList pohlaviTB = (((GridEditableItem)item)["pohlavi"].Controls[1]) as DropDownList;
            string pohlavi = pohlaviTB.SelectedValue;
            // The same variable is reused to read the id_velikosti editor. Its text must parse as
            // an integer, and this parse sits outside the try.
            hodnotaTB = (((GridEditableItem)item)["id_velikosti"].Controls[0]) as TextBox;
            int id_velikosti = int.Parse(hodnotaTB.Text.Trim());

            try
            {
                AlriDor.Personal.Pomucky.UpdateVelikost(id_velikosti, hodnota, (char.Parse(pohlavi)));
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message.Trim());
            }
            TRadGridVelikosti.Rebind();
        }
    }

    protected void TRB_PridatTyp_Click(object sender, EventArgs e)
    {
        string typ = RadTextBox3.Text.Trim();
        // A blank type name does nothing. ZalozTypCiselniku is called without a try, so its
        // exceptions are not turned into an alert. On success the page reloads from its own URL.
        if (!string.IsNullOrEmpty(typ))
        {
            AlriDor.Personal.Pomucky.ZalozTypCiselniku(typ);
            Response.Redirect(Request.RawUrl);
        }
    }

    protected void RadAutoCompleteBox1_DataBound(object sender, EventArgs e)
    {
        // Fills the attribute box in an item's edit form with the item's existing attributes.
        RadAutoCompleteBox racb = (RadAutoCompleteBox)sender;
        // The box sits in a grid cell, so Parent.Parent is the GridDataItem whose id_pomucky
        // editor gives the item id.
        GridDataItem item = (GridDataItem)racb.Parent.Parent;
        TextBox id_pomuckyTB = (((GridEditableItem)item)["id_pomucky"].Controls[0]) as TextBox;
        string id_pomucky = id_pomuckyTB.Text.Trim();
        List<AlriDor.Personal.Pomucky.atribut> atributy = AlriDor.Personal.Pomucky.GetAtributyPomucky(id_pomucky);
        foreach (AlriDor.Personal.Pomucky.atribut atr in atributy)
        {
            // Attributes with an empty name are not added as entries.
            if (!string.IsNullOrEmpty(atr.nazev))
                racb.Entries.Add(new AutoCompleteBoxEntry(atr.nazev));
        }
    }

    protected void RadAutoCompleteBox1_EntryAdded(object sender, AutoCompleteEntryEventArgs e)
    {
        // Each added entry is saved at once, independent of the grid's Update command, using the
        // trimmed item id and entry text.
        RadAutoCompleteBox racb = (RadAutoCompleteBox)sender;
        GridDataItem item = (GridDataItem)racb.Parent.Parent;
        TextBox id_pomuckyTB = (((GridEditableItem)item)["id_pomucky"].Controls[0]) as TextBox;
        string id_pomucky = id_pomuckyTB.Text.Trim();
        string nazev = e.Entry.Text;

        try
        {
            AlriDor.Personal.Pomucky.ZalozAtribut(id_pomucky.Trim(), nazev.Trim());
        }
        catch (Exception ex)
        {
            // On failure, the item grid is rebound before the error is alerted.
            TRadGrid_pomucky.Rebind();
            MessageBox.Alert(Page, ex.Message.Trim());
        }
    }

    protected void RadAutoCompleteBox1_EntryRemoved(object sender, AutoCompleteEntryEventArgs e)
    {
        // Mirrors EntryAdded: removing an entry deletes that attribute at once by item id and
        // trimmed name, and a failure rebinds the item grid and alerts.
        RadAutoCompleteBox racb = (RadAutoCompleteBox)sender;
        GridDataItem item = (GridDataItem)racb.Parent.Parent;
        TextBox id_pomuckyTB = (((GridEditableItem)item)["id_pomucky"].Controls[0]) as TextBox;
        string id_pomucky = id_pomuckyTB.Text.Trim();
        string nazev = e.Entry.Text;

        try
        {
            AlriDor.Personal.Pomucky.DeleteAtribut(id_pomucky.Trim(), nazev.Trim());
        }
        catch (Exception ex)
        {
            TRadGrid_pomucky.Rebind();
            MessageBox.Alert(Page, ex.Message.Trim());
        }
    }

    protected void TRB_pomu_Click(object sender, EventArgs e)
    {
        // Delegates to PomuckyDatabaze; the page shows no result and rebinds nothing afterwards.
        PomuckyDatabaze.PrepnutiNaNovouDBStrukturu();
    }

    protected string GetIconPrevod(string tabulka)
    {
        // Returns icon markup: a green check circle when PomuckyDatabaze reports the table as
        // converted, and a red cross circle otherwise.
        bool prevedena = PomuckyDatabaze.TabulkaPrevedena(tabulka);
        if (prevedena)
        {
            return "<i class='fi fi-check-circle' style='color: green; font-size: 20px;'></i>";
        }
        else
        {
            return "<i class='fi fi-cross-circle' style='color: red; font-size: 20px;'></i>";
        }
    }

    protected string GetIconSmazani(string tabulka)
    {
        // Same pattern for the deletion state, with plain check and cross icons.
        bool prevedena = PomuckyDatabaze.TabulkaSmazana(tabulka);
        if (prevedena)
        {
            return "<i class='fi fi-check' style='color: green; font-size: 20px;'></i>";
        }
        else
        {
            return "<i class='fi fi-cross' style='color: red; font-size: 20px;'></i>";
        }
    }

    protected void TRadGridJednotky_ItemCommand(object sender, GridCommandEventArgs e)
    {
        // Units grid: an insert needs both meaning and code. If either is blank, the command
        // returns without saving or rebinding.
        if (e.CommandName == RadGrid.PerformInsertCommandName && e.Item is GridDataItem)
        {
            GridDataItem item = e.Item as GridDataItem;
            TextBox vyznamTB = (((GridEditableItem)item)["vyznam"].Controls[0]) as TextBox;
            string vyznam = vyznamTB.Text.Trim();
            TextBox ciaselkoTB = (((GridEditableItem)item)["cislo"].Controls[0]) as TextBox;
            string ciselko = ciaselkoTB.Text.Trim();
            if (string.IsNullOrEmpty(vyznam) || string.IsNullOrEmpty(ciselko)) return;

            try
            {
                AlriDor.Personal.Pomucky.ZalozJednotku(ciselko.Trim(), vyznam);
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message.Trim());
            }
            // Rebinds after any attempted insert, including a failed one.
            TRadGridJednotky.Rebind();
        }
        else if (e.CommandName == "Smazat" && e.Item is GridDataItem)
        {
            GridDataItem item = e.Item as GridDataItem;
            string id = (((GridEditableItem)item)["cislo"].Text.Trim());
            try
            {
                AlriDor.Personal.Pomucky.DeleteJednotku(id);
                TRadGridJednotky.Rebind();
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message.Trim());
            }
        }

    }

    protected void TRadGridRizika_ItemCommand(object sender, GridCommandEventArgs e)
    {
        // Risks grid, with the same flow as the units grid but using ZalozRiziko and DeleteRiziko.
        if (e.CommandName == RadGrid.PerformInsertCommandName && e.Item is GridDataItem)
        {
            GridDataItem item = e.Item as GridDataItem;
            TextBox vyznamTB = (((GridEditableItem)item)["vyznam"].Controls[0]) as TextBox;
            string vyznam = vyznamTB.Text.Trim();
            TextBox ciaselkoTB = (((GridEditableItem)item)["cislo"].Controls[0]) as TextBox;
            string ciselko = ciaselkoTB.Text.Trim();
            if (string.IsNullOrEmpty(vyznam) || string.IsNullOrEmpty(ciselko)) return;

            try
            {
                AlriDor.Personal.Pomucky.ZalozRiziko(ciselko.Trim(), vyznam);
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message.Trim());
            }
            TRadGridRizika.Rebind();
        }
        else if (e.CommandName == "Smazat" && e.Item is GridDataItem)
        {
            GridDataItem item = e.Item as GridDataItem;
            string id = (((GridEditableItem)item)["cislo"].Text.Trim());
            try
            {
                AlriDor.Personal.Pomucky.DeleteRiziko(id);
                TRadGridRizika.Rebind();
            }
            catch (Exception ex)
            {
                MessageBox.Alert(Page, ex.Message.Trim());
            }
        }

    }

    /* Vybrani DropListu musi byt zapsano primo v DataBound udalosti, protoze udalost ItemDataBound se mi v Telerik neprovadi konstantne
     * a navic se nelze tak dobre vnorit do vyvarovani se Postbacku.
     * */
    protected void TRB_Save_Init(object sender, EventArgs e)
    {
        // Runs when the save button of an item's edit form initializes. Its Parent.Parent is the
        // GridDataItem, from which the five template drop-downs are located.
        if (!(sender is TRadButton)) return;
        TRadButton tb_save = (TRadButton)sender;
        GridDataItem item = (GridDataItem)tb_save.Parent.Parent;
        DropDownList ddl_jednotka = (((GridEditableItem)item)["jednotka"].Controls[1]) as DropDownList;
        DropDownList ddl_vracet = (((GridEditableItem)item)["vracet"].Controls[1]) as DropDownList;
        DropDownList ddl_typ = (((GridEditableItem)item)["typ"].Controls[1]) as DropDownList;
        DropDownList ddl_rizika = (((GridEditableItem)item)["rizika"].Controls[1]) as DropDownList;
        DropDownList ddl_amortizace = (((GridEditableItem)item)["amortizace"].Controls[1]) as DropDownList;

        string jednotka = this.ViewState["PS_jednotka"].ToString().Trim();
        string vracet = this.ViewState["PS_vracet"].ToString().Trim();
        string typ = this.ViewState["PS_typ"].ToString().Trim();
        string rizika = this.ViewState["PS_rizika"].ToString().Trim();
        string amortizace = this.ViewState["PS_amortizace"].ToString().Trim();
    }

    protected void TDropDownJednotka_DataBound(object sender, EventArgs e)
    {
        // Preselects the unit from the label text stored by the Edit command. This matches how the
        // Update branch passes SelectedValue to GetCisloPodleVyznamu as a meaning.
        string jednotka = this.ViewState["PS_jednotka"].ToString().Trim();
        TDropDown ddl_jednotka = (TDropDown)sender;
        ddl_jednotka.SelectedValue = jednotka;
    }

    protected void TDropDownVracet_DataBound(object sender, EventArgs e)
    {
        // Converts the label text to the code used as the drop-down value: "Ano" to "a", "Ne" to
        // "n", "Kamkoliv" to "j". Any other text leaves the default selection.
        string vracet = this.ViewState["PS_vracet"].ToString().Trim();
        TDropDown ddl_vracet = (TDropDown)sender;
        switch (vracet)
        {
            case "Ano": ddl_vracet.SelectedValue = "a"; break;
            case "Ne": ddl_vracet.SelectedValue = "n"; break;
            case "Kamkoliv": ddl_vracet.SelectedValue = "j"; break;
        }
    }

    protected void TDropDownTyp_DataBound(object sender, EventArgs e)
    {
        // Type values look like "code - name" while the grid label shows the name, so the part
        // after the first "- " is compared: "12 - xyz" gives "xyz".
        string typ = this.ViewState["PS_typ"].ToString().Trim();
        TDropDown ddl_typ = (TDropDown)sender;
        // An empty stored text leaves the selection unchanged.
        if (string.IsNullOrEmpty(typ)) return;
        foreach (ListItem litem in ddl_typ.Items)
        {
            // The "žádný" entry is skipped. Every other item's Selected is assigned, so only items
            // whose name matches stay selected.
            if (litem.Value == "žádný") continue;
            string data1 = litem.Value.Substring(litem.Value.IndexOf("- ") + 2);
            litem.Selected = data1 == typ;
        }
    }

    protected void TDropDownRizika_DataBound(object sender, EventArgs e)
    {
        // Same matching for risks. An empty stored text returns early, and the "žádné" entry is
        // skipped.
        string rizika = this.ViewState["PS_rizika"].ToString().Trim();
        TDropDown ddl_rizika = (TDropDown)sender;
        if (string.IsNullOrEmpty(rizika)) return;
        foreach (ListItem litem in ddl_rizika.Items)
        {
            if (litem.Value == "žádné") continue;
            string data1 = litem.Value.Substring(litem.Value.IndexOf("- ") + 2);
            litem.Selected = data1 == rizika;
        }
    }

    protected void TDropDownAmortizace_DataBound(object sender, EventArgs e)
    {
        string amortizace = this.ViewState["PS_amortizace"].ToString().Trim();
        TDropDown ddl_amortizace = (TDropDown)sender;
        // Only the label text "Ano" selects "a"; any other text, including an empty one, selects
        // "n".
        ddl_amortizace.SelectedValue = amortizace == "Ano" ? "a" : "n";
    }

}
