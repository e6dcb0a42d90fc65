/*
 * Defines the "osohvypocteny" column. It is a visible summing amount under the osoh second header,
 * labelled with SablonaBaseJalritorPT.HeaderOsohVypocteny, and its editability is the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaOSOHVypoctenyPT : PolozkaPT
    {
        public PolozkaOSOHVypoctenyPT(SablonaPT s)
            : base(s)
        {
            NameId = "osohvypocteny";
            Popisek = new VlastnostPopisek(SablonaBaseJalritorPT.HeaderOsohVypocteny);
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.osoh;
            Typ = TypPolozkyEnum.SUMACNI;
            Sablona = s;
        }
    }
}
