using System;
using System.Globalization;
using System.Web.UI.WebControls;

namespace AlriDor.WebControlsAlone
{
    /// <summary>
    /// Text box for a period (month) written as MM.yyyy; SelectedValue is the first day of the month.
    /// </summary>
    public class ObdobiText : TextBox
    {
        private static readonly string[] _formaty = { "MM.yyyy", "M.yyyy", "MM/yyyy", "M/yyyy" };

        /// <summary>
        /// The chosen period as a DateTime (first day of the month), or null when the text is no period.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                DateTime d;
                if (DateTime.TryParseExact(Text.Trim(), _formaty, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    return new DateTime(d.Year, d.Month, 1);
                return null;
            }
            set
            {
                Text = value is DateTime ? ((DateTime)value).ToString(_formaty[0], CultureInfo.InvariantCulture) : "";
            }
        }

        /// <summary>
        /// Sets the period unless the user has already written one.
        /// </summary>
        public void SetDefaultObdobi(DateTime obdobi)
        {
            if (SelectedValue == null) SelectedValue = obdobi;
        }
    }
}
