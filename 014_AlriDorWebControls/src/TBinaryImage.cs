/*
 * Binary image that, when pre-rendering throws ArgumentException, swaps in the bytes of a fallback
 * image under the application root and renders again; a second failure is not caught.
 */
using System.IO;
using System.Web;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    public class TBinaryImage : RadBinaryImage
    {
        protected override void OnPreRender(System.EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
            }
            catch (System.ArgumentException)
            {
                DataValue = File.ReadAllBytes(HttpRuntime.AppDomainAppPath + @"ImagesN\noImage.png");
                base.OnPreRender(e);
            }

        }
    }
}
