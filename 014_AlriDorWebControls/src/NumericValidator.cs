/*
 * The validator requires the whole input to match \d+, so only a run of digits passes: 123 passes,
 * while 12a and 1.5 fail.
 */
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class NumericValidator : RegularExpressionValidator
    {

        public NumericValidator()
        {
            ValidationExpression = @"\d+";
            this.Display = ValidatorDisplay.Dynamic;
            this.EnableClientScript = true;
            this.ErrorMessage = "[%Povolena jen čísla%]";
        }
    } 
}
