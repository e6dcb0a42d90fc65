using System;
using System.Web.UI;
using System.Collections.Specialized;
using AlriDor;
using Telerik.Web.UI;

namespace ObveRia.Zamestnanec
{
    public partial class CestPrikazPrint : TPopUpPage
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            Int32 evCislo = Convert.ToInt32(Session["cp_evcis"]);

            QueryStringCrypto crypto = new QueryStringCrypto();
            NameValueCollection qSCollection = crypto.DecryptRequestQuery();

            if (qSCollection["ev_cislo"] != null) evCislo = Int32.Parse(qSCollection["ev_cislo"]);


            CP.EvCislo = evCislo;
            CP.PozId = new Int32?(0);
            CP.Nacist();
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ScriptManager.RegisterStartupScript(this, GetType(), "print1" + Title, "Sys.Application.add_load(function() {" + "window.setTimeout(function() { window.print(); }, 500);" + "});", true);
        }
    }
}
