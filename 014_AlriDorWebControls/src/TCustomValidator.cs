/*
 * A custom validator that, when MaxLength is nonzero, builds a client function validateLengthN and
 * uses it as its client validation function. OnPreRender registers that script once for each
 * distinct length. Validators that share a length share one function.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

namespace AlriDor.WebControls
{
    public class TCustomValidator : CustomValidator
    {
        public TCustomValidator() { }

        private int _maxLength = 0;

        [DefaultValue(0)]
        [Category("Behavior")]
        [Description("Maximální délka")]
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                // Zero leaves ClientValidationFunction and EnableClientScript as they were.
                if (value != 0)
                {
                    this.ClientValidationFunction = "validateLength" + value.ToString();
                    this.EnableClientScript = true;
                }
            }
        }

        protected virtual void RegisterScripts()
        {
            if (_maxLength != 0)
            {
                // For MaxLength 50 this defines validateLength50, which accepts values of up to 50
                // characters.
                string sc = "function validateLength" + _maxLength.ToString() + "(oSrc, args) { args.IsValid = (args.Value.length <= " + _maxLength.ToString() + "); }";

                // The page registration serves full page loads, and the ScriptManager registration
                // serves partial-page updates; both use the same key.
                if (!this.Page.ClientScript.IsStartupScriptRegistered("MaxLength" + _maxLength.ToString()))
                {
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "MaxLength" + _maxLength.ToString(), sc, true);
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "MaxLength" + _maxLength.ToString(), sc, true);
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RegisterScripts();
        }

    }
}
