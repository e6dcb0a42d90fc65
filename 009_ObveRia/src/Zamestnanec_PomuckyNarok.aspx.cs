/*
 * Shows the logged-in employee's entitlements to work aids and the history of issued aids, and
 * lets the employee change a size per row and confirm all sizes. Both grids are loaded for
 * Globals.OsCislo. Before handling any data-item command, ItemCommand clears the "id_pomucky"
 * session entry; the Edit command then stores the row's aid id there. Update reads the aid id,
 * entitlement id and chosen size from the row's controls, resolves the size id and updates the
 * entitlement.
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
using ObveRia;
using AlriDor.Personal;


public partial class Zamestnanec_PomuckyNarokZam : TPageZam
{
    public Zamestnanec_PomuckyNarokZam()
    {
        this.IdPrava = 457;
        this.HelpURL = "Pracovn%C3%AD_pom%C5%AFcky_%28KS_port%C3%A1l%29";
    }

    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);

        if (!IsPostBack)
        {
        }
    }


    protected void TRadGrid_pomucky_narok_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        decimal vsezam = Globals.OsCislo;
        System.Data.DataTable dt = Pomucky.GetNarokZamestnance(vsezam, null);

        TRadGrid_pomucky_narok.DataSource = dt;

    }

    protected void TRadGrid_pomucky_narok_ItemCommand(object sender, GridCommandEventArgs e)
    {
        if (e.Item is GridDataItem)
        {
            GridDataItem dataItem = (GridDataItem)e.Item;
            // Cleared for every data-item command, so the session holds an aid id only after an
            // Edit command.
            Session["id_pomucky"] = null;
            if (e.CommandName == "Update")
            {
                TextBox id_pomucky = dataItem["id_pomucky"].Controls[0] as TextBox;
                TextBox id_narok = dataItem["id_narok"].Controls[0] as TextBox;
                // The size dropdown is the second control in the velikost cell.
                TDropDown DDL_velikost = dataItem["velikost"].Controls[1] as TDropDown;

                // Resolves the chosen size text for this aid to a size id. The result may be null,
                // and it is passed to UpdateNarok as is.
                int? new_velikost = Pomucky.GetIDVelikosti(id_pomucky.Text, DDL_velikost.SelectedValue.Trim(), null);
                // int.Parse throws when the entitlement id text is not a number. Nothing here
                // catches it.
                Pomucky.UpdateNarok(int.Parse(id_narok.Text.Trim()), null, null, new_velikost);
            }
            else
                if (e.CommandName == "Edit")
                {
                    Session["id_pomucky"] = dataItem["id_pomucky"].Text.Trim();
                }
        }
    }

    protected void TRB_Uloz_Click(object sender, EventArgs e)
    {
        // Confirms the sizes for the logged-in employee, then rebinds so the grid shows the
        // confirmed state.
        Pomucky.PotvrditVelikosti(Globals.OsCislo);
        TRadGrid_pomucky_narok.Rebind();
    }



    protected void TRG_Vydane_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
    {
        TRG_Vydane.DataSource = Pomucky.GetHistorieVydanych(Globals.OsCislo);
    }
}
