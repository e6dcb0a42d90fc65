/*
 * A Telerik RadComboBox that remembers its selected value per user and tolerates a selected value
 * missing from bound data. OnLoad restores the value on the first request and
 * OnSelectedIndexChanged saves it. PerformDataBinding turns an out-of-range selection into an
 * inserted first item instead of an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using AlriDor.Obecne;

namespace AlriDor.WebControls
{
    public class TRadComboBox : Telerik.Web.UI.RadComboBox, IUserSetting
    {
        private bool _useSaveSetting;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack)
                LoadUserSetting();
        }

        [Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool UseSaveSetting
        {
            get { return _useSaveSetting; }
            set { _useSaveSetting = value; }
        }

        public void LoadUserSetting()
        {
            if (UseSaveSetting)
            {
                string setting = UserSetting.LoadUserSetting(this);
                if (!string.IsNullOrEmpty(setting))
                {
                    this.SelectedValue = setting;
                }
            }
        }

        public void SaveUserSetting()
        {
            if (UseSaveSetting)
            {
                string s = string.Empty;
                // A null selection is saved as an empty string, which LoadUserSetting skips, so
                // nothing is restored.
                if (this.SelectedValue != null) s = SelectedValue;
                UserSetting.SaveUserSetting(this, s);

            }
        }

        protected override void OnSelectedIndexChanged()
        {
            base.OnSelectedIndexChanged();
            if (UseSaveSetting) SaveUserSetting();
        }

        protected override void PerformDataBinding(System.Collections.IEnumerable dataSource)
        {
           
            try
            {
                 
                base.PerformDataBinding(dataSource);
            }
            catch (Exception ex) //Přidáno pro ulehčení migrace na RAD Combo
            {
                // Only an ArgumentOutOfRangeException from the base binding is handled; any other
                // exception is rethrown.
                if (ex is ArgumentOutOfRangeException)
                {
                    if (this.AllowCustomText)
                    {
                        // With custom text allowed, the current SelectedValue becomes a new first
                        // item and is selected. A value "X" that is not in the data yields item
                        // "X" at index 0.
                        this.Items.Insert(0, new Telerik.Web.UI.RadComboBoxItem(this.SelectedValue));
                        this.SelectedIndex = 0;
                    }
                    else
                    {
                        // Otherwise an item with null text is inserted at index 0 and the
                        // selection is cleared, leaving index -1.
                        string itemText = null; //Tady je potřeba přetypování
                        this.Items.Insert(0, new Telerik.Web.UI.RadComboBoxItem(itemText));
                        
                        this.SelectedValue = null;
                        this.SelectedIndex = -1;
                    }
                }
                else 
                {
                    throw ex;
                }
            }
            
        }
    }
}
