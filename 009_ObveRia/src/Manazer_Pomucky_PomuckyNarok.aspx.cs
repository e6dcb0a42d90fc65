/*
 * Page code for a grid that lists every record returned by GetVsechnyNaroky(true), supplied on
 * demand through NeedDataSource. ItemCommand handles three commands. The custom "Vlozit" command
 * checks quantity and period and creates a record with ZalozNarok. Edit stores the row's
 * id_pomucky in session. Update checks the same fields and saves them with UpdateNarok. Rows bound
 * with narok_podle "p" are locked against editing, and a button runs SynchronizujNarok and then
 * reloads the grid.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.WebControls;

public partial class Manazer_Pomucky_PomuckyNarok : AlriDor.Klasy.TPage
{
   
    public Manazer_Pomucky_PomuckyNarok()
    {
        IdPrava = 460;
    }
    protected override void Page_Load(object sender, EventArgs e)
    {
        // When sizes are switched off, the velikost column is hidden on every load, postbacks
        // included.
        if (!AlriDor.Personal.Pomucky.Velikosti)
        {
            TRadGridNarok.Columns.FindByUniqueName("velikost").Visible = false;
        }
    }
   
  
    
    /// <summary>
    /// The grid calls this whenever it needs data, including after each Rebind below, and the table
    /// is bound as returned with no filtering here.
    /// </summary>
    protected void TRadGridNarok_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        DataTable tb = AlriDor.Personal.Pomucky.GetVsechnyNaroky(true);
                
        TRadGridNarok.DataSource = tb;
        
    }
    //pouze změna množství
    protected void TRadGridNarok_ItemCommand(object sender, GridCommandEventArgs e)
    {
       

        if (!(e.Item is GridDataItem)) return;
        // This is reset on every data-row command, so the id stored by an Edit lasts only until
        // the next command on a row.
        Session["id_pomucky"] = "0";
        GridDataItem item = (GridDataItem)e.Item;
        if (e.CommandName == "Vlozit")
        {
            decimal cislo = AlriDor.Globals.OsCislo;
            // Dropdowns are read from index 1 of their cell's controls and text boxes from index
            // 0, so changing the column templates shifts these positions and the casts throw.
            TDropDown os = (TDropDown)item["cislo_pom"].Controls[1];
            TDropDown pom = (TDropDown)item["pomucka"].Controls[1];
            TextBox MnozstviTextBox = (TextBox)item["mnozstvi"].Controls[0];
            TextBox PeriodaTextBox = (TextBox)item["perioda"].Controls[0];
            // Quantity is required: empty or non-numeric text such as "abc" makes int.Parse throw,
            // an alert is shown and nothing is saved.
            int mnozstvi = 0;
            try
            {
                mnozstvi = int.Parse(MnozstviTextBox.Text.Trim());
            }
            catch
            {
                MessageBox.Alert(this.Page, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Množství musí být zadáno číslovkou%]."));
                return;
            }
            // The employee number comes from the selected item's text, not its value, and is
            // parsed as an int only at the ZalozNarok call.
            string cislo_pom_= os.SelectedItem.Text;
            string pomucka = ((TDropDown)pom).SelectedValue;
            // Period is optional: blank text leaves it null, "12" gives 12, and anything else
            // shows an alert and stops the insert.
            int? perioda = null;
            try
            {
                if (!string.IsNullOrEmpty(PeriodaTextBox.Text.Trim()))
                    perioda = int.Parse(PeriodaTextBox.Text.Trim());

            }
            catch 
            {
                MessageBox.Alert(this.Page, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Perioda může být zadána pouze číslovkou, nebo může být ponechána prázdná%]."));
                return;
            }
            // Rebinding after the insert makes the grid call NeedDataSource again, so the new row
            // appears.
            AlriDor.Personal.Pomucky.ZalozNarok(cislo,int.Parse(cislo_pom_), pomucka, mnozstvi, 'o', perioda);
            TRadGridNarok.Rebind();
        }
      
        else if (e.CommandName == RadGrid.EditCommandName)
        {
            Session["id_pomucky"] = item["id_pomucky"].Text.Trim();
        }
        else if (e.CommandName == RadGrid.UpdateCommandName)
        {
            
            TextBox PomuckaTextBox = (TextBox)item["id_pomucky"].Controls[0];
            TextBox NarokTextBox = (TextBox)item["id_narok"].Controls[0];
            TextBox MnozstviTextBox = (TextBox)item["mnozstvi"].Controls[0];
            TextBox PeriodaTextBox = (TextBox)item["perioda"].Controls[0];
            TDropDown Velikost = (TDropDown)item["velikost"].Controls[1];
            int mnozstvi = 0;
            try
            {
                mnozstvi = int.Parse(MnozstviTextBox.Text.Trim());
            }
            catch 
            {
                MessageBox.Alert(this.Page, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Množství musí být zadáno číslovkou%]."));
                return;
            }
            int? perioda=null;
            try
            {
                if (!string.IsNullOrEmpty(PeriodaTextBox.Text.Trim()))
                    perioda = int.Parse(PeriodaTextBox.Text.Trim());

            }
            catch
            {
                MessageBox.Alert(this.Page, AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Perioda může být zadána pouze číslovkou, nebo může být ponechána prázdná%]."));
                return;
            }
            // The size id is looked up from the row's id_pomucky text and the chosen size value
            // and may be null; it goes to UpdateNarok with the parsed quantity and period.
            int? Velikosti = AlriDor.Personal.Pomucky.GetIDVelikosti(PomuckaTextBox.Text, ((TDropDown)Velikost).SelectedValue.Trim());
            AlriDor.Personal.Pomucky.UpdateNarok(int.Parse(NarokTextBox.Text.Trim()), mnozstvi, perioda,Velikosti);


        }

    }
    protected void TRadGridNarok_ItemDataBound(object sender, GridItemEventArgs e)
    {
        if (!(e.Item is GridDataItem)) return;
        GridDataItem item = (GridDataItem)e.Item;
        // Rows whose narok_podle is "p" leave edit mode and hide the control at index 1 of
        // editCol, so they can't be edited or deleted from this page.
        if (item["narok_podle"].Text.Trim() == "p")
        {
            item.Edit = false;
            item["editCol"].Controls[1].Visible = false;//delete ikona
        }
    }
    protected string GetJmeno()
    {
        // Formats the name of the person identified by Globals.OsCislo, the same number used when
        // inserting records.
        return AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno(AlriDor.Globals.OsCislo);
    }
    protected void TRB_Synchronizovat_Click(object sender, EventArgs e)
    {
        // The grid is rebound after synchronising so the changed records are reloaded.
        AlriDor.Personal.Pomucky.SynchronizujNarok();
        TRadGridNarok.Rebind();
    }
}
