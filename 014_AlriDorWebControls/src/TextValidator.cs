using System.Web.UI.WebControls;
using AlriDor.Security;

namespace AlriDor.WebControls
{
    /// <summary>
    /// To use this class, first enable or disable validation through InputChecker. 
    /// Default is disabled.
    /// </summary>
    public class TextValidator : RegularExpressionValidator
    {
  
        /// <summary>
        /// The validator is hidden unless InputChecker.Enabled is true; the pattern is read from
        /// InputChecker.TextPattern when the control is created.
        /// </summary>
        public TextValidator()
        {
            Visible = InputChecker.Enabled;
            ValidationExpression = InputChecker.TextPattern;
            Display = ValidatorDisplay.Dynamic;
            EnableClientScript = true;
            ErrorMessage = "[%Použity neplatné znaky%]";

        }
    }
}
