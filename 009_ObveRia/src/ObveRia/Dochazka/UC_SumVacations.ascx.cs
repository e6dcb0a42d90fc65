/*
 * User control that shows a pivoted summary of the current employee's leave balances in a Telerik
 * grid hosted in a window. It subscribes to the host page's OsCisloChanged event, so changing the
 * employee rebinds the grid. Page_Load hides all eleven fixed leave columns, and NeedDataSource
 * re-shows and retitles only the leaves returned by ZustatkyVolen.GetVolna. NeedDataSource then
 * builds one row per measure, adding the planning rows only when shift planning is available.
 * ItemDataBound colours the remaining-to-plan row, and Enabled, kept in ViewState, decides both
 * whether data loads and whether the window opens.
 */
using ObveRia.Dochazka;
using AlriDor;
using AlriDor.Dochazka;
using static AlriDor.Dochazka.ZustatkyVolen;
using AlriDor.Obecne;
using AlriDor.WebControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Telerik.Web.UI;

namespace ObveRia.Dochazka;

public partial class UC_SumVacations : System.Web.UI.UserControl
{
    private void Sumy_OsCisloChanged(object sender, OsCisloChangedEventArgs e)
    {
        TRG_SumVac.Rebind();
    }

    [System.Web.UI.PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
    [Browsable(true)]
    [NotifyParentProperty(true)]
    public RadWindow Window => RW_Sumar;

    [System.Web.UI.PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
    [Browsable(true)]
    [NotifyParentProperty(true)]
    public TRadGrid Grid => TRG_SumVac;

    public decimal LastOsCislo
    {
        get
        {
            // Falls back to Globals.OsCislo when nothing is stored yet; the stored value is
            // unboxed, so it must have been saved as a decimal.
            object result = ViewState["lastOsCislo"];
            if (result == null)
            {
                result = Globals.OsCislo;
            }

            return (decimal)result;
        }
        set => ViewState["lastOsCislo"] = value;
    }

    [System.Web.UI.PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
    [Browsable(true)]
    [NotifyParentProperty(true)]
    [DefaultValue(true)]
    public bool Enabled
    {
        get
        {
            // Defaults to true when ViewState holds no value, matching the DefaultValue attribute.
            object result = ViewState["UC_sum_enabled"];
            if (result == null)
            {
                result = true;
            }

            return (bool)result;
        }
        set => ViewState["UC_sum_enabled"] = value;
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        ((TPage)Page).OsCisloChanged += Sumy_OsCisloChanged;

    }

    protected void Page_Load(object sender, EventArgs e)
    {
        this.TRG_SumVac.MasterTableView.GetColumn("title").HeaderText = ReadGlobalResource.ZmenaTextu("[%Zůstatky volna k%] " + Globals.AktObdobi.ToString("d. M. yyyy"));

        // Hides every fixed leave column on each load, so only the columns re-shown in
        // NeedDataSource for leaves that have data stay visible.
        new List<string> { "vacation", "bv0", "bv1", "bv2", "bv3", "bv4", "bv5", "bv6", "bv7", "bv8", "bv9" }
       .ForEach(name => this.TRG_SumVac.MasterTableView.GetColumn(name).Visible = false);


    }
    protected void TRG_SumVac_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        DataTable table = new DataTable();
        // When disabled, the grid binds to an empty table with no columns.
        if (Enabled)
        {
            //volna

            List<Volno> volna = ZustatkyVolen.GetVolna(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, Globals.AktObdobi);

            // The title and klic columns come first, so each row array below must start with a
            // label and a key, followed by one value per leave in volna order.
            table.Columns.Add("title", typeof(string));
            table.Columns.Add("klic", typeof(string));
            foreach (Volno volno in volna)
            {
                TRG_SumVac.MasterTableView.GetColumn(volno.klic).HeaderText = volno.title;
                this.TRG_SumVac.MasterTableView.GetColumn(volno.klic).Visible = true;
                table.Columns.Add(volno.klic, typeof(decimal));
            }

            var zustatek = new List<object> { ReadGlobalResource.ZmenaTextu("[%Zůstatek%]"), "zustatek" };
            zustatek.AddRange(volna.Select(v => (object)v.zustatek).ToList());
            // With two leaves, for example, the row holds four values: the label, "zustatek", the
            // first balance and the second balance.
            table.Rows.Add(zustatek.ToArray());

            // This uses the same condition as the block at the end, so the planning rows appear
            // only together when shift planning is available.
            if (PlanovaniSmen.JeDostupny)
            {
                var naplanovano = new List<object> { ReadGlobalResource.ZmenaTextu("[%Naplánováno%]"), "naplanovano" };
                naplanovano.AddRange(volna.Select(v => (object)v.naplanovano).ToList());
                table.Rows.Add(naplanovano.ToArray());
            }

            var zazadano = new List<object> { ReadGlobalResource.ZmenaTextu("[%Otevřené požadavky%]"), "zazadano" };
            zazadano.AddRange(volna.Select(v => (object)v.zazadano).ToList());
            table.Rows.Add(zazadano.ToArray());

            var schvaleno = new List<object> { ReadGlobalResource.ZmenaTextu("[%Schválené požadavky%]"), "schvaleno" };
            schvaleno.AddRange(volna.Select(v => (object)v.schvaleno).ToList());
            table.Rows.Add(schvaleno.ToArray());

            var zbyva_zazadat = new List<object> { ReadGlobalResource.ZmenaTextu("[%Zbývá zažádat%]"), "zbyva_zazadat" };
            zbyva_zazadat.AddRange(volna.Select(v => (object)v.zbyva_zazadat).ToList());
            table.Rows.Add(zbyva_zazadat.ToArray());

            if (PlanovaniSmen.JeDostupny)
            {
                var zbyva_naplanovat = new List<object> { ReadGlobalResource.ZmenaTextu("[%Zbývá naplánovat%]"), "zbyva_naplanovat" };
                zbyva_naplanovat.AddRange(volna.Select(v => (object)v.zbyva_naplanovat).ToList());
                table.Rows.Add(zbyva_naplanovat.ToArray());
            }
        }

        ((RadGrid)sender).DataSource = table;

        // Records which employee number the grid was last bound for.
        LastOsCislo = Globals.OsCislo;
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        // Opens the window on page load only while the control is enabled.
        RW_Sumar.VisibleOnPageLoad = Enabled;
    }

    protected void TRG_SumVac_ItemDataBound(object sender, GridItemEventArgs e)
    {
        if (e.Item is GridDataItem di)
        {
            // klic is the row key set in NeedDataSource and identifies which measure the row
            // shows.
            string klic = (string)System.Web.UI.DataBinder.Eval(e.Item.DataItem, "klic");

            if (klic == "zbyva_naplanovat")
            {
                new List<string> { "vacation", "bv0", "bv1", "bv2", "bv3", "bv4", "bv5", "bv6", "bv7", "bv8", "bv9" }
                .ForEach(name =>
                {
                    // Checks that the column exists, because the table only has columns for leaves
                    // that GetVolna returned.
                    if (((DataRowView)e.Item.DataItem).DataView.ToTable().Columns[name] != null)
                    {
                        decimal v = (decimal)System.Web.UI.DataBinder.Eval(e.Item.DataItem, name);

                        // A remaining value of 0 is shown in bold green, and any other value, such
                        // as 2.5 or -1, in bold red.
                        if (v == 0)
                        {
                            di[name].ForeColor = System.Drawing.Color.Green;
                            di[name].Font.Bold = true;
                        }
                        else
                        {
                            di[name].ForeColor = System.Drawing.Color.Red;
                            di[name].Font.Bold = true;
                        }

                    }

                });

            }
        }

    }



}
