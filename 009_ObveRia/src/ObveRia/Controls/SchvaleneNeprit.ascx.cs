/// <summary>
/// The home page's list of approved absences (Default.aspx, shown when the parameter
/// SchvalNepritDefault is "a"). Its code is not in the repository; the control shows nothing.
/// </summary>
public partial class Controls_SchvaleneNeprit : System.Web.UI.UserControl
{
}
