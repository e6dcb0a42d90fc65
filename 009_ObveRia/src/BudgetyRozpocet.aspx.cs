/*
 * Shows budget figures per employee in a grid, reloaded from
 * Pozadavekbudget.getRozpocetPoZamestnancich each time the grid needs data; Page_Load does
 * nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Pozadavky;
using AlriDor.WebControls;
using AlriDor.Funkce;
using AlriDor.Extensions;


public partial class Manazer_BudgetyRozpocet : TPage
{
    public Manazer_BudgetyRozpocet()
    {
        IdPrava = 394;
    }

    protected override void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {

        }
    }

    #region zam

    protected void TRG_Zam_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        TRG_Zam.DataSource = Pozadavekbudget.getRozpocetPoZamestnancich();
    }

    #endregion

}
