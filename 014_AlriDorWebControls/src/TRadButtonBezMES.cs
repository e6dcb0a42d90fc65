/*
 * A preset checkbox-style TRadButton whose checked state mirrors Globals.VyjmoutMimoevStav. OnInit
 * fixes the text, tooltip, icon and CSS class. The global is copied into Checked on the first
 * request and whenever child controls are created, and written back on each CheckedChanged.
 */
using Telerik.Web.UI;
using System;

namespace AlriDor.WebControls
{
    public class TRadButtonBezMES : TRadButton
    {
        public TRadButtonBezMES()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Text = "[%Bez mimoevidenčních%]";
            this.ToggleType = ButtonToggleType.CheckBox;
            this.ToolTip = "[%Bez mimoevidenčních stavů%]";
            this.Icon.PrimaryIconCssClass = "fi fi-delete-user";
            this.CssClass = "kstlacitko";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after the base OnLoad, so the global overrides any checked state restored from
            // a user setting.
            if (!this.Page.IsPostBack)
            {
                this.Checked = Globals.VyjmoutMimoevStav;
            }
        }
        protected override void OnCheckedChanged(EventArgs e)
        {
            // The global is updated before the base call, so handlers raised from it already see
            // the new value.
            Globals.VyjmoutMimoevStav = this.Checked;
            base.OnCheckedChanged(e);
        }

        protected override void CreateChildControls()
        {
            this.Checked = Globals.VyjmoutMimoevStav;
            base.CreateChildControls();
        }
    }
}
