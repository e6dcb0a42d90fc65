/*
 * Renders a chart container whose size, CSS class and command bar are set from the public fields,
 * and registers startup scripts that draw the chart in the browser. Every field is read only in
 * OnInit, so it has to be assigned declaratively or before the control is initialised. Values
 * changed later never reach the output.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Data;
using AlriDor.Obecne;
using System.Web.UI.HtmlControls;
using AlriDor.WebControls;
using AlriDor.Prava;
using System.Data;
using Telerik.Web.UI;
using AlriDor.Uzivatele;

namespace ObveRia.Controls
{
    public partial class Graf : System.Web.UI.UserControl
    {
        public String Nazev = null;
        public TypGrafu Typ = TypGrafu.Line;
        public System.Data.DataTable DataSource = null;
        public int Width = 400;
        public int Height = 400;
        public string CssClass = null;
        public string OsaX = null;
        public string OsaY = null;
        public bool ShowCommandTemplate = false;
        public string GridID = null;

        public enum TypGrafu { Line, Pie, Bar, Area, Categorical };
        
        protected override void OnInit(EventArgs e)
        {
            // Sizes become pixel styles, so Width 400 and Height 300 give "width:400px" and
            // "height:300px" on the wrapper.
            GrafWrapper.Style.Add("width", this.Width.ToString() + "px");
            GrafWrapper.Style.Add("height", this.Height.ToString() + "px");
            GrafCommandTable.Visible = this.ShowCommandTemplate;

            if (Typ != TypGrafu.Line)
            {
                // Line is never pushed to the dropdown, so for Line the selection is whatever the
                // markup gives.
                DDL_TypGrafu.SelectedValue = Typ.ToString();
            }
            string strJsFunkce = "";
            // Emitted first so that the global nazev exists before createChart runs; startup
            // scripts are written out in registration order.
            strJsFunkce += "nazev='" + Nazev + "';";
                        
            if (!String.IsNullOrEmpty(CssClass))
            {
                // Appended with a leading space so any class already in the markup is kept.
                this.GrafWrapper.Attributes["class"] += " " + this.CssClass;
            }

            // ScriptManager keeps only the first script for a given type and key, so several
            // instances of this control on one page share these three registrations.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "nacti_data", strJsFunkce, true);
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "priprav_graf", "$(document).bind(\"kendo:skinChange\", createChart);", true);
            
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "nacti_graf", String.Format("createChart();"), true);
            base.OnInit(e);
        }        
    }
}
