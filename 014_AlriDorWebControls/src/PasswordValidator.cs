using System.Web.UI.WebControls;
using AlriDor.Security;

namespace AlriDor.WebControls
{
    /// <summary>
    /// To use this class, first enable or disable validation through InputChecker. 
    /// Default is disabled.
    /// </summary>
    public class PasswordValidator : RegularExpressionValidator
    {

        /// <summary>
        /// The validator is hidden unless InputChecker.Enabled is true; the pattern is read from
        /// InputChecker when the control is created.
        /// </summary>
        public PasswordValidator()
        {
            Visible = InputChecker.Enabled;
            ValidationExpression = InputChecker.PasswordPattern;
            Display = ValidatorDisplay.Dynamic;
            EnableClientScript = true;
            ErrorMessage = "[%Povoleny jen následující znaky%]:a-ž A-Ž 0-9 . ? ! , _ \\ - { } :  | / # ";

        }
    }
}
