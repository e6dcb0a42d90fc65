/*
 * Renders a Razor template over the rows of a SELECT on the shared database, and checks that a
 * DELETE statement is refused with false and an error naming it.
 */
using System.Text;
using RazorTo;
using Xunit;

namespace Backend.Tests.RazorTemplates
{
    [Collection("Database")]
    public class RazorToClassTests
    {
        [Fact]
        public void GetHtmlWithData_renders_the_template_over_the_rows_of_the_query_and_refuses_a_changing_one()
        {
            var razor = new RazorToClass(TestDatabase.Mzdy(), "System.Data.Odbc", Encoding.UTF8);
            string html = null;

            bool ok = razor.GetHtmlWithData(ref html, "<ul>@foreach (var r in Model) {<li>@r[0]=@r[1]</li>}</ul>",
                "SELECT nazev, verze FROM tabulky WHERE nazev = 'pracovnici'", "");

            // Passing html as the message shows the error text if rendering fails.
            Assert.True(ok, html);
            Assert.Equal("<ul><li>pracovnici=CS16.8001A</li></ul>", html);

            Assert.False(razor.GetHtmlWithData(ref html, "x", "DELETE FROM tabulky", ""));
            Assert.Contains("DELETE", html);
        }
    }
}
