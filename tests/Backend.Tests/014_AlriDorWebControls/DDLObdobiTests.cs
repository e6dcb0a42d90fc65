/*
 * Renders a WebForms page with two DDLObdobi period lists through PageHost. It checks the options
 * they render and the period chosen in code, then checks both again after a post back. ObdobiPage
 * sets the limited list's bounds during load, selects a period only on the first request, and
 * writes the chosen period into a literal just before rendering. The test reads the options and
 * that literal back from the HTML with regular expressions.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.WebControls;
using Xunit;

namespace Backend.Tests.WebControls
{
    /// <summary>A page with two period lists: one with the default range, one limited to November 2023 - February 2024.</summary>
    public class ObdobiPage : Page
    {
        protected DDLObdobi Vychozi;
        protected DDLObdobi Omezene;
        protected Literal Vybrano;

        protected override void OnLoad(EventArgs e)
        {
            // The bounds are set before base.OnLoad, which runs before the child controls' own
            // load, so the control already has them then.
            Omezene.MinObdobi = new DateTime(2023, 11, 1);
            Omezene.MaxObdobi = new DateTime(2024, 2, 1);
            base.OnLoad(e);
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            // Set only on the first request, so a post back keeps the user's choice. A mid-month
            // day is given, and GetObdobi later reports the first day of that month.
            if (!IsPostBack) Omezene.SetObdobi(new DateTime(2023, 12, 20));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // PreRender follows the loading of post-back data, so the literal shows the choice the
            // request ended with.
            Vybrano.Text = Omezene.GetObdobi().ToString("yyyy-MM-dd");
        }
    }

    public class DDLObdobiTests
    {
        private const string Markup =
            "<%@ Page Language=\"C#\" Inherits=\"Backend.Tests.WebControls.ObdobiPage\" %>\n" +
            "<%@ Register Assembly=\"WebControls\" Namespace=\"AlriDor.WebControls\" TagPrefix=\"ks\" %>\n" +
            "<html><body><form id=\"form1\" runat=\"server\">\n" +
            "<ks:DDLObdobi ID=\"Vychozi\" runat=\"server\" />\n" +
            "<ks:DDLObdobi ID=\"Omezene\" runat=\"server\" />\n" +
            "<p id=\"vybrano\"><asp:Literal ID=\"Vybrano\" runat=\"server\" /></p>\n" +
            "</form></body></html>";

        private static string[] Polozky(string html, string id)
        {
            // Takes the inner HTML of the select with the given name and returns its option values
            // in document order.
            string select = Regex.Match(html, "<select[^>]*name=\"" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(select, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Vybrano(string html)
        {
            return Regex.Match(html, "<p id=\"vybrano\">(.*?)</p>").Groups[1].Value;
        }

        [Fact]
        public void ListHoldsThePeriodsOfItsRangeAndGivesBackTheChosenOne()
        {
            PageHost.WritePage("Obdobi.aspx", Markup);
            string html = PageHost.Current.Get("Obdobi.aspx");

            // Default range: a year back to two months ahead, month by month, as MM-YYYY.
            DateTime now = DateTime.Now;
            var vychozi = Polozky(html, "Vychozi");
            // 15 options: twelve months back, the current month and two ahead. So index 0 is a
            // year ago, 12 is now and 14 is the last.
            Assert.Equal(15, vychozi.Length);
            Assert.Equal(now.AddMonths(-12).ToString("MM-yyyy"), vychozi[0]);
            Assert.Equal(now.ToString("MM-yyyy"), vychozi[12]);
            Assert.Equal(now.AddMonths(2).ToString("MM-yyyy"), vychozi[14]);

            Assert.Equal(new[] { "11-2023", "12-2023", "01-2024", "02-2024" }, Polozky(html, "Omezene"));
            // The mid-month day set in code selects the month it falls in, and the literal shows
            // the first day of that month.
            Assert.Matches("<option[^>]*selected=\"selected\"[^>]*>12-2023<", html);
            Assert.Equal("2023-12-01", Vybrano(html));

            // After a post back the lists come back from the view state, not filled twice, with the user's choice.
            string after = PageHost.Current.PostBack("Obdobi.aspx", html, "", "",
                new System.Collections.Generic.Dictionary<string, string> { { "Vychozi", vychozi[3] }, { "Omezene", "02-2024" } });
            // Unchanged option lists after the post back show they were restored, not filled a
            // second time.
            Assert.Equal(vychozi, Polozky(after, "Vychozi"));
            Assert.Equal(new[] { "11-2023", "12-2023", "01-2024", "02-2024" }, Polozky(after, "Omezene"));
            Assert.Equal("2024-02-01", Vybrano(after));
        }
    }
}
