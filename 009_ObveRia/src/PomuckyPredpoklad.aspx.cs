/*
 * Fills a grid with the forecast from Pomucky.GetPredpokladanyVydej for the grid's selected
 * period, the selected warehouses and the centres from str_skup_div.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.Obecne;

public partial class Manazer_Pomucky_PomuckyPredpoklad : TPage
{
    public Manazer_Pomucky_PomuckyPredpoklad()
    {
        IdPrava = 462;
    }

    protected override void Page_Load(object sender, EventArgs e)
    {

    }

    protected void TRadGridVydej_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        List<string> sklady = new List<string>();
        if ((IEnumerable<object>)RMS_Sklady.Value != null)
        {
            foreach (string sklad in (IEnumerable<object>)RMS_Sklady.Value)
            {
                sklady.Add(sklad.Trim());
            }
        }
        // When no warehouse is selected, null is passed instead of an empty list.
        if (sklady.Count < 1) sklady = null;

        // The GetStred string has its apostrophes removed and is split on commas, so "'A','B'"
        // becomes A and B.
        var tb = Pomucky.GetPredpokladanyVydej(this.TRadGridVydej.Datum.SelectedObdobiOd.Value, this.TRadGridVydej.Datum.SelectedObdobiDo.Value, str_skup_div.GetStred().Replace("'", "").Split(',').ToList(), sklady);

        this.TRadGridVydej.DataSource = tb;
    }
}
