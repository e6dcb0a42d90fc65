/*
 * Declares the RadAsyncUploadExtensions class, which has no members.
 */
using Telerik.Web.UI;

namespace AlriDor.Extensions
{
    public class RadAsyncUploadExtensions
    {
    }
}
