/*
 * Posts one form with five text boxes, each checked by a different validator of the library, and
 * reads back which validators failed. On every post-back the page validates during Load, then in
 * PreRender writes the IDs of the failed validators, in page order, into a literal. Odeslat posts
 * the values and extracts that list, which the test compares against accepted and rejected
 * samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace Backend.Tests.WebControls
{
    /// <summary>A form whose fields are checked by the library's validators; it lists the validators that failed.</summary>
    public class FormularPage : Page
    {
        protected Literal Vysledek;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Validate runs only on post-back, so the first GET leaves the literal empty.
            if (IsPostBack) Validate();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Gives "[]" when all validators pass and, for example, "[V_RC,V_DC]" otherwise. The
            // cast assumes every validator on the page is a BaseValidator.
            if (IsPostBack)
                Vysledek.Text = "[" + string.Join(",", Validators.Cast<BaseValidator>().Where(v => !v.IsValid).Select(v => v.ID)) + "]";
        }
    }

    public class ValidatorTests
    {
        private const string Markup =
            "<%@ Page Language=\"C#\" Inherits=\"Backend.Tests.WebControls.FormularPage\" %>\n" +
            "<%@ Register Assembly=\"WebControls\" Namespace=\"AlriDor.WebControls\" TagPrefix=\"ks\" %>\n" +
            "<html><body><form id=\"form1\" runat=\"server\">\n" +
            "<asp:TextBox ID=\"RC\" runat=\"server\" /><ks:RodCisloValidator ID=\"V_RC\" runat=\"server\" ControlToValidate=\"RC\" />\n" +
            "<asp:TextBox ID=\"OC\" runat=\"server\" /><ks:OsCisloValidator ID=\"V_OC\" runat=\"server\" ControlToValidate=\"OC\" />\n" +
            "<asp:TextBox ID=\"DC\" runat=\"server\" /><ks:DecimalValidator ID=\"V_DC\" runat=\"server\" ControlToValidate=\"DC\" />\n" +
            "<asp:TextBox ID=\"NU\" runat=\"server\" /><ks:NumericValidator ID=\"V_NU\" runat=\"server\" ControlToValidate=\"NU\" />\n" +
            "<asp:TextBox ID=\"ND\" runat=\"server\" /><ks:NumericValidatorWithDecimal ID=\"V_ND\" runat=\"server\" ControlToValidate=\"ND\" />\n" +
            "<p id=\"vysledek\"><asp:Literal ID=\"Vysledek\" runat=\"server\" /></p>\n" +
            "</form></body></html>";

        private static string Odeslat(string html, string rc, string oc, string dc, string nu, string nd)
        {
            // All five fields are sent each time, so one call checks all validators together.
            var form = new Dictionary<string, string> { { "RC", rc }, { "OC", oc }, { "DC", dc }, { "NU", nu }, { "ND", nd } };
            // An empty event target makes this a plain post-back, and the validation in Load still
            // runs.
            string after = PageHost.Current.PostBack("Formular.aspx", html, "", "", form);
            // The literal renders on one line, so a match without Singleline is enough. Returns
            // the bracketed list.
            return Regex.Match(after, "<p id=\"vysledek\">(.*?)</p>").Groups[1].Value;
        }

        [Fact]
        public void ValidatorsAcceptOnlyTheirFormats()
        {
            PageHost.WritePage("Formular.aspx", Markup);
            string html = PageHost.Current.Get("Formular.aspx");

            // Birth number with or without the slash, 9 digits before 1954; personal number; up to 4 decimals after , or .
            Assert.Equal("[]", Odeslat(html, "850101/1234", "1001", "12,5", "42", "1,25"));
            // A second set of accepted samples: a birth number without the slash, a personal
            // number with a leading zero, and a point as the decimal separator.
            Assert.Equal("[]", Odeslat(html, "530101123", "0012", "3.1416", "7", "15"));
            // Empty fields pass every validator.
            Assert.Equal("[]", Odeslat(html, "", "", "", "", ""));

            // One sample per field that its validator rejects, with all five listed in page order.
            Assert.Equal("[V_RC,V_OC,V_DC,V_NU,V_ND]", Odeslat(html, "850101-1234", "10 01", "3.14159", "12a", "0,5"));
            // Here only the birth number, decimal and decimal-numeric fields fail, while the
            // personal number and the integer pass.
            Assert.Equal("[V_RC,V_DC,V_ND]", Odeslat(html, "850101/12345", "1", "12345678901", "1", "1.5"));
            // A slash in the wrong place fails the birth number alone; all other fields are valid.
            Assert.Equal("[V_RC]", Odeslat(html, "85010/11234", "1", "1", "1", "1"));
        }
    }
}
