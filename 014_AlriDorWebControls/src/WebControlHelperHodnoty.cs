/*
 * Reads and writes the value of supported controls as text, so callers can store and restore
 * values without knowing the control type. Both methods test types in a fixed order and the first
 * match wins, which matters because a control may pass several tests: ListControl, for one, is
 * also an ITextControl and must be checked before it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    public partial class WebControlHelper
    {
        #region Nastaveni a cteni hodnoty controlu jako textu

        /// <summary>
        /// Nastaví hodnotu controlu z textu: datum u pickerů, vybranou položku u seznamů, jinak text.
        /// </summary>
        public static void SetValue(Control c, string value)
        {
            if (c == null) return;
            if (c is RadDatePicker)
            {
                // Text that DateTime.TryParse cannot read in the current culture clears the date
                // rather than keeping the old one.
                DateTime d;
                ((RadDatePicker)c).SelectedDate = DateTime.TryParse(value, out d) ? d : (DateTime?)null;
            }
            else if (c is RadComboBox)
            {
                RadComboBox cb = (RadComboBox)c;
                // A value matching no item goes into the combo box text instead, so a typed value
                // comes back from GetValueString.
                if (cb.FindItemByValue(value) != null) cb.SelectedValue = value;
                else cb.Text = value;
            }
            else if (c is RadDropDownList)
            {
                RadDropDownList ddl = (RadDropDownList)c;
                ddl.SelectedIndex = ddl.FindItemIndexByValue(value);
            }
            else if (c is ListControl)
            {
                ListControl lc = (ListControl)c;
                // Clearing first means a multi-select list ends with at most this one item
                // selected, and with none for an unknown value.
                lc.ClearSelection();
                ListItem li = lc.Items.FindByValue(value);
                if (li != null) li.Selected = true;
            }
            else if (c is HiddenField) ((HiddenField)c).Value = value;
            else if (c is RadInputControl) ((RadInputControl)c).Text = value;
            else if (c is ITextControl) ((ITextControl)c).Text = value;
        }

        /// <summary>
        /// Vrátí hodnotu controlu jako text ("" pro control, který nic nenese).
        /// </summary>
        public static string GetValueString(Control c)
        {
            if (c == null) return "";
            if (c is RadDatePicker)
            {
                DateTime? d = ((RadDatePicker)c).SelectedDate;
                // ToShortDateString uses the current culture, as SetValue's DateTime.TryParse
                // does, so the text reads back within one culture.
                return d.HasValue ? d.Value.ToShortDateString() : "";
            }
            if (c is RadComboBox)
            {
                RadComboBox cb = (RadComboBox)c;
                // A selected item gives its value; otherwise the typed text is returned.
                return cb.SelectedIndex >= 0 ? cb.SelectedValue : cb.Text;
            }
            if (c is RadDropDownList) return ((RadDropDownList)c).SelectedValue;
            if (c is ListControl) return ((ListControl)c).SelectedValue;
            // Checked becomes "True" or "False".
            if (c is CheckBox) return ((CheckBox)c).Checked.ToString();
            if (c is HiddenField) return ((HiddenField)c).Value;
            if (c is RadInputControl) return ((RadInputControl)c).Text;
            // Null text becomes "", so every path returns a non-null string.
            if (c is ITextControl) return ((ITextControl)c).Text ?? "";
            return "";
        }

        #endregion
    }
}
