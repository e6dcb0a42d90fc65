/*
 * Extends DropDownList with a per-user remembered selection through UserSetting when
 * UseSaveSetting is true. The selection is restored on the first non-postback load, and only if
 * the stored value matches an existing item; SaveUserSetting stores the current SelectedValue. If
 * data binding fails with ArgumentOutOfRangeException, an item is inserted at index 0 and the
 * selection is cleared; other exceptions propagate.
 */
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class TDropDown : DropDownList, IUserSetting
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
                bool _yes = false;
                // Assigning a SelectedValue that is absent from Items throws
                // ArgumentOutOfRangeException, so the stored value is applied only after it is
                // found; with an empty Items list nothing is applied.
                foreach (ListItem item in this.Items)
                {
                    if (item.Value == before)
                    {
                        _yes = true;
                        break;
                    }
                }
                if (_yes)
                    this.SelectedValue = before;
            }
        }
        public void SaveUserSetting()
        {
            if (UseSaveSetting)
                UserSetting.SaveUserSetting(this, this.SelectedValue);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            if (!this.Page.IsPostBack) { LoadUserSetting(); }
        }

        protected override void PerformDataBinding(System.Collections.IEnumerable dataSource)
        {
            try
            {
                base.PerformDataBinding(dataSource);
            }
            catch (Exception exc)
            {
                // This is the exception binding raises when a preset selected value is missing
                // from the bound items.
                if (exc is ArgumentOutOfRangeException)
                {
                    string item = null;
                    Items.Insert(0, item);
                    SelectedValue = null;
                    SelectedIndex = -1;
                }
                else
                    throw exc;
            }
        }
    }
}
