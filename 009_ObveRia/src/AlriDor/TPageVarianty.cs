using System;
using System.Web.UI;

namespace AlriDor
{
    /// <summary>Base of the pages about one employee (Globals.OsCislo, set by OsCisloNastav).</summary>
    public class TPageZam : TPage
    {
    }

    /// <summary>Base of the reports (sestavy).</summary>
    public class TSestavaPredek : TPage
    {
        /// <summary>The signed-in user's row rights: which employees' rows the report may show.</summary>
        protected Prava.RadkovePrava RadkovePrava { get { return Globals.RadkovePrava; } }
    }

    /// <summary>
    /// Base of the pages shown before the login (the login pages): no user and no right is
    /// checked.
    /// </summary>
    public class TPrePage : System.Web.UI.Page
    {
        /// <summary>The page signs the user in.</summary>
        public bool IsLoginPage { get; set; }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
        }
    }
}

namespace AlriDor.Klasy
{
    /// <summary>The portal's base page, under the name some pages use.</summary>
    public class TPage : AlriDor.TPage
    {
    }
}

namespace AlriDor.Obecne
{
    /// <summary>Base of the pages opened in a popup window; TitleStranky is the window title.</summary>
    public class TPopUpPage : AlriDor.TPage
    {
        public string TitleStranky { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!string.IsNullOrEmpty(TitleStranky))
                Title = ReadGlobalResource.ZmenaTextu(TitleStranky);
        }
    }
}
