/*
 * Runs a temporary web application in a second application domain, sends page requests into it in
 * memory and returns the rendered HTML as strings. The first read of Current builds the folder,
 * copies assemblies into its bin and creates the host. Tests call a proxy into that domain, so Get
 * and PostBack run there, while the static WritePage and BodyRows run in the caller. A post-back
 * is built from the HTML of an earlier response: its hidden fields are scraped, the event target
 * and form values are added, and the result is sent as a URL-encoded POST.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace Backend.Tests.WebControls
{
    /// <summary>
    /// Serves .aspx pages of a temporary web application through Mono's ASP.NET runtime, in its own
    /// application domain, with the test's assemblies in its bin folder.
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        /// <summary>
        /// Lazy runs Create once, on the first read of Current, so all tests in the process share
        /// one host.
        /// </summary>
        private static readonly Lazy<PageHost> _current = new Lazy<PageHost>(Create);

        public static PageHost Current { get { return _current.Value; } }

        public static string Directory { get; private set; }

        private static PageHost Create()
        {
            // Each process gets a fresh GUID-named folder. Directory is set only here, so it holds
            // a path only after Current has been read.
            Directory = Path.Combine(Path.GetTempPath(), "backend-webcontrols-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(Directory, "bin");
            System.IO.Directory.CreateDirectory(bin);
            // Copies every DLL of the test run into bin so the hosted pages can load the page
            // classes and control libraries. Files already there are overwritten.
            foreach (string dll in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)), true);
            // The test assembly is copied again from its own location, which covers it even if the
            // DLL scan above did not find it.
            File.Copy(typeof(PageHost).Assembly.Location, Path.Combine(bin, Path.GetFileName(typeof(PageHost).Assembly.Location)), true);
            // Creates the application domain rooted at the folder and returns a proxy to a
            // PageHost made inside it. The cast works because the class derives from
            // MarshalByRefObject.
            return (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", Directory);
        }

        /// <summary>Writes a page of the web application.</summary>
        public static void WritePage(string name, string markup)
        {
            // Reading Current forces Create, which sets Directory. The null test is there to
            // trigger that before the path is built.
            if (Current != null) File.WriteAllText(Path.Combine(Directory, name), markup, Encoding.UTF8);
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting proxy never expires, so it stays usable across all
            // tests of the run.
            return null;
        }

        public string Get(string page)
        {
            var output = new StringWriter();
            // Processes one GET for the page inside the hosted domain. The response is written
            // into the StringWriter and returned as a string.
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
            return output.ToString();
        }

        /// <summary>Posts the hidden fields of a page back to it, with the given post-back target and form fields.</summary>
        public string PostBack(string page, string html, string eventTarget, string eventArgument = "", Dictionary<string, string> form = null)
        {
            // The pattern expects the attribute order type, name, id, value. Values are
            // HTML-decoded so that view state goes back as it was rendered. If a name appears
            // twice, ToDictionary throws.
            var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            fields["__EVENTTARGET"] = eventTarget;
            fields["__EVENTARGUMENT"] = eventArgument;
            // Form values are applied last, so they override any scraped field with the same name.
            foreach (var f in form ?? new Dictionary<string, string>()) fields[f.Key] = f.Value;
            string body = string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new PostRequest(page, body, output));
            return output.ToString();
        }

        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] _body;

            public PostRequest(string page, string body, TextWriter output) : base(page, "", output)
            {
                // Stored as UTF-8 bytes so that the Content-Length header below counts bytes, not
                // characters.
                _body = Encoding.UTF8.GetBytes(body);
            }

            public override string GetHttpVerbName() { return "POST"; }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength) return _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            /// <summary>
            /// The whole body is handed over as preloaded, so nothing is left to read and
            /// ReadEntityBody reports zero bytes.
            /// </summary>
            public override byte[] GetPreloadedEntityBody() { return _body; }

            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        }

        /// <summary>The cell texts of the data rows (the rows with td cells) of the first table in the HTML.</summary>
        public static List<string[]> BodyRows(string html)
        {
            // The lazy match stops at the first closing table tag, so only the first table is
            // read.
            var table = Regex.Match(html, "<table[^>]*>(.*?)</table>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(table, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => HttpUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray())
                .Where(cells => cells.Length > 0)
                .ToList();
        }
    }
}
