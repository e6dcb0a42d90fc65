using System;
using System.Linq;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Dotazniky;

/// <summary>
/// The surveys (bulletin of type 2) valid today: to a user those they have not answered yet, to an editor all of them.
/// "Vyplnit" opens a survey to fill in (DotaznikSelected), "Vysledky" its evaluated answers (DotaznikSelectedZobraz),
/// offered to an editor only.
/// </summary>
public partial class Dotazniky_AnketaList : System.Web.UI.UserControl
{
    public event EventHandler<DotaznikEventArgs> DotaznikSelected;

    public event EventHandler<DotaznikEventArgs> DotaznikSelectedZobraz;

    /// <summary>The user may see every survey and its results.</summary>
    public bool Editacni
    {
        get { return ViewState["editacni"] is bool b && b; }
        set { ViewState["editacni"] = value; }
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        R_ankety.DataSource = Dotaznik.GetBulletins(null, DateTime.Today, Editacni ? (decimal?)null : Globals.OsCisloAktUser, Editacni ? (bool?)null : true)
            .GroupBy(d => d.id).Select(g => g.First()).ToList();
        R_ankety.DataBind();
    }

    protected void R_ankety_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        var args = new DotaznikEventArgs { SelectedId = Convert.ToInt32(e.CommandArgument) };
        if (e.CommandName == "Vyplnit")
            DotaznikSelected?.Invoke(this, args);
        else if (e.CommandName == "Vysledky" && Editacni)
            DotaznikSelectedZobraz?.Invoke(this, args);
    }
}
