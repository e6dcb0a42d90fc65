/*
 * Serves a page whose grid is bound to three fixed rows and has the library's command field as its
 * last column, then checks the first render and an edit post-back. The page binds only on the
 * first GET. The post-back reaches GV1_RowEditing, which sets the edit index and binds again, so
 * that row renders with editors and with the field's update and cancel links.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace Backend.Tests.WebControls
{
    /// <summary>A page with a GridView whose command column is the library's GridViewCommandField.</summary>
    public class SeznamPage : Page
    {
        /// <summary>
        /// The page parser ties this field to the markup's grid with the same ID, and the markup
        /// wires the grid's RowEditing event to GV1_RowEditing.
        /// </summary>
        protected GridView GV1;

        private void Navazat()
        {
            var t = new DataTable();
            t.Columns.Add("os_cislo", typeof(decimal));
            t.Columns.Add("prijmeni", typeof(string));
            t.Rows.Add(1001m, "Nováková");
            t.Rows.Add(1002m, "Dvořák");
            t.Rows.Add(1003m, "Černý");
            GV1.DataSource = t;
            GV1.DataBind();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Binds only on the first request. After a post-back the rows come from view state
            // until the edit handler binds again.
            if (!IsPostBack) Navazat();
        }

        protected void GV1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // The edit index takes effect on the next bind, so the handler binds right after
            // setting it. With NewEditIndex 0, the first row (1001) comes back in edit mode.
            GV1.EditIndex = e.NewEditIndex;
            Navazat();
        }
    }

    public class GridViewCommandFieldTests
    {
        private const string Markup =
            "<%@ Page Language=\"C#\" Inherits=\"Backend.Tests.WebControls.SeznamPage\" %>\n" +
            "<%@ Register Assembly=\"WebControls\" Namespace=\"AlriDor.WebControls\" TagPrefix=\"ks\" %>\n" +
            "<html><body><form id=\"form1\" runat=\"server\">\n" +
            "<asp:GridView ID=\"GV1\" runat=\"server\" AutoGenerateColumns=\"false\" DataKeyNames=\"os_cislo\" OnRowEditing=\"GV1_RowEditing\">\n" +
            " <Columns>\n" +
            "  <asp:BoundField DataField=\"os_cislo\" HeaderText=\"Os. číslo\" ReadOnly=\"true\" />\n" +
            "  <asp:BoundField DataField=\"prijmeni\" HeaderText=\"Příjmení\" />\n" +
            "  <ks:GridViewCommandField ShowEditButton=\"true\" ShowCancelButton=\"true\" ButtonType=\"Link\" EditText=\"Upravit\" UpdateText=\"Uložit\" CancelText=\"Zpět\" />\n" +
            " </Columns>\n" +
            "</asp:GridView></form></body></html>";

        [Fact]
        public void GridShowsItsRowsAndTheEditCommandOpensTheRow()
        {
            PageHost.WritePage("Seznam.aspx", Markup);
            string html = PageHost.Current.Get("Seznam.aspx");

            var rows = PageHost.BodyRows(html);
            // BodyRows skips the header row of th cells, so row 0 is the first data row: key,
            // surname and the edit link's text.
            Assert.Equal(new[] { "1001", "Nováková", "Upravit" }, rows[0]);
            Assert.Equal(new[] { "Dvořák", "Černý" }, rows.Skip(1).Select(r => r[1]).ToArray());

            // The edit link posts back through the grid itself (GV1, "Edit$0"), not through its own id.
            Assert.Contains("__doPostBack(&#39;GV1&#39;,&#39;Edit$0&#39;)", html.Replace("'", "&#39;"));
            // Posts the scraped hidden fields back with the grid as event target and Edit$0 as
            // argument, the same pair the assertion above found in the link.
            string after = PageHost.Current.PostBack("Seznam.aspx", html, "GV1", "Edit$0");

            var edited = PageHost.BodyRows(after)[0];
            Assert.Equal("1001", edited[0]);
            // In edit mode the read-only key stays plain text. The command cell holds the update
            // and cancel link texts, and their separator (space or non-breaking space) is stripped
            // before comparing.
            Assert.Equal("UložitZpět", edited[2].Replace("\u00a0", "").Replace(" ", ""));
            // The editable surname is now an input whose value begins with the first row's
            // surname.
            Assert.Matches("<input[^>]*value=\"Nov", after);
        }
    }
}
