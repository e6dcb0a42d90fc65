/*
 * Renders the library's grid, fed by a NeedDataSource handler with three fixed rows, and checks
 * both its output and what an edit command does with and without the EditaceZakazana attribute.
 * One markup template serves every page: its placeholder takes extra grid attributes, and each
 * variant is written under its own page name. The tests post back against the HTML the grid
 * rendered on the first GET.
 */
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using AlriDor.WebControls;
using Telerik.Web.UI;
using Xunit;

namespace Backend.Tests.WebControls
{
    /// <summary>The page the tests serve: it feeds its TRadGrid as the portal's pages do, through NeedDataSource.</summary>
    public class ZamestnanciPage : Page
    {
        protected TRadGrid TRadGrid1;

        /// <summary>
        /// Only sets DataSource. The grid raises this event when it needs rows and does the binding
        /// itself, so no DataBind call follows.
        /// </summary>
        protected void TRadGrid1_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            var t = new DataTable();
            t.Columns.Add("os_cislo", typeof(decimal));
            t.Columns.Add("prijmeni", typeof(string));
            t.Columns.Add("plat", typeof(decimal));
            t.Rows.Add(1001m, "Nováková", 31500m);
            t.Rows.Add(1002m, "Dvořák", 28000m);
            t.Rows.Add(1003m, "Černý", 45250m);
            TRadGrid1.DataSource = t;
        }
    }

    public class TRadGridTests
    {
        /// <summary>
        /// Filled in with string.Format. The {0} placeholder takes extra grid attributes, and the
        /// doubled braces come out as the single-braced format {0:0.00}, so 31500 renders as
        /// 31500.00 or 31500,00.
        /// </summary>
        private const string Markup =
            "<%@ Page Language=\"C#\" Inherits=\"Backend.Tests.WebControls.ZamestnanciPage\" %>\n" +
            "<%@ Register Assembly=\"WebControls\" Namespace=\"AlriDor.WebControls\" TagPrefix=\"ks\" %>\n" +
            "<%@ Register Assembly=\"Telerik.Web.UI\" Namespace=\"Telerik.Web.UI\" TagPrefix=\"telerik\" %>\n" +
            "<html><body><form id=\"form1\" runat=\"server\">\n" +
            "<ks:TRadGrid ID=\"TRadGrid1\" runat=\"server\" AutoGenerateColumns=\"false\" OnNeedDataSource=\"TRadGrid1_NeedDataSource\" {0}>\n" +
            " <MasterTableView DataKeyNames=\"os_cislo\"><Columns>\n" +
            "  <telerik:GridBoundColumn DataField=\"os_cislo\" HeaderText=\"Os. číslo\" UniqueName=\"os_cislo\" ReadOnly=\"true\" />\n" +
            "  <telerik:GridBoundColumn DataField=\"prijmeni\" HeaderText=\"Příjmení\" UniqueName=\"prijmeni\" />\n" +
            "  <telerik:GridBoundColumn DataField=\"plat\" HeaderText=\"Plat\" UniqueName=\"plat\" DataFormatString=\"{{0:0.00}}\" ReadOnly=\"true\" />\n" +
            "  <telerik:GridButtonColumn CommandName=\"Edit\" Text=\"Upravit\" UniqueName=\"upravit\" />\n" +
            " </Columns></MasterTableView>\n" +
            "</ks:TRadGrid></form></body></html>";

        private static string Page(string name, string extra)
        {
            // Writes the template with the given attributes and returns the page name, so the
            // result can be passed straight to Get.
            PageHost.WritePage(name, string.Format(Markup, extra));
            return name;
        }

        [Fact]
        public void GridRendersTheRowsItIsBoundTo()
        {
            string html = PageHost.Current.Get(Page("Zamestnanci.aspx", ""));

            var rows = PageHost.BodyRows(html);
            Assert.Equal(3, rows.Count);
            // Under the host's culture the formatted salary may use a decimal comma, so commas
            // become points before comparing. The last cell is the button column's text.
            Assert.Equal(new[] { "1001", "Nováková", "31500.00", "Upravit" }, rows[0].Select(c => c.Replace(",", ".")).ToArray());
            Assert.Equal("Dvořák", rows[1][1]);
            Assert.Equal("Černý", rows[2][1]);
        }

        [Fact]
        public void EditCommandOpensTheRowUnlessEditingIsForbidden()
        {
            string allowed = Page("Povoleno.aspx", "");
            // The same markup with the EditaceZakazana attribute set, for comparison with the
            // plain page.
            string forbidden = Page("Zakazano.aspx", "EditaceZakazana=\"true\"");

            foreach (var page in new[] { allowed, forbidden })
            {
                string html = PageHost.Current.Get(page);
                // Finds the post-back target of the first edit button, whose client id ends in
                // BTN_upravit. It accepts the id quoted either with &#39; or with plain
                // apostrophes and takes whichever group matched.
                string target = Regex.Match(html, "__doPostBack\\(&#39;([^&]+BTN_upravit)&#39;|__doPostBack\\('([^']+BTN_upravit)'").Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;
                // No event argument is sent; the target alone names the button.
                string after = PageHost.Current.PostBack(page, html, target);
                // Edit mode is detected by a rendered input for the surname column.
                bool editing = Regex.IsMatch(after, "<input[^>]*TB_prijmeni");
                Assert.Equal(3, PageHost.BodyRows(after).Count);
                // Both pages must still show all three rows, but only the allowed page may open
                // the row for editing.
                Assert.Equal(page == allowed, editing);
            }
        }
    }
}
