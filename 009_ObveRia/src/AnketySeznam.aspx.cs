/*
 * Lists surveys and, for a chosen one, opens either a view window or an evaluation window with a
 * results grid and one pie chart per distinct question. Page_Load passes the edit right to both
 * child controls and closes any window left open by the previous request, so a window shows only
 * in the postback that opened it. The list's selection events go either to the view control or to
 * LoadDotaznikVyhodnoceny. That method saves the survey id in a hidden field, which the grid's
 * NeedDataSource reads back on later rebinds. HF_opened holds the open state of the evaluation
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.Obecne;
using System.IO.Compression;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Dotazniky;
using System.Data;

public partial class Dotazniky_AnketySeznam : TPageZam
{
    public Dotazniky_AnketySeznam()
    {
        IdPrava = 366;
    }
    #region Reports
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        // Edit permission is a separate action right from the one set in IdPrava, and both child
        // controls get the same flag.
        bool edit = AlriDor.Prava.PravaAkce.PristupPovolen(368);

        AnketaList.Editacni = edit;
        AnketaZobrazeni.Editacni = edit;

        // Both windows are closed on every load. The event handlers run after Page_Load and reopen
        // a window only when a survey is selected, so a window does not reappear on an unrelated
        // postback.
        if (this.AnketaZobrazeni.Opened1)
        {
            AnketaZobrazeni.CloseWindow();
        }

        if (this.Opened)
        {
            this.CloseWindow();
        }
        if (!IsPostBack)
        {
        }
    }

    protected void KSBL_DotaznikSelected(object sender, AlriDor.Dotazniky.DotaznikEventArgs e)
    {
        // A selection without an id does nothing.
        if (e.SelectedId.HasValue)
        {
            this.AnketaZobrazeni.IdAnke = e.SelectedId.Value;
            this.AnketaZobrazeni.LoadDotaznik(e.SelectedId.Value);
            this.AnketaZobrazeni.ShowWindow();
        }
    }

    protected void KSBL_DotaznikSelectedZobraz(object sender, AlriDor.Dotazniky.DotaznikEventArgs e)
    {
        if (e.SelectedId.HasValue)
        {
            // The view window is closed first, so only the evaluation window ends up shown.
            this.AnketaZobrazeni.CloseWindow();
            this.LoadDotaznikVyhodnoceny(e.SelectedId.Value);
        }
    }


    public bool Opened
    {
        // Any value other than "true" (case-insensitive) reads as closed, including an empty
        // field. bool.ToString writes "True", which the lowercase comparison accepts.
        get { return this.HF_opened.Value.ToLower() == "true"; }
        set { this.HF_opened.Value = value.ToString(); }
    }

    public void ShowWindow()
    {
        this.Opened = true;
        // VisibleOnPageLoad decides whether Editor1 is shown when this response renders.
        this.Editor1.VisibleOnPageLoad = true;
    }

    public void CloseWindow()
    {
        this.Opened = false;
        this.Editor1.VisibleOnPageLoad = false;
    }

    #region Vykresleni Grafu

    /// <summary>
    /// Reads all result rows for the survey and binds the distinct question texts to the repeater.
    /// Then, for each question index, it fills the matching repeater item's pie chart with answer
    /// counts, and finally opens the window. With no result rows it does nothing.
    /// </summary>
    public void LoadDotaznikVyhodnoceny(int id)
    {
        // Kept so TRG_sezZamVysledky_NeedDataSource can reload the same survey when the grid
        // rebinds.
        HF_idAnkety.Value = id.ToString();

        DataTable tb = DotaznikExtensions.SeznamOsobVysledky(id);

        if (tb.Rows.Count == 0)
        {
        }
        else
        {
            // The first row alone decides whether respondent names are present, which controls
            // whether the name-related grid columns are shown.
            DataRow dr = tb.Rows[0];

            // The question count comes from session state. It must already be set, because
            // unboxing a missing value to int throws.
            int pocetOtazek = (int)AlriDor.Obecne.SessionInfo.GetVariable("DotaznikPocetOtazek");

            List<string> otazkyVypis = new List<string>();

            foreach (DataRow item in tb.Rows)
            {
                // Pilcrow characters in the stored text become line breaks. The row is changed in
                // place, so the grid later bound to tb shows the same text.
                item["otazka_text"] = item["otazka_text"].ToString().Trim().Replace("¶", "\n");
                otazkyVypis.Add(item["otazka_text"].ToString().Trim());
            }

            //Poèet otázek
            var tex = otazkyVypis.GroupBy(x => x).Select(g => new { g, count = g.Count() })
                                  .Select(a => new { Value = a.g.Key, Count = a.count });

            // tex holds the distinct question texts in order of first appearance, since GroupBy
            // keeps that order. For example, 3 questions answered by 5 people give 15 rows but
            // only 3 repeater items.
            DataTable tb_text = new DataTable();
            tb_text.Columns.Add("otazka_text", typeof(string));

            foreach (var item in tex)
            {
                DataRow t = tb_text.NewRow();
                t[0] = item.Value;
                tb_text.Rows.Add(t);
            }

            R_odpovedi.DataSource = tb_text;
            R_odpovedi.DataBind();

            // pom walks the repeater items and advances only for question indices that returned
            // rows, so skipped indices leave no gaps among the charts.
            int pom = 0;
            for (int i = 0; i < pocetOtazek; i++)
            {
                List<string> odpovedi = new List<string>();

                // Indices run from 0 to pocetOtazek - 1 and are matched as strings against the
                // otazka column.
                DataRow[] result = tb.Select("otazka = '" + i.ToString() + "'");

                try
                {
                    // First throws when no row matches. The empty catch then skips this index
                    // without advancing pom.
                    var prvniz = result.First();

                    // This setup depends only on dr, so every pass sets the same state. With names
                    // present, columns 0–6 and 8 are shown; otherwise they are hidden. Column 7
                    // and tab 1 are treated the same in both cases.
                    if (!string.IsNullOrEmpty(dr["jmeno"].ToString()))
                    {
                        TRG_sezZamVysledky.MasterTableView.Columns[0].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[1].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[2].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[3].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[4].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[5].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[6].Visible = true;
                        TRG_sezZamVysledky.MasterTableView.Columns[8].Visible = true;

                        RTS_odpovediVyhodnoceni.Tabs[1].Visible = true;
                        this.TRG_sezZamVysledky.DataSource = tb;
                        this.TRG_sezZamVysledky.Rebind();
                        TRG_sezZamVysledky.Visible = true;
                    }
                    else
                    {
                        TRG_sezZamVysledky.MasterTableView.Columns[0].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[1].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[2].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[3].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[4].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[5].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[6].Visible = false;
                        TRG_sezZamVysledky.MasterTableView.Columns[8].Visible = false;

                        RTS_odpovediVyhodnoceni.Tabs[1].Visible = true;
                        this.TRG_sezZamVysledky.DataSource = tb;
                        this.TRG_sezZamVysledky.Rebind();
                        TRG_sezZamVysledky.Visible = true;
                    }

                    foreach (DataRow item in result)
                    {
                        odpovedi.Add(item["odpoved"].ToString());
                    }

                    // Counts each answer and orders the most frequent first. For example, answers
                    // A, B, A give (A, 2) then (B, 1).
                    var nazvy = odpovedi.GroupBy(x => x).Select(g => new { g, count = g.Count() })
                                .OrderByDescending(a => a.count).Select(a => new { Value = a.g.Key, Count = a.count });

                    //Naplnìní tabulky
                    DataTable tb_nazvy = new DataTable();
                    tb_nazvy.Columns.Add("nazev", typeof(string));
                    tb_nazvy.Columns.Add("hodnota", typeof(int));

                    foreach (var item in nazvy)
                    {
                        DataRow t = tb_nazvy.NewRow();
                        t[0] = item.Value;
                        t[1] = item.Count;
                        tb_nazvy.Rows.Add(t);
                    }

                    // The repeater item at pom was created from the matching distinct question
                    // text.
                    RepeaterItem cnt = R_odpovedi.Items[pom];
                    RadHtmlChart pie = cnt.FindControl("PieChart1") as RadHtmlChart;
                    pie.DataSource = tb_nazvy;

                    pom++;
                }
                catch (Exception)
                {
                }
            }
            // Reached only when result rows exist.
            this.ShowWindow();
        }
    }
    #endregion

    protected void TRG_sezZamVysledky_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        // An empty or non-numeric HF_idAnkety ends the handler with no data source. An id of 0
        // also leaves the data source unset.
        int? id;
        try
        {
            id = Convert.ToInt32(HF_idAnkety.Value);
        }
        catch
        {
            return;
        }

        if ((id == 0) || (id == null)) { }
        else
        {
            DataTable tb = DotaznikExtensions.SeznamOsobVysledky((int)id);

            this.TRG_sezZamVysledky.DataSource = tb;
        }
    }

    protected void Editor1_Unload(object sender, EventArgs e)
    {
        this.CloseWindow();
    }

    #endregion
}
