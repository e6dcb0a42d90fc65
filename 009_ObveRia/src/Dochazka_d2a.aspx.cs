/*
 * Drives the attendance parameters page. The constructor sets the page's rights id and help page,
 * and _TextAnoNeJenDohody turns AnoNe values into bracketed text keys. Before rendering, an active
 * general lock disables editing and shows the lock message. Whenever the company combo finishes
 * binding, the parameters view is rebound, and the company panel is hidden unless
 * Globals.IsViceIco is set.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Prava;


public partial class Dochazka_d2a : TPage
{

    public Dochazka_d2a()
    {
        IdPrava = 62;
        HelpURL = "Port%C3%A1l-Doch%C3%A1zka-Parametry";
    }

    /// <summary>
    /// Each of the four AnoNe cases maps to its own text key; any other number yields an empty
    /// string.
    /// </summary>
    protected string _TextAnoNeJenDohody(int cislo)
    {
        if (cislo == (int)AnoNe.No) return "[%ne%]";
        else if (cislo == (int)AnoNe.Yes) return "[%ano%]";
        else if (cislo == (int)AnoNe.GPP) return "[%jen u dohod%]";
        else if (cislo == (int)AnoNe.Podle_polozka) return "[%podle nastavení doch. položky%]";
        else return "";
    }


    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);

        // While the general lock is set, the edit button inside dv_parametry is disabled and the
        // lock message is passed to the client-side showNote call at page startup.
        if (ZamykaniAgend.GeneralZamekIsLocked())
        {
            var dv = WebControlHelperProxy.FindControl(this, "dv_parametry") as DetailsView;
            var edit = WebControlHelperProxy.FindControl(dv, "edit_button") as RadButton;

            // If the button is not found, it is left alone and only the note is registered.
            if (edit != null) edit.Enabled = false;

            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "note_info",
                                                  String.Format("showNote(\"{0}\");",
                                                                  ZamykaniAgend.GeneralZamekLockedMessage),
                                                  true);
        }
    }
    protected void rcb_vyb_podniku_DataBound(object sender, EventArgs e)
    {
        DetailsView dv = WebControlHelperProxy.FindControl(this, "dv_parametry") as DetailsView;

        // The parameters view is rebound after each data bind of the company combo.
        if (dv != null)
            dv.DataBind();

        if (!Globals.IsViceIco)
        {
            // pan_podnik is used without a null check, so the panel must exist on the page.
            Panel pan_podnik = WebControlHelperProxy.FindControl(this, "pan_podnik") as Panel;
            pan_podnik.Visible = false;
        }
    }
}
