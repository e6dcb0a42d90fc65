/*
 * Shows one survey in a RadWindow and stores the user's choices. LoadDotaznik reads the survey's
 * JSON, keeps it in ViewState and binds its questions, each with a radio list of answer names. On
 * send, the JSON is parsed again, and each question keeps only the answer whose name was chosen,
 * stamped with the current time. The result goes to Dotaznik.SaveOdpovedi under IdAnke, which
 * LoadDotaznik does not set, so the caller sets it. Opened1 keeps the window's open state in a
 * hidden field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using AlriDor.Dotazniky;
using Newtonsoft.Json;

/// <summary>
/// One survey in a window: its questions (the survey's JSON, Odpovedi) with their answers to choose; sending keeps
/// the chosen answer of each question and stores them as the user's answers (Dotaznik.SaveOdpovedi).
/// </summary>
public partial class Dotazniky_AnketaZobrazeni : System.Web.UI.UserControl
{
    /// <summary>The user may edit surveys.</summary>
    public bool Editacni
    {
        get { return ViewState["editacni"] is bool b && b; }
        set { ViewState["editacni"] = value; }
    }

    /// <summary>The survey shown.</summary>
    public int IdAnke
    {
        get { return ViewState["idAnke"] is int i ? i : 0; }
        set { ViewState["idAnke"] = value; }
    }

    /// <summary>The window is open; kept in a hidden field across postbacks.</summary>
    public bool Opened1
    {
        // Compared in lower case because bool.ToString writes "True"; an empty field reads as
        // closed.
        get { return HF_opened1.Value.ToLower() == "true"; }
        set { HF_opened1.Value = value.ToString(); }
    }

    private string Json
    {
        // Null until LoadDotaznik runs; sending parses this text again, not the bound controls'
        // data.
        get { return (string)ViewState["json"]; }
        set { ViewState["json"] = value; }
    }

    public void ShowWindow()
    {
        Opened1 = true;
        // VisibleOnPageLoad makes the window render open on this and later responses until
        // CloseWindow clears it.
        RW_anketa.VisibleOnPageLoad = true;
    }

    public void CloseWindow()
    {
        Opened1 = false;
        RW_anketa.VisibleOnPageLoad = false;
    }

    public void LoadDotaznik(int id)
    {
        Dotaznik dotaznik = Dotaznik.GetBulletins(id, null, null, null).FirstOrDefault();
        Json = dotaznik?.LoadJson();
        // An unknown id or a survey with no JSON leaves anketa null, so the repeater binds an
        // empty list.
        Odpovedi anketa = string.IsNullOrEmpty(Json) ? null : JsonFixer.DeserializeWithFix(Json);
        L_nadpis.Text = dotaznik?.nadpis;
        R_otazky.DataSource = anketa?.otazky ?? new List<otazky>();
        R_otazky.DataBind();
    }

    protected void R_otazky_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.DataItem is otazky otazka)
        {
            ((Label)e.Item.FindControl("L_otazka")).Text = otazka.nazev;
            var volby = (RadioButtonList)e.Item.FindControl("RBL_odpovedi");
            // The radio values are the answer names, which is how the send step finds the chosen
            // answer.
            volby.DataSource = (otazka.odpovedi ?? new List<odpovedi>()).Select(o => o.nazev).ToList();
            volby.DataBind();
        }
    }

    protected void B_odeslat_Click(object sender, EventArgs e)
    {
        // With no survey loaded there is nothing to send, and the window stays as it is.
        if (string.IsNullOrEmpty(Json))
            return;
        Odpovedi anketa = JsonFixer.DeserializeWithFix(Json);
        // Questions and repeater items are paired by index, stopping at the shorter count, so both
        // must come from the same JSON in the same order.
        for (int i = 0; i < anketa.otazky.Count && i < R_otazky.Items.Count; i++)
        {
            string zvolena = ((RadioButtonList)R_otazky.Items[i].FindControl("RBL_odpovedi")).SelectedValue;
            // A question with nothing chosen ends with an empty answer list; two answers sharing
            // the chosen name both stay.
            anketa.otazky[i].odpovedi = (anketa.otazky[i].odpovedi ?? new List<odpovedi>()).Where(o => o.nazev == zvolena).ToList();
            anketa.otazky[i].datum = DateTime.Now;
        }
        // Only anonymni equal to "true" after trimming counts, e.g. " true " does, "True" does
        // not.
        Dotaznik.SaveOdpovedi(JsonConvert.SerializeObject(anketa), IdAnke, (anketa.anonymni ?? "").Trim() == "true");
        CloseWindow();
    }
}
