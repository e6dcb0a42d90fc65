/*
 * Accepts one to ten digits, optionally followed by a dot or comma and up to four digits: 12,5 and
 * 12. pass, while 12345678901 fails.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class DecimalValidator : RegularExpressionValidator
    {
        public DecimalValidator()
        {
            ValidationExpression = @"(^[0-9]{1,10})([.,][0-9]{0,4})?$";
            Display = ValidatorDisplay.Dynamic;
            EnableClientScript = true;
            ErrorMessage = "[%Neplatný formát%]";

        }
    }
}
