/*
 * Defines the "priplateksvatek" column, labelled with code 217. It is a visible amount of type
 * NATAZENOZMEZD under the priplatky second header, and its editability is the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPriplatekSvatekPT : PolozkaPT
    {
        public PolozkaPriplatekSvatekPT(SablonaPT s)
            : base(s)
        {
            NameId = "priplateksvatek";
            Popisek = new VlastnostPopisek("217 - Příplatek svátek");
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.priplatky;
            Typ = TypPolozkyEnum.NATAZENOZMEZD;
            Sablona = s;
        }
    }
}
