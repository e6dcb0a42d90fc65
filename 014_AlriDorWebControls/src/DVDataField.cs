/*
 * Describes a data row of the detail view: the column to show, an optional format string, whether
 * the value is HTML-encoded and an optional cell back colour. Each setting lives in view state.
 * Unset entries fall back to empty text, encoding on, or Color.Empty, which the renderer treats as
 * no override.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    [ToolboxItem(false)]
    public class DVDataField : DVField
    {
        [DefaultValue(""), Category("Data")]
        public string DataField {
            get {
                object s =ViewState["DataField"];
                return (s == null) ? String.Empty : s.ToString();
            }
            set { ViewState["DataField"] = value; }
        }

        /// <summary>
        /// Used as a composite format string with the column value as argument 0, for example
        /// {0:N2}.
        /// </summary>
        [DefaultValue(""), Category("Data")]
        public string DataFormatString {
            get {
                object s =ViewState["DataFormatString"];
                return (s == null) ? String.Empty : s.ToString();
            }
            set { ViewState["DataFormatString"] = value; }
        }

        [DefaultValue(true), Category("Data")]
        public bool HtmlEncode {
            get {
                object b = ViewState["HtmlEncode"];
                if (b == null)
                    return true;
                return (bool)b;
            }
            set { ViewState["HtmlEncode"] = value; }
        }

        [DefaultValue(typeof(Color), ""), Category("Appearance"), TypeConverter(typeof(WebColorConverter))]
        public Color BackColor {
            get {
                object oColor=ViewState["BackColor"];
                return (oColor == null)?Color.Empty:(Color)oColor;
            }
            set { ViewState["BackColor"] = value; }
        }
    }
}
