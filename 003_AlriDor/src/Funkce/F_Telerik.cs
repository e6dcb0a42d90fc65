/*
 * Offers one page helper whose body is empty, so calls have no effect.
 */
using System.Web;
using Telerik.Web.UI;

namespace AlriDor.Funkce
{
    public class F_Telerik
    {
        public static void AddSkinReferenceLinks(System.Web.UI.Page page)
        {
        }
    }
}
