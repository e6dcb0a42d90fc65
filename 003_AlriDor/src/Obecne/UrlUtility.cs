/*
 * Turns app-relative URLs into absolute ones against the internal or external base URL from
 * Pozadavek. It also tests whether a URL lies under the current application root, and probes a
 * remote URL with an HTTP HEAD request.
 */
using System.Linq;

namespace AlriDor.Obecne
{
    public class UrlUtility
    {
        public static string RootUrl(bool externi)
        {
            if (externi == true)
            {
                return Pozadavky.Pozadavek.UrlBaseExterni();
            }
            else
            {
                return Pozadavky.Pozadavek.UrlBaseInterni();
            }

        }

        public static string ToAbsoluteUrl(string originalUrl, bool externi)
        {


            // The base URL is fetched before the null check.
            string baseUrl = RootUrl(externi);
            if (originalUrl == null)
            {
                return null;
            }
            else if (originalUrl.IndexOf("://") != -1)
            { // absolute url
                return originalUrl;
            }
            else if (originalUrl.StartsWith("~/"))
            {
                return baseUrl + originalUrl.Substring(1).Replace("//", "/");
            }
            else if (baseUrl.Split('/').Last() == originalUrl.TrimStart('/').Split('/').First())
            {
                // Accepted when the first path segment equals the last base segment; for example,
                // base ".../app" and "/app/Obecne/x.aspx" give ".../app/Obecne/x.aspx". Any other
                // relative form throws.
                return baseUrl + "/" + string.Join("/", originalUrl.TrimStart('/').Split('/').Skip(1));
            }
            else
            {
                throw new System.ArgumentException("Invalid URL: Relative URL not allowed.");
            }
        }

        public static bool IsApplicationUrl(string url)
        {
            if (url.StartsWith("/"))
            {
                // A root-relative path is given the current request's scheme and authority, so a
                // current HTTP context is required.
                url = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Authority + url;
            }

            // Both URIs are lower-cased, so the under-root test ignores case.
            System.Uri uri = new System.Uri(url.ToLower());
            System.Uri rootUri = new System.Uri((System.Web.HttpContext.Current.Request.Url.Scheme + "://"
                           + System.Web.HttpContext.Current.Request.Url.Authority + System.Web.HttpRuntime.AppDomainAppVirtualPath).ToLower());
            if (rootUri.IsBaseOf(uri)) {
                return true;
            }
            else {
                return false;
            }

        }

        public static bool RemoteFileExists(string url)
        {
            try
            {
                // Any exception gives false, including the WebException that GetResponse throws
                // for error statuses. Only a 200 response counts as existing.
                System.Net.HttpWebRequest req = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                req.Method = "HEAD";
                System.Net.HttpWebResponse res = req.GetResponse() as System.Net.HttpWebResponse;
                res.Close();
                return (res.StatusCode == System.Net.HttpStatusCode.OK);
            }
            catch (System.Exception)
            {
                return false;
            }

        }

    }
}
