/*
 * Accepts digits only, and because the one-to-ten digit group may repeat, length is not capped: a
 * fifteen-digit entry passes, while 12a fails.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Funkce;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Validuje pole OsobniCislo
    /// </summary>
    public class OsCisloValidator : RegularExpressionValidator
    {

        public OsCisloValidator()
        {
            ValidationExpression = @"^([0-9]{1,10})*$";
            this.Display = ValidatorDisplay.Dynamic;
            this.EnableClientScript = true;
            this.ErrorMessage = "[%Povoleny jen následující znaky%]:0-9 ";
        }
    }
}
