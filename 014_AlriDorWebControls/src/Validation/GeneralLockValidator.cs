/*
 * Server-only validator that fails whenever Prava.ZamykaniAgend reports the general lock as
 * engaged, and copies that lock's message into ErrorMessage so the page shows why input was
 * refused.
 */
using System.Web.UI.WebControls;

namespace AlriDor.WebControls.Validation
{
    public class GeneralLockValidator : CustomValidator
    {

        public GeneralLockValidator() : base()
        {
            this.Display = ValidatorDisplay.Dynamic;
            // With client script off, the lock is checked only on postback.
            this.EnableClientScript = false;
            this.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.GeneralLockValidation_ServerValidate);
            this.CssClass = "ksValidator";
        }

        private void GeneralLockValidation_ServerValidate(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
        {
            args.IsValid = true;
            if (Prava.ZamykaniAgend.GeneralZamekIsLocked())
            {
                ((CustomValidator)source).ErrorMessage = Prava.ZamykaniAgend.GeneralZamekLockedMessage;
                args.IsValid = false;
            }
        }

    }

}
