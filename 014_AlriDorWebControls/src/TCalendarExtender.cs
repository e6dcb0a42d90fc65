/*
 * Calendar extender whose date format is read at construction from the app setting "DateFormat_"
 * plus the current UI culture name, such as "DateFormat_cs-CZ", falling back to that culture's
 * short date pattern when the setting is empty.
 */
using AjaxControlToolkit;
using AlriDor.Funkce;
using System.Globalization;
using System.Threading;

namespace AlriDor.WebControls
{
    public class TCalendarExtender : CalendarExtender
    {
        public TCalendarExtender()
        {
            CultureInfo kultura = Thread.CurrentThread.CurrentUICulture;
            string format = AppConfiguration.GetAppSetting<string>("DateFormat_" + kultura.Name, string.Empty);
            if (format != string.Empty)
            {
                Format = format;
            }
            else
            {
                Format = kultura.DateTimeFormat.ShortDatePattern;
            }
        }
    }
}
