/*
 * Page code for a grid of stores, each keyed by a number in the sklad column and carrying a name.
 * ItemCommand creates a store with ZalozSklad, deletes one with DeleteSklad or renames one with
 * UpdateNazevSkladu. Each row also holds a RadAutoCompleteBox. On DataBound it is filled from the
 * store's rights list, and adding or removing an entry grants or revokes that right through
 * SetPravaSklad, which parses the entry text into an id before calling ZalozPravaNaSklad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.WebControls;

public partial class Manazer_Pomucky_PomuckySklady : AlriDor.Klasy.TPage
{
    public Manazer_Pomucky_PomuckySklady()
    {
        IdPrava = 461;
    }
    protected override void Page_Load(object sender, EventArgs e)
    {
        
    }
    //uloží aktuální změny a potvrdí je  
    protected void TRadGridSklady_ItemCommand(object sender, GridCommandEventArgs e)
    {

        if (!(e.Item is GridDataItem)) return;
       
        GridDataItem item = (GridDataItem)e.Item;
        if (e.CommandName == "Vlozit")
        {
            // The number comes from a RadTextBox at index 1 of the sklad cell; if the number or
            // the name is blank after trimming, the command returns without a message or a save.
            RadTextBox CellTextBox =(RadTextBox)item["sklad"].Controls[1];
            TextBox nazevTextBox = (TextBox)item["nazev"].Controls[0];
            //Write these into the database  

            string cisloskladu = CellTextBox.Text.Trim();
            string nazev = nazevTextBox.Text.Trim();
            if (string.IsNullOrEmpty(cisloskladu)||string.IsNullOrEmpty(nazev)) return;//neni doplněno
           
            AlriDor.Personal.Pomucky.ZalozSklad(cisloskladu, nazev);
            TRadGridSklady.Rebind();
        }
        else if (e.CommandName == "Smazat")
        {
            // A failing delete shows the exception message instead of breaking the page, and the
            // grid is rebound either way.
            try
            {
                Label Cislo = (Label)item["sklad"].Controls[1];
                AlriDor.Personal.Pomucky.DeleteSklad(Cislo.Text.Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Alert(this.Page, ex.Message.Trim());
            }
           
            TRadGridSklady.Rebind();
        }
        else if (e.CommandName == RadGrid.EditCommandName)
        {
            // Returning without action leaves the Edit command to the grid.
            return;
        }
        else if (e.CommandName == RadGrid.UpdateCommandName)
        {
            // In edit mode the store number is a Label, so only the name can change, and it is
            // saved trimmed.
            Label Cislo = (Label)item["sklad"].Controls[1];
            TextBox nazevTextBox = (TextBox)item["nazev"].Controls[0];
            
           
            AlriDor.Personal.Pomucky.UpdateNazevSkladu(Cislo.Text.Trim(), nazevTextBox.Text.Trim());
           

        }

    }
    //načtení pracovníků, kteří mají právo na AutoCompleteBox
    protected void RadAutoCompleteBox1_DataBound(object sender, EventArgs e)
    {
        RadAutoCompleteBox cb= (RadAutoCompleteBox)sender;
        // The box's parent's parent must be the grid row; nesting it deeper in the template makes
        // this cast throw.
        GridDataItem item = (GridDataItem)cb.Parent.Parent;
        Label Cislo = (Label)item["sklad"].Controls[1];
        string PrPracovnici = AlriDor.Personal.Pomucky.DSPravaNaSklad(Cislo.Text.Trim(),true);
        // The rights arrive as one ';'-separated string, and empty pieces are skipped, so "A;B;"
        // yields two entries.
        List<string> seznam = PrPracovnici.Split(';').ToList();
        foreach(var pr in seznam)
        {
            if (!string.IsNullOrEmpty(pr)) cb.Entries.Add(new AutoCompleteBoxEntry(pr));
        }
        
    }
    //přidání právo na sklad
    protected void RadAutoCompleteBox1_EntryAdded(object sender, AutoCompleteEntryEventArgs e)
    {
        SetPravaSklad(sender, e, true);
    }
    //odstranění práva na sklad
    protected void RadAutoCompleteBox1_EntryRemoved(object sender, AutoCompleteEntryEventArgs e)
    {
        SetPravaSklad(sender, e, false);
    }
    protected void SetPravaSklad(object sender, AutoCompleteEntryEventArgs e, bool povolit)
    {
        RadAutoCompleteBox cb = (RadAutoCompleteBox)sender;
        GridDataItem item = (GridDataItem)cb.Parent.Parent;
        Label Cislo = (Label)item["sklad"].Controls[1];
        string eText = e.Entry.Text;
        // Entry text must contain " - " and only the part before it is used; without it IndexOf
        // returns -1 and Substring throws.
        int i = eText.IndexOf(" - ");
        eText=eText.Substring(0, i).Trim();
        // A leading R marks an int id, so "R12 - ..." calls the int overload with 12, while "1234
        // - ..." calls the decimal overload with 1234; povolit chooses grant or revoke.
        if (eText.StartsWith("R"))
        {
            AlriDor.Personal.Pomucky.ZalozPravaNaSklad(Cislo.Text.Trim(), int.Parse(eText.Substring(1).Trim()), povolit);
        }
        else
        {
            AlriDor.Personal.Pomucky.ZalozPravaNaSklad(Cislo.Text.Trim(), decimal.Parse(eText.Trim()), povolit);
        }
    }
}
