/*
 * Defines the "osohsmlouva" column. It is a visible amount of type NATAZENOZMEZD under the osoh
 * second header, labelled with SablonaBaseJalritorPT.HeaderOsohDleSmlouvy, and its editability is
 * the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaOSOHSmlouvaPT : PolozkaPT
    {
        public PolozkaOSOHSmlouvaPT(SablonaPT s)
            : base(s)
        {
            NameId = "osohsmlouva";
            Popisek = new VlastnostPopisek(SablonaBaseJalritorPT.HeaderOsohDleSmlouvy);
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.osoh;
            Typ = TypPolozkyEnum.NATAZENOZMEZD;
            Sablona = s;
        }
    }
}
