/*
 * Hosts one of several tax-declaration sub-controls in the placeholder ph_subctrl and passes
 * loading, saving and events through to it. ChangeSubCtrlType turns a subtype code and a year into
 * an .ascx path kept in ViewState. LoadSubControl rebuilds the control from that path on every
 * Page_Load so it survives postbacks. Nacist picks the control for the request's year and loads
 * it, and ChangeSubCtrlAndCopyData swaps controls while carrying field values across by data-table
 * column name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using AlriDor;
using AlriDor.WebControls;
using AlriDor.Pozadavky;

namespace ObveRia.Controls
{
    public partial class ZadostOdanprohl : UserControlPozadavek
    {
        public override string Typ { get { return "danprohl"; } }

        /// <summary>
        /// Path of the sub-control to build, kept in ViewState so the same control is recreated on
        /// postback; while it is empty, LoadSubControl adds nothing and SubCtrl stays null.
        /// </summary>
        protected string UserControlPostBack
        {
            get
            {
                if (ViewState["UCP_subctr"] != null)
                    return (string)ViewState["UCP_subctr"];
                else
                    return "";
            }
            set { ViewState["UCP_subctr"] = value; }
        }

        protected FormViewMode CurrentMode
        {
            get
            {
                // Falls back to ReadOnly when no mode has been stored yet.
                return (ViewState["curmode"] != null) ? (FormViewMode)ViewState["curmode"] : FormViewMode.ReadOnly;
            }
            set { ViewState["curmode"] = value; }
        }

        public override void ChangeMode(FormViewMode mode)
        {
            CurrentMode = mode;
        }

        /// <summary>
        /// A missing subtype becomes "KS" only for a new request (PozId 0) when either check
        /// passes, otherwise "MF". "KS" always uses suffix 2021; other subtypes use 2024 from year
        /// 2024 on and 2018 before. For example, null, 2023 and an existing request give
        /// "~/Controls/DanProhl_MF_2018.ascx". Without a year the stored path is left unchanged.
        /// </summary>
        private void ChangeSubCtrlType(string subtyp, int? rok)
        {
            if (string.IsNullOrEmpty(subtyp))
            {
                if ((Zakaznik.IsCurrent("BRAMEZO") || Globals.RAActive("DANOVKA_2")) && PozId == 0)
                {
                    subtyp = "KS";
                }
                else
                    subtyp = "MF";
            }
            if (!string.IsNullOrEmpty(subtyp) && rok.HasValue)
            {
                string rc;
                if (subtyp == "KS")
                    rc = "2021";   //1.1.2021 - od roku 2020 jiny system hlášení: OstatniHlaseni
                else
                    rc = (rok >= 2024) ? "2024" : "2018"; //1.1.2024 - jina verze priloh pro postup verejnych prijmu + odpocet zahr. poplatku 

                UserControlPostBack = "~/Controls/DanProhl_" + subtyp + "_" + rc + ".ascx";
            }
        }

        /// <summary>
        /// The placeholder is cleared so it holds exactly one child, which SubCtrl reads as
        /// Controls[0]. The fixed ID "subctrl" keeps child IDs the same across postbacks. Handlers
        /// are attached on every load because they are not kept between requests.
        /// </summary>
        private UserControlPozadavek LoadSubControl()
        {
            if (!string.IsNullOrEmpty(UserControlPostBack))
            {
                UserControlPozadavek sctrl = null;
                sctrl = (UserControlPozadavek)base.LoadControl(UserControlPostBack);

                sctrl.ID = "subctrl";
                sctrl.Page = this.Page;
                ph_subctrl.Controls.Clear();
                ph_subctrl.Controls.Add(sctrl);
                if (sctrl != null)
                {
                    sctrl.ItemInserted += new EventHandler(ctrl_ItemInserted);
                    sctrl.ButtonClicked += new EventHandler(ctrl_ButtonClicked);
                }
                return sctrl;
            }
            else
                return null;
        }

        /// <summary>
        /// Takes over the PozId of the record the sub-control just inserted, so later loads refer
        /// to it.
        /// </summary>
        void ctrl_ItemInserted(object sender, EventArgs e)
        {
            PozId = SubCtrl.PozId;
        }

        /// <summary>
        /// Reacts only to the RB_k_podpisu button on a valid page. It switches to the "MF" control
        /// for the year in H_obd_rok. int.Parse throws if that field is not a number.
        /// </summary>
        void ctrl_ButtonClicked(object sender, EventArgs e)
        {
            if (((Control)sender).ID == "RB_k_podpisu")
            {
                if (Page.IsValid)
                {
                    ChangeSubCtrlAndCopyData("MF", int.Parse(WebControlHelper.SubCtrlGetValueString(SubCtrl, "H_obd_rok")));
                }
            }
        }

        /// <summary>
        /// The first pass reads every column's value from the current control before LoadSubControl
        /// discards it. Columns without a field are marked "IGNORE". The exception is
        /// H_vyz_jin_popl_ne, which is derived from H_vyz_jin_popl: "-" gives "X" and anything else
        /// gives "".
        /// </summary>
        private void ChangeSubCtrlAndCopyData(string subtyp, int rok)
        {
            var recs = new Dictionary<string, string>();
            foreach (DataColumn dc in Pozadavekdanprohl.GetDataTable().Columns)
            {
                if (WebControlHelper.FindControl(SubCtrl, dc.ColumnName) == null)
                {
                    if (dc.ColumnName == "H_vyz_jin_popl_ne")  //nenalezeno stare pole pro odpocet
                    {
                        if (WebControlHelper.SubCtrlGetValueString(SubCtrl, "H_vyz_jin_popl") == "-")
                            recs[dc.ColumnName] = "X";  //Ne
                        else
                            recs[dc.ColumnName] = "";   //Ano - odecitame
                    }
                    else
                        recs[dc.ColumnName] = "IGNORE";
                }
                else
                    recs[dc.ColumnName] = WebControlHelper.SubCtrlGetValueString(SubCtrl, dc.ColumnName, true, dc.ColumnName, "");
            }
            ChangeSubCtrlType(subtyp, rok);
            LoadSubControl();
            // Loading comes before the copy-back so the carried values overwrite the freshly
            // loaded ones.
            SubCtrl.Nacist();
            foreach (DataColumn dc in Pozadavekdanprohl.GetDataTable().Columns)
            {
                // Values are written only into fields the new control actually has.
                if (recs[dc.ColumnName] != "IGNORE")
                    if (WebControlHelper.FindControl(SubCtrl, dc.ColumnName) != null)
                         WebControlHelper.SubCtrlSetValue(SubCtrl, dc.ColumnName, recs[dc.ColumnName]);
            }
        }

        public void OnRokChange(string subtyp, int rok)
        {
            ChangeSubCtrlAndCopyData(subtyp, rok);
        }
        
        /// <summary>
        /// Recreating the sub-control early lets its postback data and events be restored.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            LoadSubControl();
        }

        public override void CommandRouter(object sender, CommandEventArgs e, ref bool is_valid)
        {
            // Only "Save" is handled. While the KS control is shown, saving is refused through
            // val_podepsano and the user has to sign first, which swaps in the MF control.
            if (e.CommandName.ToString() == "Save")
            {
                if (SubCtrl is DanProhl_KS_2021)
                {
                    val_podepsano.ErrorMessage = "Nelze uložit, nejprve přejděte k podepsání přes tlačítko PODEPSAT!";
                    val_podepsano.IsValid = false;
                    is_valid = false;
                }
                else
                    SubCtrl.CommandRouter(sender, e, ref is_valid);
            }
        }

        protected UserControlPozadavek SubCtrl {
            get {
                if (ph_subctrl.Controls == null || ph_subctrl.Controls.Count == 0)
                    return null;
                return (UserControlPozadavek) ph_subctrl.Controls[0];
            }
        }

        /// <summary>
        /// The year comes from the stored request, or is the current year for a new one. A null
        /// subtype applies the default rule in ChangeSubCtrlType. PozId and WF are passed on before
        /// the sub-control loads.
        /// </summary>
        public override void Nacist()
        {
            int rok;
            if (PozId > 0)
                rok = Pozadavekdanprohl.Rok(PozId);
            else
                rok = DateTime.Today.Year; //pri zprav. radu sem pridi pozId = 0 ale RV je vypocten driv ... pri danove karte pracuji s vlastni DC


            ChangeSubCtrlType(null, rok);
            UserControlPozadavek sctrl = LoadSubControl();
            if (sctrl != null)
            {
                sctrl.PozId = this.PozId;
                sctrl.WF = this.WF;
                sctrl.Nacist();
            }
        }

        /// <summary>
        /// Checked only for "zmenyon" and only when H_obd_rok can be read. The cutoff is 1 February
        /// of the following year (rv + 1, month 2, day 1). Once Globals.AktObdobi is past it, the
        /// change is rejected.
        /// </summary>
        public override void ZmenaStavu_ServerValidate(CustomValidator validator, ServerValidateEventArgs e)
        {
            int? rv = WebControlHelper.SubCtrlGetValueNumber(SubCtrl, "H_obd_rok");
            if (rv != null)
            {
                if ("zmenyon".Equals(e.Value))
                {
                    var chango = new DateTime(rv.Value + 1, 2, 1);
                    if (Globals.AktObdobi > chango)
                    {
                        e.IsValid = false;
                        validator.Text = "[%Prohlášení za minulé roky již nelze měnit%]";
                    }
                }
            }
        }
    }
}
