/*
 * A LinkButton that can add a confirmation prompt and a noBlockUI attribute during prerender.
 * After raising its command, it can also pass the page to WebControlHelper.ProjdiControls together
 * with SaveUserSettingOnPage. IdPrava is only stored here; nothing in this class reads it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Web.UI.Design;

namespace AlriDor.WebControls 
{
    /// <summary>
	/// TLinkButton
	/// </summary>
    public class TLinkButton : LinkButton
    {
        #region "Private"

        private int _idPrava;       // udává od jakého stupně práv je prvek použitelný
        private bool _applyUserSettingSave = false;
        private bool _progressBarDisable = false;
        private string _confirmText;

        #endregion

        #region "Public Properties"

        [System.ComponentModel.Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        [System.ComponentModel.DefaultValue(0)]
        [Category("Misc")]
        public int IdPrava
        {
            get { return _idPrava;}
            set { _idPrava = value;}
        }

        [System.ComponentModel.Description("Umožňuje zadání vlastnosti podle které se zapíná nebo vypíná ukládání uživatelského nastavení.")]
        [System.ComponentModel.DefaultValue(0)]
        [Category("Misc")]
        public bool ApplyUserSettingSave
        {
            get { return _applyUserSettingSave; }
            set { _applyUserSettingSave = value; }
        }

        [System.ComponentModel.Description("Umožňuje zadání textu, který se zobrazí při potvrzení mazání.")]
        [System.ComponentModel.DefaultValue("")]
        [Category("Misc")]
        public string ConfirmText
        {
            get { return _confirmText; }
            set { _confirmText = value; }
        }
        #endregion

        /// <summary>
        /// The base command event is raised first, so command handlers run before the page-wide
        /// save that happens when ApplyUserSettingSave is true.
        /// </summary>
        protected override void OnCommand(CommandEventArgs e)
        {
            base.OnCommand(e);
            if (ApplyUserSettingSave)
                WebControlHelper.ProjdiControls(Page, new object(), WebControlHelper.SaveUserSettingOnPage);
        }

        #region "Public Properties"

        [System.ComponentModel.Description("Umožňuje zadání vlastnosti podle které se zapíná nebo vypíná spouštění progressbaru.")]
        [System.ComponentModel.DefaultValue(false)]
        [Category("Misc")]
        public bool DisableProgressBar
        {
            get { return _progressBarDisable; }
            set { _progressBarDisable = value; }
        }
        #endregion

        /// <summary>
        /// This runs after load and event handling, so a ConfirmText or DisableProgressBar value
        /// set in those stages still takes effect.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!string.IsNullOrEmpty(ConfirmText))
            {
                // An existing client handler is kept and the confirm is appended: OnClientClick
                // doWork() with ConfirmText Delete? becomes doWork();return confirm('Delete?');,
                // so cancelling the dialog stops the postback.
                if (string.IsNullOrEmpty(OnClientClick))
                    OnClientClick = String.Format("return confirm('{0}');", ConfirmText);
                else OnClientClick = OnClientClick + String.Format(";return confirm('{0}');", ConfirmText);
            }
            // The attribute is added only when the property is true; when it is false nothing is
            // written, so no noBlockUI=false ever appears.
            if (DisableProgressBar)
            {
                Attributes.Add("noBlockUI", "true");
            }
        }
    }
}
