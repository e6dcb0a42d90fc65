/*
 * Extends DataList with two ViewState-backed settings, EmptyTableText and ShowEmpty; ShowEmpty can
 * hide the whole list during pre-render when binding produced no items.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace AlriDor.WebControls
{
    [ToolboxData("<{0}:TDataList runat=server></{0}:TDataList>")]
    public class TDataList : DataList
    {
        [Category("Appearance"), DefaultValue(""),
         Description("Text to display in empty data table.")]
        public string EmptyTableText
        {
            get
            {
                object o = ViewState["EmptyTableText"];
                // An unset value returns an empty string rather than null.
                return (o == null) ? "" : (string)o.ToString();
            }
            set
            {
                ViewState["EmptyTableText"] = value;
            }
        }

        [Category("Appearance"), DefaultValue(true),
         Description("Whether show empty control")]
        public bool ShowEmpty
        {
            get
            {
                object o = ViewState["ShowEmpty"];
                // An unset value counts as true, matching the declared default, so only an
                // explicit false allows hiding.
                return (o == null) || ((bool)o == true);
            }
            set
            {
                ViewState["ShowEmpty"] = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The list is hidden only when hiding is allowed and there are no items; nothing here
            // sets Visible back to true.
            if (!ShowEmpty & Items.Count == 0)
                this.Visible = false;
            base.OnPreRender(e);
        }
    }
}
