/*
 * A page built on the UC_DKP control. The constructor sets the permission id, automatic saving of
 * settings and page version "2".
 */
using System;
using AlriDor.Data;
using AlriDor.WebControls;
using Telerik.Web.UI;
using ObveRia.Zdroje;

namespace ObveRia.Dokumenty
{
    public partial class SezDokuPodp : TPageZam
    {
        public SezDokuPodp()
        {
            IdPrava = 356;
            AutomatickyUlozitNastaveni = true;
            VerzeStranky = "2";
        }
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
        }
        /// <summary>
        /// After the base restores page settings, UC_DKP receives the same event to restore its
        /// own.
        /// </summary>
        internal override void On_LoadSettings(object sender, PersistenceManagerLoadAllStateEventArgs e)
        {
            base.On_LoadSettings(sender, e);
            UC_DKP.LoadSettings(sender, e);
        }
    }
}
