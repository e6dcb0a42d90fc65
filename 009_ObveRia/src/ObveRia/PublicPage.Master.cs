/*
 * Master page for the public, pre-login pages. On every load it registers the main and icon
 * stylesheets and Master.js. It also emits a startup script that sets
 * KSMaster.NabizeniHeslaZakazat from an app setting. On the first request only, it fills the logo,
 * the language flag and the version label, and picks a background image from whichever of two
 * files exists under ~/Images/. The logo click leads to /Login.aspx, and getCssVar exposes CSS
 * variables to the markup.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AlriDor;
using AlriDor.Uzivatele;
using AlriDor.Diagnostics;
using Telerik.Web.UI;
using System.Linq;
using AlriDor.WebControls;

using AlriDor.Obecne;
using System.Data.SqlClient;

namespace ObveRia
{
    public partial class PublicPage : System.Web.UI.MasterPage
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!IsPostBack)
            {
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            TRegisteredScripts.AddCssStyleToPage(this.Page, "~/css/Main.css", true);
            TRegisteredScripts.AddCssStyleToPage(this.Page, "~/css/stylovani.css", true);
            // ikonografie
            TRegisteredScripts.AddCssStyleToPage(Page, "~/Skins/ikony/uicons-regular-rounded/css/uicons-regular-rounded.css", true);
            TRegisteredScripts.AddScriptToPage(this.Page, "~/Scripts/Master.js", "master_javascript", true);

            string autofillDisabled = "false";

            // The setting defaults to false. The script receives a literal true or false, e.g.
            // "KSMaster.NabizeniHeslaZakazat=true;", and is registered on postbacks as well.
            if (AlriDor.Funkce.AppConfiguration.GetAppSetting<bool>("NabizeniHeslaZakazat", false))
                autofillDisabled = "true";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "passwordSavingOff", "KSMaster.NabizeniHeslaZakazat=" + autofillDisabled + ";", true);

            if (!IsPostBack)
            {

                // The logo and flag controls are located through FindControl inside their panels
                // and cast to the expected control types.
                var logoTib = (RadButton)Panel_zam.FindControl("TIB_logo");
                logoTib.Image.ImageUrl = Zakaznik.GetLogoUrl(false);
                var flagIcon = (System.Web.UI.WebControls.Image)P_flags_m.FindControl("I_Flags");
                // The flag file comes from the UI culture's two-letter code, so a Czech culture
                // ("cs") gives "~/ImagesN/flag_cs_22x14.png".
                flagIcon.ImageUrl = "~/ImagesN/flag_" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName + "_22x14.png";

                #region verze

                L_Verze.Text = "[%Verze%]: " + Globals.Verze;

                #endregion

                string pozadi = System.Web.HttpContext.Current.Server.MapPath("~/Images/");

                if (System.IO.File.Exists(pozadi + "login_background.jpg"))
                {
                    div_img.Visible = true;

                    // A count of 3 means the page sits one folder deep. "~/Sub/" splits into "~",
                    // "Sub" and "", so the image URL climbs one level with "../". "~/" gives two
                    // parts, and the path stays relative to the root.
                    if (Page.AppRelativeTemplateSourceDirectory.Split('/').Count() == 3)
                    {
                        div_img.Style.Add(HtmlTextWriterStyle.BackgroundImage, "../Images/login_background.jpg");
                    }
                    else
                    {
                        div_img.Style.Add(HtmlTextWriterStyle.BackgroundImage, "Images/login_background.jpg");
                    }
                }
                else if (System.IO.File.Exists(pozadi + "login_background_ks.jpg"))
                {
                    div_img.Visible = true;
                    if (Page.AppRelativeTemplateSourceDirectory.Split('/').Count() == 3)
                    {
                        div_img.Style.Add(HtmlTextWriterStyle.BackgroundImage, "../Images/login_background_ks.jpg");
                    }
                    else
                    {
                        div_img.Style.Add(HtmlTextWriterStyle.BackgroundImage, "Images/login_background_ks.jpg");
                    }
                }
                else
                {
                    // When neither file exists, div_img is still shown but gets no background
                    // style.
                    div_img.Visible = true;
                }
            }

        }

        /// <summary>
        /// Redirects only when RemoteFileExists reports that the absolute URL of ~/Login.aspx
        /// exists; otherwise the click does nothing.
        /// </summary>
        protected void TIB_logo_Click(object sender, EventArgs e)
        {
            String url = "/Login.aspx";
            if (AlriDor.Obecne.UrlUtility.RemoteFileExists(AlriDor.Obecne.UrlUtility.ToAbsoluteUrl("~" + url, false)))
            {
                Response.Redirect(url);
            }
        }

        protected string getCssVar(string var)
        {
            return AlriDor.Funkce.F_Drawing.GetCssVar(var);
        }
    }
}
