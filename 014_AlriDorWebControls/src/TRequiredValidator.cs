/*
 * A required-field validator preset to dynamic display, with a fixed bracketed error message.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class TRequiredValidator : RequiredFieldValidator
    {
        public TRequiredValidator()
        {
            Display = ValidatorDisplay.Dynamic;
            ErrorMessage = "[%Povinná položka%]";
        }
    }
}
