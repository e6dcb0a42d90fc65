/*
 * Defines the "prispevekopo" column. It is a visible amount of type NATAZENOZMEZD under the
 * priplatky second header and is tagged with Stat CZ. Its editability is whatever
 * VlastnostEditable() gives by default.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaOPOPT : PolozkaPT
    {
        public PolozkaOPOPT(SablonaPT s)
            : base(s)
        {
            NameId = "prispevekopo";
            Popisek = new VlastnostPopisek("772 - Příspěvek OPO");
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.priplatky;
            Typ = TypPolozkyEnum.NATAZENOZMEZD;
            Stat = new Stat(StatEnumPT.CZ);
            Sablona = s;
        }
    }
}
