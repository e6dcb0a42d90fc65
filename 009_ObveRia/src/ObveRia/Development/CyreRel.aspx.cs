/*
 * Page whose load step runs only the TPageZam base page load and adds nothing.
 */
using AlriDor;
using AlriDor.Funkce;

namespace ObveRia.Development
{
    public class CyreRel : TPageZam
    {
        protected override void Page_Load(object sender, System.EventArgs e)
        {
            base.Page_Load(sender, e);
            if (!IsPostBack)
            {
            }
        }

    }
}
