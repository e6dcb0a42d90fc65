/*
 * Decides whether the requesting browser is supported and builds a localized message when it is
 * not. The constructor reads the name, major version and user agent from the current HTTP request,
 * so an instance needs a live HttpContext. IsSupported uses the browser data from
 * Globals.WebPlatform and falls back to the values read by the constructor only when that data is
 * null.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using AlriDor.Obecne;

namespace AlriDor.Funkce
{
  public class BrowserInfo
  {
    private string _appName;
    private int _appMajorVersion;
    private string _userAgent;

    public string AppName => this._appName;
    public int MajorVersion => this._appMajorVersion;
    public string UserAgent => this._userAgent;

    public BrowserInfo()
    {
      HttpBrowserCapabilities browserCaps = HttpContext.Current.Request.Browser;
      this._appName = browserCaps.Browser;
      this._appMajorVersion = browserCaps.MajorVersion;
      this._userAgent = HttpContext.Current.Request.UserAgent;
      // A missing header becomes empty so the later regex match and Contains calls always get a
      // string.
      if (_userAgent == null)
      {
        _userAgent = String.Empty;
      }
    }

    /// <summary>
    /// Vrací false v případě, že prohlížeč není podporován.
    /// </summary>
    /// <returns></returns>   
    public bool IsSupported()
    {
      string appLower = this._appName.ToLower();
      int majorVer = this._appMajorVersion;
      dynamic browser = Globals.WebPlatform?.Browser;
      if (browser != null)
      {
        // Each branch needs a family flag and a version past that family's floor. For example,
        // Opera 90 passes, Chrome 99 fails and Safari 16 passes. Anything matching no branch falls
        // through to false.
        if ((browser.edge == true || browser.edgeChromium == true || browser.edgemobile == true) && browser.version > 99)
        {
          return true;
        }
        if (browser.chrome == true && browser.version > 99)
        {
          return true;
        }
        if ((browser.opera == true || browser.operaPresto == true || browser.operaMini == true) && browser.version > 89)
        {
          return true;
        }
        if (browser.ff == true && browser.version > 99)
        {
          return true;
        }
        if (browser.safari == true && browser.version >= 16)
        {
          return true;
        }
      }
      else
      {
        switch (appLower)
        {
          case "chrome":
            // Reads the two or three digits between "chrome/" and the next dot, such as 81 from
            // "Chrome/81.0.4044".
            Regex rgx = new Regex(@"(?<=chrome/)\d{2,3}(?=\.)", RegexOptions.IgnoreCase);
            // If no version can be parsed, the major version alone is checked against the floor of
            // 82.
            if (rgx.IsMatch(_userAgent) && Int32.TryParse(rgx.Match(_userAgent).Value, out int chromeVer))
            {
              // Chrome is rejected only when the user-agent version equals the major version and
              // is below 82. When the two differ, for example 90 in the header and 81 as the major
              // version, it is accepted.
              if (chromeVer == majorVer && majorVer < 82)
              {
                return false;
              }
            }
            else if (majorVer < 82) { return false; }
            return true;

          case "firefox":
            // Firefox needs version 76 or later, and any other browser name is unsupported on this
            // path.
            if (majorVer >= 76)
            {
              return true;
            }
            break;

          default:
            break;
        }
      }

      return false;
    }

    public string Message { get; set; }

    public string GetErrorMessage()
    {
      string textErrorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Nepodporovaný prohlížeč%]");

      // A user agent containing "compatible" gets that word after the name and version.
      if (this._userAgent != null && this._userAgent.Contains("compatible"))
      {
        textErrorMessage = $"{textErrorMessage}: {this._appName} {this._appMajorVersion} compatible";
      }
      else
      {
        textErrorMessage = $"{textErrorMessage}: {this._appName} {this._appMajorVersion}";
      }

      // The list of recommended browsers is added only when the NotSupBrowser setting yields "1".
      if ("1" == AppConfiguration.GetAppSetting<string>("NotSupBrowser", "1"))
      {
        textErrorMessage = $"{textErrorMessage}{AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(". [%Použij aktuální verzi jednoho z následujících prohlížečů%]")}: Google Chrome, Microsoft Edge, Mozilla Firefox, Safari";
      }

      return textErrorMessage;
    }
  }  
}
