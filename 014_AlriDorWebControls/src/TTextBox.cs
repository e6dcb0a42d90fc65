/*
 * A TextBox that can restore its text from a stored user setting on the first request and save it
 * back later. By default it also blocks the Enter key, so a keypress cannot submit the form.
 * OnLoad loads the setting when the page is not a postback. OnPreRender calls RegisterScripts,
 * which emits a shared script once per page and wires it into OnKeyPress. SaveUserSetting writes
 * Text through UserSetting when UseSaveSetting is set.
 */
using System;
using System.ComponentModel;
using Telerik.Web.UI;
using AlriDor.Obecne;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class TTextBox : System.Web.UI.WebControls.TextBox, IUserSetting
    {
        int _idPrava = 0;       // udává od jakého stupně práv je prvek použitelný
        bool _useSaveSetting = false;

        #region "Public Properties"

        [System.ComponentModel.Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        [System.ComponentModel.DefaultValue(0)]
        [Category("Misc")]
        public int IdPrava
        {
            get { return _idPrava; }
            set { _idPrava = value; }
        }

        [System.ComponentModel.Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        [System.ComponentModel.DefaultValue(false)]
        [Category("Misc")]
        public bool UseSaveSetting
        {
            get { return _useSaveSetting; }
            set { _useSaveSetting = value; }
        }

        #endregion // Vlastnosti

        #region IUserSetting Members

        /// <summary>
        /// A null or empty stored value leaves the current Text unchanged, for example text already
        /// set in markup.
        /// </summary>
        public void LoadUserSetting()
        {
            if (UseSaveSetting)
            {
                string value = UserSetting.LoadUserSetting(this);
                if (!string.IsNullOrEmpty(value))
                    this.Text = value;
            }
        }

        public void SaveUserSetting()
        {
            if (UseSaveSetting)
                UserSetting.SaveUserSetting(this, this.Text);
        }

        #endregion

        private bool _disableEnterKey = true;   // ochrana před ztrátou dat ve formuláři

        [System.ComponentModel.Description("Umožňuje zablokovat klávesu Enter a tak znemožnit vyvolání Form.Submit a ztrátě dat vložených do formuláře.")]
        [System.ComponentModel.DefaultValue(true)]
        [Category("Misc")]
        public bool DisableEnterKey
        {
            get {return _disableEnterKey;}
            set { _disableEnterKey = value; }
        }

        protected virtual void RegisterScripts()
        {
            // Multiline boxes are skipped, so Enter still inserts a new line there.
            if (_disableEnterKey && this.TextMode != TextBoxMode.MultiLine)
            {
                // For key code 13 the script cancels both the default action and bubbling, then
                // returns false; for every other key it returns true.
                string script = "function disableEnterKey(e){" + 
                    "     e = e || window.event;" + 
                    "     var keycode = e.which || e.keyCode;" + 
                    "     if (keycode == 13) {" + 
                    "         if (e.preventDefault) {" + 
                    "             e.preventDefault();" + 
                    "         } else {" + 
                    "             e.returnValue = false;" + 
                    "         }" + 
                    "         if (e.stopPropagation) {" + 
                    "             e.stopPropagation();" + 
                    "         } else {" + 
                    "             e.cancelBubble = true;" + 
                    "         }" + 
                    "         return false;" + 
                    "     }" + 
                    "     return true;" + 
                    "}";

                // The shared key keeps several TTextBoxes on one page from emitting the function
                // more than once.
                if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(System.Web.UI.Page), "disEnterKey"))
                    ScriptManager.RegisterClientScriptBlock(Page, typeof(Page), "disEnterKey", script, true);
                string strOnKeyPress = this.Attributes["OnKeyPress"];
                // A different handler is chained after the Enter check, e.g. validate() becomes if
                // (disableEnterKey(event)==false) return false; else validate();. The string
                // comparison stops an already-set plain handler from being wrapped again.
                if (!string.IsNullOrEmpty(strOnKeyPress) && strOnKeyPress != "return disableEnterKey(event)")
                {
                    this.Attributes.Add("OnKeyPress", "if (disableEnterKey(event)==false) return false; else " + strOnKeyPress + ";");
                }
                else
                    this.Attributes.Add("OnKeyPress", "return disableEnterKey(event)");
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RegisterScripts();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Loading only on the first request keeps a stored value from overwriting what the
            // user posted back.
            if (!this.Page.IsPostBack)
            {
                LoadUserSetting();
            }
        }


    }
}
