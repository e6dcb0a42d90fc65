/*
 * A Telerik RadCheckBox that can remember its checked state per user through UserSetting. The
 * constructor subscribes to its own Load and CheckedChanged events. Load restores Checked on the
 * first request only, and each change saves it; both happen only when UseSaveSetting is on.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using AlriDor.Obecne;

namespace AlriDor.WebControls
{
    public class TRadCheckBox : Telerik.Web.UI.RadCheckBox, IUserSetting
    {
        private int _idPrava = 0;

        public TRadCheckBox()
        {
            this.Load += TRadCheckBox_LoadUserSettingOnLoad;
            this.CheckedChanged += TRadCheckBox_SaveUserSettingOnCheckedChanged;
        }

        [Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public int IdPrava { get { return _idPrava; } set { _idPrava = value; } }

        [Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool UseSaveSetting { get; set; }

        public void LoadUserSetting() {
            if (UseSaveSetting)
            {
                string setting = UserSetting.LoadUserSetting(this);
                if (!string.IsNullOrEmpty(setting))
                {
                    // Accepts the "True"/"False" text written by SaveUserSetting; other text
                    // throws FormatException. An empty setting leaves Checked as it is.
                    bool b = Convert.ToBoolean(setting);
                    this.Checked = b;
                }
            }
        }

        public void SaveUserSetting() {
            if (UseSaveSetting)
                UserSetting.SaveUserSetting(this, this.Checked.ToString());
        }
       
        private void TRadCheckBox_LoadUserSettingOnLoad(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
                LoadUserSetting();
        }

        private void TRadCheckBox_SaveUserSettingOnCheckedChanged(object sender, EventArgs e)
        {
            SaveUserSetting();
        }
    }
}
