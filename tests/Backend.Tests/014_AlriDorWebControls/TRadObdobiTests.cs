using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using AlriDor;
using AlriDor.Obecne;
using AlriDor.WebControls;
using Xunit;

namespace Backend.Tests.WebControls
{
    /// <summary>A page with a period picker limited to January - March 2024, in a session whose payroll period is March 2024.</summary>
    public class MesicPage : Page
    {
        protected TRadObdobi Obdobi;

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            SessionInfo.SetVariable(GlobalsKeySessions.AktObdobi.Key, new DateTime(2024, 3, 1));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Obdobi.Picker.MinDate = new DateTime(2024, 1, 1);
            Obdobi.Picker.MaxDate = new DateTime(2024, 3, 31);
        }
    }

    /// <summary>The same picker, set by the page to 17 January 2024.</summary>
    public class MesicLedenPage : MesicPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Obdobi.SelectedDate = new DateTime(2024, 1, 17);
        }
    }

    public class TRadObdobiTests
    {
        private const string Markup =
            "<%@ Page Language=\"C#\" Inherits=\"Backend.Tests.WebControls.{0}\" %>\n" +
            "<%@ Register Assembly=\"WebControls\" Namespace=\"AlriDor.WebControls\" TagPrefix=\"ks\" %>\n" +
            "<html><body><form id=\"form1\" runat=\"server\">\n" +
            "<ks:TRadObdobi ID=\"Obdobi\" runat=\"server\" />\n" +
            "</form></body></html>";

        private static string Sipka(string html, string id)
        {
            return Regex.Match(html, "<input[^>]*id=\"Obdobi_" + id + "\"[^>]*>").Value;
        }

        [Fact]
        public void PickerShowsThePayrollPeriodAndDisablesTheArrowPastItsRange()
        {
            PageHost.WritePage("Mesic.aspx", string.Format(Markup, "MesicPage"));
            PageHost.WritePage("MesicLeden.aspx", string.Format(Markup, "MesicLedenPage"));

            // March 2024, the session's payroll period: a step back stays in the range, a step forward leaves it.
            string html = PageHost.Current.Get("Mesic.aspx");
            Assert.Contains("rbPrevious16", Sipka(html, "LeftArrow"));
            Assert.Contains("rbCancel16", Sipka(html, "RightArrow"));

            // The page's 17 January 2024 stands for January: now the step back leaves the range.
            html = PageHost.Current.Get("MesicLeden.aspx");
            Assert.Contains("rbCancel16", Sipka(html, "LeftArrow"));
            Assert.Contains("rbNext16", Sipka(html, "RightArrow"));
        }
    }
}
