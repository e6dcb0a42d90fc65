/*
 * Code-behind for a start page that, whenever an HTTP context exists, redirects to Default2.aspx
 * during pre-init. On load it checks the return URL, removes the approved-absence cell when the
 * cached setting is off, and hides the open-positions list when the access check fails.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxControlToolkit;

namespace ObveRia
{
    public partial class Default : TPage
    {
        /// <summary>
        /// zobrazit schvalene v nepritomnosti ?
        /// </summary>
        protected bool Zobraz
        {
            get
            {
                // The parameter is read once and kept in ViewState so that postbacks reuse it.
                // Only a value that trims and lowercases to "a" counts as true, so " A " gives
                // true and "n" gives false.
                if (ViewState["zobraz"] == null)
                {
                    ViewState["zobraz"] = AlriDor.Parametry.ParametrCti("SchvalNepritDefault");
                }
                return ViewState["zobraz"].ToString().Trim().ToLower() == "a";
            }
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            if (HttpContext.Current != null)
                HttpContext.Current.Response.Redirect("~/Default2.aspx");
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            AlriDor.SpravaUziv.CheckReturnURL();

            if (!Zobraz)
                td_schvalene.Controls.Clear();

            // When the access check for action 300 fails, the open-positions list is hidden rather
            // than removed.
            if (!AlriDor.Prava.PravaAkce.PristupPovolen(300))
                TDataListVolnePozice.Visible = false;
        }

    	protected string VolnaPoziceBuildURL(int IdVR)
    	{
    		return AlriDor.VyberovaRizeni.VyberovaRizeni.VolnaPoziceBuildURL(IdVR);
    	}

	}
}
