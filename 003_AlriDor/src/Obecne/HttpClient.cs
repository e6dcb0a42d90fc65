/*
 * Lists the entries of an HTML directory index by fetching the page and taking the link texts with
 * a regular expression, optionally filtered by a second pattern. Failures are not thrown but
 * recorded in LastException, which keeps the last error until another replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace AlriDor.Obecne
{
    public class HttpClient
    {
        Exception _lastException;
        public Exception LastException
        {
            get { return _lastException; }
        }

        public List<string> ListDirectory(string url, string rePattern = null)
        {
            List<string>names = new List<string>();
            // A URL without a trailing slash returns an empty list with no request and leaves
            // LastException unchanged.
            if (!url.EndsWith("/")) return names;
            HttpWebResponse resp = null;
            StreamReader sr = null;
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                resp = (HttpWebResponse)req.GetResponse();
                sr = new StreamReader(resp.GetResponseStream());
                var results = sr.ReadToEnd();
                // Links whose href starts with '?' are skipped, and since '.' does not cross line
                // breaks a match never spans two lines.
                Regex regex = new Regex(@"<a href=""[^\?].*"">(?<name>.*)</a>");
                var matches = regex.Matches(results);
                foreach (Match m in matches)
                {
                    if (!m.Success) continue;
                    var name = m.Groups["name"].Value;
                    if (name == "Parent Directory") continue;
                    if (rePattern != null && !Regex.IsMatch(name, rePattern)) continue;
                    names.Add(name);
                }
            }
            catch (Exception ex)
            {
                // Returns whatever names were gathered before the error, possibly none.
                _lastException = ex;
            }
            finally
            {
                if (resp != null) resp.Close();
                if (sr != null) sr.Close();
            }
            return names;
        }
    }
}
