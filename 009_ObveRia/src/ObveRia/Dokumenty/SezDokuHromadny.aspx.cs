/*
 * A page that shows documents through the UC_DKP control. The constructor sets the permission id,
 * turns on automatic saving of settings and marks the page version as "2".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using ObveRia.Zdroje;

namespace ObveRia.Dokumenty
{
    public partial class SezDokuHromadny : TPageZam
    {
        public SezDokuHromadny()
        {
            IdPrava = 357;
            HelpURL = "";
            AutomatickyUlozitNastaveni = true;
            VerzeStranky = "2";

        }
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
        }
        /// <summary>
        /// Base settings load first, then the same event is forwarded so UC_DKP restores its own
        /// state.
        /// </summary>
        internal override void On_LoadSettings(object sender, PersistenceManagerLoadAllStateEventArgs e)
        {
            base.On_LoadSettings(sender, e);
            UC_DKP.LoadSettings(sender, e);
        }
    }
}
