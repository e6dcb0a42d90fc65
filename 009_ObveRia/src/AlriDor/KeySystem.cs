using System.IO;
using System.Web;
using System.Web.UI;

namespace AlriDor.Security
{
    /// <summary>Sends files to the browser.</summary>
    public static class KeySystem
    {
        /// <summary>Sends the bytes as a download under the given file name and ends the response.</summary>
        public static void Send_OpenStream(Page page, string fileName, byte[] data)
        {
            HttpResponse response = page.Response;
            response.Clear();
            response.ContentType = MimeMapping.GetMimeMapping(fileName);
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(fileName) + "\"");
            response.BinaryWrite(data);
            response.Flush();
            response.End();
        }
    }
}
