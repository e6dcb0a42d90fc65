/*
 * Describes a link row of the detail view: the link text comes from the inherited Text, and the
 * address and target frame come from view state. Both read as empty strings when never set.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    [ToolboxItem(false)]
    public class DVHyperLink : DVField
    {
        [Editor(typeof(UrlEditor), typeof(UITypeEditor)), UrlProperty, DefaultValue("")]
        public virtual string NavigateUrl {
            get {
                object s =ViewState["NavigateUrl"];
                return (s == null) ? String.Empty : s.ToString();
            }
            set { ViewState["NavigateUrl"] = value; }
        }

        /// <summary>
        /// Edited through TargetConverter, so the designer offers the standard frame names.
        /// </summary>
        [DefaultValue(""), TypeConverter(typeof(TargetConverter))]
        public virtual string Target {
            get {
                object s = ViewState["Target"];
                return (s == null) ? String.Empty : s.ToString();
            }
            set { ViewState["Target"] = value; }
        }
    }
}
