using System;
using System.Web.Security;
using System.Web.UI.WebControls;
using AlriDor.Obecne;

namespace AlriDor
{
    /// <summary>
    /// Base of the portal's pages behind the login: a request without a signed-in user goes to the
    /// login page, and a page with IdPrava opens only for a user whose roles grant that right.
    /// </summary>
    public partial class TPage : System.Web.UI.Page
    {
        /// <summary>ID of the right (akce) that opens the page; 0 opens it to every signed-in user.</summary>
        public int IdPrava { get; set; }

        /// <summary>Name of the help article for this page.</summary>
        public string HelpURL { get; set; }

        /// <summary>Version of the page's stored settings.</summary>
        public string VerzeStranky { get; set; }

        /// <summary>Stores the page's settings when the user leaves it.</summary>
        public bool AutomatickyUlozitNastaveni { get; set; }

        /// <summary>Shows the employee list beside the page.</summary>
        public bool VisibleSeznamZam { get; set; }

        /// <summary>Lets the user show or hide the employee list.</summary>
        public bool EnableVisibleSeznamZam { get; set; }

        /// <summary>The page uses the Kendo client scripts.</summary>
        public bool EnableKendo { get; set; }

        /// <summary>Horizontal alignment of the page content.</summary>
        public HorizontalAlign ContentHorizontalAlign { get; set; }

        /// <summary>Raised when the employee the page works with changes (OsCisloNastav).</summary>
        public event EventHandler<OsCisloChangedEventArgs> OsCisloChanged;

        protected virtual void Page_PreInit(object sender, EventArgs e)
        {
        }

        protected virtual void Page_Init(object sender, EventArgs e)
        {
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Globals.User))
            {
                FormsAuthentication.RedirectToLoginPage();
                Response.End();
                return;
            }
            if (IdPrava != 0 && !Prava.PravaAkce.PristupPovolen(IdPrava))
                throw new System.Web.HttpException(403, ReadGlobalResource.ZmenaTextu("[%Nemáte oprávnění pro přístup na tuto stránku%]."));
        }

        protected virtual void Page_LoadComplete(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets the employee the page works with; called by OsCisloZmena.Nastavit through
        /// reflection.
        /// </summary>
        public void OsCisloNastav(decimal os_cislo)
        {
            Systemizace.StrPracPom old = new Systemizace.StrPracPom { OsCislo = Globals.OsCislo };
            Globals.OsCislo = os_cislo;
            OsCisloChanged?.Invoke(this, new OsCisloChangedEventArgs(old, new Systemizace.StrPracPom { OsCislo = os_cislo }));
        }
    }
}
