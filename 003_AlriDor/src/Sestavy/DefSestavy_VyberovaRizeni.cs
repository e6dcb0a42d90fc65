/*
 * Declares an empty internal report class with only a parameterless constructor and no further
 * behaviour.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;



namespace AlriDor.Sestavy
{
    internal class DefSestavy_VyberovaRizeni
    {
        public DefSestavy_VyberovaRizeni()
        {
            
        }
    }
}
