/*
 * Builds a window.open call from the set options and registers it as a startup script, so the
 * browser opens the page once the response loads. The constructor fixes the control, the window
 * name and the URL; the bar flags and the size are set before Show.
 */
using System.Web;
using System.Web.UI;

/// <summary>Opens a page in a new browser window, with the window's size and bars as set.</summary>
public class PopupParam
{
    private readonly Control _control;
    private readonly string _jmeno;
    private readonly string _url;

    public bool Status { get; set; }
    public bool Toolbar { get; set; }
    public bool Location { get; set; }
    public bool Menubar { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public string Titulek { get; set; }

    public PopupParam(Control control, string jmeno, string url)
    {
        _control = control;
        _jmeno = jmeno;
        _url = url;
    }

    /// <summary>Registers the script that opens the window when the page loads.</summary>
    public void Show()
    {
        // Each bar flag becomes yes or no; width and height are added only above zero, e.g. Width
        // 800 and Height 0 add ",width=800" only.
        string features = "status=" + (Status ? "yes" : "no") + ",toolbar=" + (Toolbar ? "yes" : "no")
            + ",location=" + (Location ? "yes" : "no") + ",menubar=" + (Menubar ? "yes" : "no")
            + ",resizable=yes,scrollbars=yes" + (Width > 0 ? ",width=" + Width : "") + (Height > 0 ? ",height=" + Height : "");
        // An app-relative URL such as ~/Page.aspx is made absolute under the application's path;
        // any other passes unchanged.
        string url = _url.StartsWith("~") ? VirtualPathUtility.ToAbsolute(_url) : _url;
        // Non-word characters are removed, e.g. "my window-1" becomes "mywindow1"; a null name
        // gives an empty one.
        string okno = System.Text.RegularExpressions.Regex.Replace(_jmeno ?? "", @"\W", "");
        string script = "window.open(" + HttpUtility.JavaScriptStringEncode(url, true) + "," + HttpUtility.JavaScriptStringEncode(okno, true) + "," + HttpUtility.JavaScriptStringEncode(features, true) + ");";
        // The key includes the window name, so a repeated Show for the same name and control type
        // in one response is registered once.
        ScriptManager.RegisterStartupScript(_control, _control.GetType(), "popup_" + okno, script, true);
    }
}
