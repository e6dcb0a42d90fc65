/*
 * A TRadButton preset with save text, the kstlacitko CSS class, a disk icon class and a
 * notification text.
 */
using System.Web.UI;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    public class TSaveButton : TRadButton
    {
        public TSaveButton()
            : base()
        {
            Text = "[%Uložit%]";
            this.CssClass = "kstlacitko";
            this.Icon.PrimaryIconCssClass = "fi fi-disk";
            NotifikaceText = "[%Data byla uložena%]";
        }


    }
}
