/*
 * Extends the Telerik RadButton with a saved checked state, image background sizing, confirmation
 * texts and action notifications. For CheckBox and Radio toggle types, OnLoad restores Checked
 * from the user setting on the first request and OnCheckedChanged saves it, both only when
 * UseSaveSetting is on. OnLoad also sets CSS background-size when the button is smaller than its
 * image, and copies the confirm text into ConfirmSettings. Notifications go through the server on
 * AutoPostBack buttons and through a registered client script otherwise.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.Extensions;


namespace AlriDor.WebControls
{
    public class TRadButton : Telerik.Web.UI.RadButton, IUserSetting
    {
        private int _idPrava = 0;
        private string _confirmText = default(string);
        private string _confirmTitle = default(string);
        private string _notifikaceText = default(string);
        private Telerik.Web.UI.BinaryImageResizeMode _resizeMode = Telerik.Web.UI.BinaryImageResizeMode.None;
        private bool _useSaveSetting = default(bool);

        [Description("Funkční pouze pro ToggleType=\"CheckBox\". Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool UseSaveSetting
        {
            get { return _useSaveSetting; }
            set { _useSaveSetting = value; }
        }

        /// <summary>
        /// The stored string is read with Convert.ToBoolean, which accepts the "True"/"False"
        /// written by SaveUserSetting and throws on other text. An empty setting leaves Checked
        /// unchanged.
        /// </summary>
        public void LoadUserSetting()
        {
            if (ToggleType == Telerik.Web.UI.ButtonToggleType.CheckBox || ToggleType == Telerik.Web.UI.ButtonToggleType.Radio)
                if (UseSaveSetting)
                {
                    string setting = UserSetting.LoadUserSetting(this);
                    if (!string.IsNullOrEmpty(setting))
                    {
                        bool b = Convert.ToBoolean(setting);
                        this.Checked = b;
                    }
                }
        }

        /// <summary>
        /// This method does not check the toggle type; its callers here do.
        /// </summary>
        public void SaveUserSetting()
        {
            if (UseSaveSetting) UserSetting.SaveUserSetting(this, Checked.ToString());
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (ToggleType == Telerik.Web.UI.ButtonToggleType.CheckBox || ToggleType == Telerik.Web.UI.ButtonToggleType.Radio) SaveUserSetting();
        }

        [DefaultValue(typeof(Telerik.Web.UI.BinaryImageResizeMode), "None")]
        [Category("Behavior")]
        [Description("Specifies the resize mode that Image will use to resize the image. Default value is None, indicating no resizing will be performed.")]
        [NotifyParentProperty(true)]
        public Telerik.Web.UI.BinaryImageResizeMode ResizeMode
        {
            get
            {
                return this._resizeMode;
            }
            set
            {
                this._resizeMode = value;
            }
        }

        /// <summary>
        /// Reads the pixel size of the image file behind Image.ImageUrl, with the query part cut at
        /// "?". The size is cached in ViewState under the control ID plus a suffix, so later
        /// requests reuse it while view state is kept. Returns null when there is no image URL.
        /// </summary>
        private System.Drawing.Size? _backGroundSize { get {
                object _value = this.ViewState[this.ID + "_backGroundSize"];
                if (_value == null)
                {
                    if (this.Image != null)
                    {
                        if (!String.IsNullOrEmpty(this.Image.ImageUrl))
                        {
                            var path = System.Web.HttpContext.Current.Server.MapPath(this.Image.ImageUrl.CutFromRight("?"));
                            using (System.Drawing.Image img = System.Drawing.Image.FromFile(path))
                            {
                                _value = img.Size;
                            }
                            this.ViewState[this.ID + "_backGroundSize"] = _value;
                        }
                    }
                }
                return (_value != null) ? (System.Drawing.Size?)_value : null;
            } }

        [Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public int IdPrava
        {
            get { return _idPrava; }
            set { _idPrava = value; }
        }

        [Description("Umožňuje zadání textu, který se zobrazí při potvrzení stisknutí.")]
        [Category("Misc")]
        [DefaultValue("")]
        public string ConfirmText
        {
            get { return _confirmText; }
            // Texts pass through WebControlHelper.ZmenaTextu when set, so the getters return the
            // converted form.
            set { _confirmText = WebControlHelper.ZmenaTextu(value); }
        }

        [Description("Umožňuje zadání textu, který se zobrazí při potvrzení stisknutí.")]
        [Category("Misc")]
        [DefaultValue("")]
        public string ConfirmTitle
        {
            get { return _confirmTitle; }
            set { _confirmTitle = WebControlHelper.ZmenaTextu(value); }
        }

        [Description("Umožňuje zadání textu, který se zobrazí po stisknutí jako notifikace o provedené akci.")]
        [Category("Misc")]
        [DefaultValue("")]
        public string NotifikaceText
        {
            get { return _notifikaceText; }
            set { _notifikaceText = WebControlHelper.ZmenaTextu(value); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack)
                if (ToggleType == Telerik.Web.UI.ButtonToggleType.CheckBox || ToggleType == Telerik.Web.UI.ButtonToggleType.Radio)
                    LoadUserSetting();



            // The size check runs only for Crop or FitContainer with pixel width and height, so
            // the image file is not read otherwise. A 32x32 button with a 64x48 image gets
            // background-size cover under Crop and contain under FitContainer; a 100x100 button
            // gets neither.
            if (((_resizeMode == Telerik.Web.UI.BinaryImageResizeMode.Crop) ||
            (_resizeMode == Telerik.Web.UI.BinaryImageResizeMode.FitContainer)) && 
            _backGroundSize.HasValue && 
            Width.Type == UnitType.Pixel && 
            Height.Type == UnitType.Pixel )
            {
                if (Width.Value < _backGroundSize.Value.Width || Height.Value < _backGroundSize.Value.Height)
                {
                    switch (_resizeMode)
                    {
                        case Telerik.Web.UI.BinaryImageResizeMode.Crop:
                            this.Style.Add("background-size","cover");
                            break;
                        case Telerik.Web.UI.BinaryImageResizeMode.FitContainer:
                            this.Style.Add("background-size", "contain");
                            break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(ConfirmText))
            {
                // ConfirmTitle is copied only together with a non-empty ConfirmText.
                this.ConfirmSettings.ConfirmText = ConfirmText;
                this.ConfirmSettings.Title = ConfirmTitle;
            }

            if (!AutoPostBack)
            {
                if (!String.IsNullOrEmpty(NotifikaceText))
                {
                    // Replaces any OnClientLoad value so that a click calls the _notifikace
                    // function registered in OnPreRender.
                    OnClientLoad = "function(button, args){button.add_clicked(_notifikace)}";
                }
            }
        }

        protected override void OnClick(Telerik.Web.UI.ButtonClickEventArgs e)
        {
            base.OnClick(e);
            // With AutoPostBack, the notification is shown from the server after the click, and
            // only when page validation passed.
            if(AutoPostBack)
                if (!String.IsNullOrEmpty(NotifikaceText) && AutoPostBack && Page.IsValid)
                {
                    MessageBox.Notifikace(NotifikaceText, false);
                }
        }
        
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // For buttons without AutoPostBack, defines the global _notifikace function with
            // NotifikaceText inside single quotes. The key includes the control ID, and
            // registration is skipped when Page.ClientScript already has that key.
            if (!String.IsNullOrEmpty(NotifikaceText))
            {
                string n_klic = "RNotif" + this.ID;
                string provest = string.Empty;
                if (!AutoPostBack)
                {
                    if (!Page.ClientScript.IsClientScriptBlockRegistered(n_klic))
                    {
                        provest = "function _notifikace(sender, args){KSMaster.NotifikaceInfo('" + NotifikaceText + "');}";
                        ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), n_klic, provest, true);
                    }
                }

            }
        }

        
    }
}
