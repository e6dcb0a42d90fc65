/*
 * Defines the "garancedopocet" column of a reward sheet. It is read-only and visible, holds an
 * amount of type NATAZENOZMEZD and is tied to the GARANCEDOPOCET wage code through MzdyZapis.
 */
using AlriDor.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaGaranceDopocetPT : PolozkaPT
    {
        public PolozkaGaranceDopocetPT(SablonaPT s)
            : base(s)
        {
            NameId = "garancedopocet";
            Popisek = new VlastnostPopisek("Garance dopočet");
            Editable = new VlastnostEditable(false);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            MzdyZapis = new MzdyZapisPT((int)MzdokodyPTEnum.GARANCEDOPOCET);
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            Typ = TypPolozkyEnum.NATAZENOZMEZD;
        }
    }
}
