/*
 * A check box list that reads and writes its selection as one comma-separated string of item
 * values. When UseSaveSetting is on, it also stores each item's checked state per page through
 * UserSetting. Saved states are loaded on the first request and written back after every selection
 * change. The last value assigned to SelectedValues is kept and applied again after data binding,
 * so the selection survives items being rebuilt.
 */
namespace AlriDor.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.SessionState;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using Obecne;

    /// <summary>
    /// Překrytí standardního objektu pro zpřístupnění hodnoty SelectedValues.
    /// SelectedValues - vrací hodnoty oddělené čárkami
    /// </summary>
    public class TCheckBoxList : CheckBoxList, IUserSetting
    {
        private bool _useSaveSetting;

        [Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool UseSaveSetting
        {
            get
            {
                return _useSaveSetting;
            }
            set
            {
                _useSaveSetting = value;
            }
        }

        public void LoadUserSetting()
        {
            if (UseSaveSetting)
            {
                foreach (ListItem lii in Items)
                {
                    // The key is the page's ToString text plus ID_value; for ID "cbl" and item
                    // value "5" the item part is "cbl_5".
                    string ss = UserSetting.LoadUserSetting(Page.ToString(), this.ID + "_" + lii.Value);

                    // A missing or empty setting leaves the item as it is. Otherwise the text must
                    // parse as a boolean for Convert.ToBoolean to succeed.
                    if (!String.IsNullOrEmpty(ss))
                    {
                        bool b = Convert.ToBoolean(ss);
                        lii.Selected = b;
                    }
                }
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            // Saves the state of every item, not only the one that changed.
            SaveUserSetting();
        }

        public void SaveUserSetting()
        {
            if (UseSaveSetting)
                foreach (ListItem lii in Items)
                    UserSetting.SaveUserSetting(Page.ToString(), this.ID + "_" + lii.Value, lii.Selected.ToString());
        }

        /// <summary>
        /// Vrací hodnoty oddělené čárkami
        /// </summary>
        /// <returns></returns>
        [Bindable(true, BindingDirection.TwoWay)]
        public string SelectedValues
        {
            get
            {
                // With no items yet, the last value assigned is returned, so a value set before
                // binding can be read back unchanged.
                if (this.Items.Count == 0)
                    return _selectedValues;

                // For checked items A and C out of A, B and C, the result is "A,C".
                String sr = "";
                foreach (ListItem li in Items)
                {
                    if (li.Selected)
                    {
                        if (sr.Length > 0)
                            sr += ",";
                        sr += li.Value;
                    }
                }
                return sr;
            }
            set
            {
                _selectedValues = value;
                foreach (ListItem li in Items)
                {
                    // Commas around both sides force whole-value matches. For "1,12", item "2"
                    // looks for ",2," in ",1,12," and is not selected, while item "12" is.
                    li.Selected = ("," + value + ",").Contains("," + li.Value + ",");
                }
            }
        }

        /// <summary>
        /// Zajistí po načtení dat nezměněnou selekci.
        /// </summary>
        /// <param name="dataSource"></param>
        protected override void PerformDataBinding(System.Collections.IEnumerable dataSource)
        {
            base.PerformDataBinding(dataSource);

            foreach (ListItem li in Items)
            {
                // Binding replaces the items, so the stored selection is applied again to the new
                // ones.
                li.Selected = ("," + _selectedValues + ",").Contains("," + li.Value + ",");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only on the first request; on postbacks the posted check states stay as they are.
            if (!Page.IsPostBack)
                LoadUserSetting();
        }

        private string _selectedValues = "";
    }
}
