/*
 * Defines the "priplateksvateksobota" column, labelled with code 219. It is a visible amount of
 * type NATAZENOZMEZD under the priplatky second header, and its editability is the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPriplatekSvatekSobotaPT : PolozkaPT
    {
        public PolozkaPriplatekSvatekSobotaPT(SablonaPT s)
            : base(s)
        {
            NameId = "priplateksvateksobota";
            Popisek = new VlastnostPopisek("219 - Příplatek svátek sobota");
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
