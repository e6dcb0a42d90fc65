/*
 * Requires a nonzero first digit and allows only a comma as the decimal separator: 12,5 passes,
 * while 0,5 and 12.5 fail.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class NumericValidatorWithDecimal : RegularExpressionValidator
    {

        public NumericValidatorWithDecimal()
        {
            ValidationExpression = "^[1-9]\\d*(,\\d+)?$";
            Display = ValidatorDisplay.Dynamic;
            EnableClientScript = true;
            ErrorMessage = "[%Povolena jen čísla%]";
        }
    }
}
