/*
 * Describes a command row of the detail view: a field that can show a select link. Its visibility
 * flag and link caption are kept in view state and read back with defaults when never set.
 */
using System;
using System.ComponentModel;

namespace AlriDor.WebControls
{
    [ToolboxItem(false)]
    public class DVCommandField : DVField
    {

        [DefaultValue(false)]
        public virtual bool ShowSelectButton {
            get {
                // When the key was never set, no select link is shown.
                object b = ViewState["ShowSelectButton"];
                if (b == null)
                    return false;
                return (bool)b;
            }
            set { ViewState["ShowSelectButton"] = value; }
        }

        [Category("Appearance"), Localizable(true), DefaultValue("")]
        public string SelectText {
            get {
                object s = ViewState["SelectText"];
                return (s == null) ? String.Empty : s.ToString();
            }
            set { ViewState["SelectText"] = value; }
        }
    }
}
