/*
 * Sends a byte array to the browser as a file download, either at once or by handing it over
 * through session state to a second request. The two-argument Send writes straight to the current
 * HttpContext response. Send(page, …) stores the sanitized name and the bytes under the session
 * keys FileData and FileName, then redirects. Flush reads those keys back, removes them and writes
 * the response. Both writing paths clear the response, set the content type from GetContentType
 * plus the length and disposition headers, write the bytes and end the response.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using Microsoft.Win32;

namespace AlriDor
{
    public class Attachment
    {
        /// <summary>
        /// Maps a file name's extension to a MIME type through the Windows registry under
        /// HKEY_CLASSES_ROOT and falls back to application/octet-stream. For example, "Report.PDF"
        /// gives ".PDF", which is lowercased to ".pdf" and looked up there; the result depends on
        /// what is registered on the server machine.
        /// </summary>
        private static string GetContentType(string fileName)
        {
            string contentType = "application/octet-stream";

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return contentType;
            }

            string extension = Path.GetExtension(fileName);

            if (string.IsNullOrWhiteSpace(extension))
            {
                return contentType;
            }

            // OpenSubKey returns null when no key exists for the extension; the null-conditional
            // call and the using block both tolerate that, so the fallback type is kept.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension.ToLowerInvariant()))
            {
                object keyValue = key?.GetValue("Content Type");

                if (keyValue != null)
                {
                    contentType = keyValue.ToString();
                }
            }

            return contentType;
        }

        /// <summary>
        /// Both null checks run before the response is touched, so a failure leaves any earlier
        /// output intact. An empty array is accepted and is sent with Content-Length 0.
        /// </summary>
        public static void Send(string fileName, byte[] data)
        {
            if (fileName == null)
            {
                throw new NoticeException("Nebyl zadán název přílohy. Přílohu nelze odeslat.");
            }

            if (data == null)
            {
                throw new NoticeException("Nebyla načtena data přílohy. Přílohu nelze odeslat.");
            }

            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // Drops anything already buffered, such as page markup and headers, so that the file
            // bytes are the only body sent.
            response.ClearContent();
            response.ClearHeaders();

            response.Buffer = true;
            response.ContentType = GetContentType(fileName);
            response.AddHeader("Content-Length", data.Length.ToString());

            string contentDisposition;

            // For IE 7.0 and 8.0 only the percent-encoded name is sent. Other browsers get a
            // quoted plain name plus the RFC 5987 form. For example, "a b.txt" gives filename="a
            // b.txt"; filename*=UTF-8''a%20b.txt.
            if (request.Browser.Browser == "IE" && (request.Browser.Version == "7.0" || request.Browser.Version == "8.0"))
            {
                contentDisposition = "attachment; filename=" + Uri.EscapeDataString(fileName);
            }
            else
            {
                contentDisposition = "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
            }

            response.AddHeader("Content-Disposition", contentDisposition);

            response.BinaryWrite(data);

            // Flush pushes the buffered bytes out. End then stops the rest of the page pipeline so
            // that nothing is appended after the file.
            response.Flush();
            response.End();
        }

        // Předání přílohy stránce GetAttachment.aspx přes session proměnné FileData / FileName
        public static void Send(Page page, string fileName, byte[] data)
        {
            // The name is sanitized before it is stored, so Flush later works with that stored
            // form.
            fileName = fileName.SanitizeFileName();
            page.Session.Add("FileData", data);
            page.Session.Add("FileName", fileName);
            // After this redirect the data reaches the browser only when a request reads the two
            // session keys, as Flush does.
            page.Response.Redirect("~/GetAttachment.aspx");
        }

        //GetAttachment - vypíše data přílohy z promnných session: FileData, FileName
        public static void Flush(Page page)
        {
            // Data is checked before the name. Because both keys are removed once read, a second
            // request to the download page finds them gone and throws here.
            if (page.Session["FileData"] == null)
            {
                throw new NoticeException("Nebyla načtena data přílohy. Přílohu nelze odeslat.");
            }

            if (page.Session["FileName"] == null)
            {
                throw new NoticeException("Nebyl zadán název přílohy. Přílohu nelze odeslat.");
            }

            byte[] data = (byte[])page.Session["FileData"];
            page.Session.Remove("FileData");

            // The stored name is taken through ToString, so any non-null session value is
            // accepted.
            string fileName = page.Session["FileName"].ToString();
            page.Session.Remove("FileName");

            page.Response.ClearContent();
            page.Response.ClearHeaders();

            page.Response.Buffer = true;
            page.Response.ContentType = GetContentType(fileName);
            page.Response.AddHeader("Content-Length", data.Length.ToString());

            string contentDisposition;

            if (page.Request.Browser.Browser == "IE" && (page.Request.Browser.Version == "7.0" || page.Request.Browser.Version == "8.0"))
            {
                contentDisposition = "attachment; filename=" + Uri.EscapeDataString(fileName);
            }
            else
            {
                contentDisposition = "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
            }

            page.Response.AddHeader("Content-Disposition", contentDisposition);

            page.Response.BinaryWrite(data);

            page.Response.Flush();
            page.Response.End();
        }
    }
}
