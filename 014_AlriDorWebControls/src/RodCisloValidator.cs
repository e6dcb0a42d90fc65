/*
 * Matches six digits, an optional slash, then three or four digits, so both 123456/7890 and
 * 123456789 pass.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class RodCisloValidator : RegularExpressionValidator
    {
        public RodCisloValidator()
        {
            ValidationExpression = @"\d{6}/{0,1}\d{3,4}";
            this.Display = ValidatorDisplay.Dynamic;
            this.EnableClientScript = true;
            this.ErrorMessage = "[%Neplatný formát%]";
        }
    }
}
