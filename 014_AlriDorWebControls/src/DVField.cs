/*
 * Base for every field kind of the detail view; it holds only a caption text in view state, which
 * reads as empty when never set.
 */
using System;
using System.ComponentModel;
using System.Web.UI;

namespace AlriDor.WebControls
{
    [ToolboxItem(false)]
    public class DVField : Control
    {
        #region Public Properties

        [Category("Appearance"), Localizable(true), DefaultValue("")]
        public string Text {
            get {
                object s = ViewState["Text"];
                return (s == null) ? String.Empty : s.ToString();
            }
            set { ViewState["Text"] = value; }
        }
        #endregion
    }
}
