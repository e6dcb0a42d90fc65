/*
 * An image button that can save the page's user settings after a command and can ask for
 * client-side confirmation before posting back. IdPrava is only stored here.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace AlriDor.WebControls
{
    public class TImageButton : ImageButton
    {
        private int _idPrava = 0;
        private bool _applyUserSettingSave = false;
        private string _confirmText = default(string);

        [Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public int IdPrava
        {
            get { return _idPrava; }
            set { _idPrava = value; }
        }

        [Description("Umožňuje zadání vlastnosti podle které se zapíná nebo vypíná ukládání uživatelského nastavení.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public bool ApplyUserSettingSave
        {
            get { return _applyUserSettingSave; }
            set { _applyUserSettingSave = value; }
        }

        [Description("Umožňuje zadání textu, který se zobrazí při potvrzení mazání.")]
        [Category("Misc")]
        [DefaultValue("")]
        public string ConfirmText
        {
            get { return _confirmText; }
            set { _confirmText = value; }
        }


        protected override void OnCommand(CommandEventArgs e)
        {
            base.OnCommand(e);
            // Runs after the base has raised Command. It passes the page and
            // WebControlHelper.SaveUserSettingOnPage to WebControlHelper.ProjdiControls.
            if (ApplyUserSettingSave) WebControlHelper.ProjdiControls(Page, new object(), WebControlHelper.SaveUserSettingOnPage);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (!string.IsNullOrEmpty(ConfirmText))
            {
                // The text passes through WebControlHelper.ZmenaTextu before it goes inside single
                // quotes in the script. An existing handler is kept in front, so OnClientClick
                // "check()" becomes "check();return confirm('text');" and the confirm runs after
                // it.
                string tesxtConf = WebControlHelper.ZmenaTextu(ConfirmText);
                if (string.IsNullOrEmpty(OnClientClick))
                    OnClientClick = "return confirm('" + tesxtConf + "');";
                else
                    OnClientClick = OnClientClick + ";return confirm('" + tesxtConf + "');";
            }
        }
    }

}
