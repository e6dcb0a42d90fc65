/*
 * Adds per-user persistence of the checked state to a CheckBox through UserSetting, active only
 * when UseSaveSetting is true. The stored value is applied on the first, non-postback load, and
 * the new state is saved every time a postback changes it.
 */
using AlriDor.Obecne;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class TCheckBox : CheckBox, IUserSetting
    {
        bool _useSaveSetting;

        [Category("Misc"), DefaultValue(false),
        Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        public bool UseSaveSetting { get => _useSaveSetting; set => _useSaveSetting = value; }

        public void LoadUserSetting()
        {
            if (UseSaveSetting)
            {
                string before = UserSetting.LoadUserSetting(this);
                if (!string.IsNullOrEmpty(before))
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case, ignoring
                    // surrounding spaces, so any other stored text throws FormatException here.
                    bool ch = Convert.ToBoolean(before);
                    this.Checked = ch;
                }
            }
        }
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            SaveUserSetting();
        }
        public void SaveUserSetting()
        {
            if(UseSaveSetting)
                UserSetting.SaveUserSetting(this, this.Checked.ToString());
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The stored value is restored only on the first request, so it never overwrites a
            // posted state.
            if (!this.Page.IsPostBack) { LoadUserSetting(); }
        }
    }
}
