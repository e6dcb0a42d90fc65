/*
 * Lists work-aid entitlements for an employment-relation number chosen in a dropdown. Sizes are
 * edited through two dropdown columns, vel1DD and vel2DD, which replace the plain size columns
 * vel1 and vel2 while a row is being edited. The aid being edited is kept in the static property
 * PracovniPomucky.Pomucka. The Edit command sets it from cell 5, DataBound then overwrites it from
 * cell 3 of the edited row, and Update reads it to save the sizes. Page_Load shows or hides the
 * price column from a setting and disables size confirmation while the general lock is active.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using AlriDor;
using AlriDor.Security;
using AlriDor.Data;
using AlriDor.WebControls;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Extensions;
using AlriDor.Personal;
using AlriDor.Prava;

public partial class Zamestnanec_PomuckyVelikosti : TPageZam
{
    public Zamestnanec_PomuckyVelikosti()
    {
        this.IdPrava = 351;
        this.HelpURL = "Pracovn%C3%AD_pom%C5%AFcky_%28KS_port%C3%A1l%29";
    }

    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);

        if (!IsPostBack)
        {
            // Hidden only on the first load; after that the Edit, Cancel and Update commands
            // switch the columns.
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1DD").Display = false;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2DD").Display = false;
        }


        // The price column's visibility is decided again on every load, including postbacks.
        if (AlriDor.Personal.PracovniPomucky.CenaSchovej() == false)
        {
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("cena").Visible = true;
        }
        else
        {
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("cena").Visible = false;
        }

        //pokud jsou zamceny zaveky, zakaz mozno editovat
        if (AlriDor.Prava.ZamykaniAgend.GeneralZamekIsLocked())
        {
            // Only the confirm button is disabled here. Row editing through the grid is not
            // blocked by the lock.
            TRB_potvrzeniVelikosti.Enabled = false;                        
            Label_locked.Text = AlriDor.Prava.ZamykaniAgend.GeneralZamekLockedMessage;
        }

        
        // Reset on every load of this page.
        AlriDor.Personal.PracovniPomucky.VydejBezNaroku = false;        
    }


    protected void DDL_CisloPomeru_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The selected relation number becomes the default of the data source's cisPom parameter,
        // and Rebind reloads the grid with it.
        string strCp = TDropDown.Text;
        ZdrojDatPomuckyNarok.SelectParameters["cisPom"].DefaultValue = strCp;
        TRadGrid_pomucky_narok.Rebind();
    }



    protected void TRadGrid_pomucky_narok_ItemCommand(object source, GridCommandEventArgs e)
    {
        // Both start as "-1", the marker the Update branch checks for before saving.
        string idPomucky = "-1";
        string _idPomucky = "-1"; ;
        if (e.CommandName == "Edit")
        {
            GridItem item = e.Item;
            // The cells are read by fixed position. Reordering the grid's columns changes what
            // these and the cell-5 read below pick up.
            string velikost1 = item.Cells[7].Text.Trim();
            string velikost2 = item.Cells[8].Text.Trim();

            // While editing, the plain size columns are hidden and the dropdown columns are shown.
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1").Display = false;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2").Display = false;

            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1DD").Display = true;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2DD").Display = true;


            idPomucky = item.Cells[5].Text.ToString();
            _idPomucky = idPomucky;
            // A rendered empty cell comes back as "&nbsp;", which maps to "-1", the "no item"
            // marker.
            if (idPomucky != "&nbsp;")
            {
                PracovniPomucky.Pomucka = idPomucky;
            }
            else
            {
                PracovniPomucky.Pomucka = "-1";
            }

            // Rebinding after Pomucka is set raises DataBound, which sets Pomucka again from cell
            // 3 of the edited row.
            TRadGrid_pomucky_narok.Rebind();

        }

        if (e.CommandName == "Cancel")
        {
            // Cancel and Update both restore the plain size columns.
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1").Display = true;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2").Display = true;

            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1DD").Display = false;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2DD").Display = false;
        }


        if (e.CommandName == "Update")
        {
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1").Display = true;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2").Display = true;

            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel1DD").Display = false;
            TRadGrid_pomucky_narok.MasterTableView.GetColumn("vel2DD").Display = false;
            GridEditableItem editedItem = (GridEditableItem)e.Item;

            // Both sizes are read from the combo box text, not from its value.
            RadComboBox velikost1 = (RadComboBox)editedItem["vel1DD"].Controls[0];
            string vel1DD = velikost1.Text;

            velikost1 = (RadComboBox)editedItem["vel2DD"].Controls[0];
            string vel2DD = velikost1.Text;


            // Empty text becomes null, so a size that was not chosen is passed on as null.
            if (vel1DD == "")
            {
                vel1DD = null;
            }

            if (vel2DD == "")
            {
                vel2DD = null;
            }


            // Convert.ToInt32 throws if the dropdown text is not numeric. This runs before the
            // size check.
            int cp = Convert.ToInt32(TDropDown.Text);


            // When both sizes are missing, the user is alerted and nothing is saved.
            if (vel1DD == null && vel2DD == null)
            {
                MessageBox.Alert(this, WebControlHelper.ZmenaTextu("[%Pro zvolenou pomůcku nejsou k dispozici žádné velikosti!%]"), WebControlHelper.ZmenaTextu("[%Určení velikostí%]"));
            }
            else
            {
                // Reads the aid id stored during the Edit command and the rebind that followed it.
                _idPomucky = PracovniPomucky.Pomucka;

                // With the "-1" marker, the save is skipped without any message.
                if (_idPomucky != "-1")
                    if (!PracovniPomucky.ZmenaVelikosti(vel1DD, vel2DD, _idPomucky, cp))
                    {
                        MessageBox.Alert(this, WebControlHelper.ZmenaTextu("[%Velikost se nepodařilo uložit!%]"), WebControlHelper.ZmenaTextu("[%Určení velikostí%]"));
                    }
            }
        }
    }

    protected void TRadGrid_pomucky_narok_DataBound(object sender, EventArgs e)
    {
        string pomuckaVeline = "-1";

        //nacteni editovaneho radku a vytazeni hodnoty
        GridItemCollection coll = TRadGrid_pomucky_narok.EditItems;
        // With more than one edited row, the last one in the collection decides Pomucka.
        if (coll.Count > 0)
        {
            foreach (GridEditableItem item in coll)
            {
                int index = item.ItemIndex;
                // Looks up the edited row's data item in MasterTableView.Items by its item index.
                GridItem itemGrid = TRadGrid_pomucky_narok.MasterTableView.Items[index];
                // Reads cell 3, a different position from the cell 5 the Edit command reads.
                pomuckaVeline = itemGrid.Cells[3].Text.ToString();
                PracovniPomucky.Pomucka = pomuckaVeline;
            }
        }
    }

    protected void TRB_potvrzeniVelikosti_Click(object sender, EventArgs e)
    {
        // Confirms the sizes for the logged-in employee and the selected relation number, then
        // rebinds to show the result.
        int cp = Convert.ToInt32(TDropDown.Text);
        decimal vsezam = Globals.OsCislo;
        PracovniPomucky.PotvrzeniVelikosti(vsezam, cp);
        TRadGrid_pomucky_narok.Rebind();
    }


}
