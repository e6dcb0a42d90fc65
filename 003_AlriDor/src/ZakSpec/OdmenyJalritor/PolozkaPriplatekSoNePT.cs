/*
 * Defines the "priplateksone" column, labelled with code 222. It is a visible amount of type
 * NATAZENOZMEZD under the priplatky second header, and it does not assign Sablona itself.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPriplatekSoNePT : PolozkaPT
    {
        public PolozkaPriplatekSoNePT(SablonaPT s)
            : base(s)
        {
            NameId = "priplateksone";
            Popisek = new VlastnostPopisek("222 - Příplatek SO + NE");
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.priplatky;
            Typ = TypPolozkyEnum.NATAZENOZMEZD;
        }
    }
}
