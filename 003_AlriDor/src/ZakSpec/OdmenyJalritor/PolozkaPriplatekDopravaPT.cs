/*
 * Defines the "priplatekdoprava" column, labelled with code 259. It is a visible amount of type
 * NATAZENOZMEZD under the priplatky second header, and its editability is the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPriplatekDopravaPT : PolozkaPT
    {
        public PolozkaPriplatekDopravaPT(SablonaPT s)
            : base(s)
        {
            NameId = "priplatekdoprava";
            Popisek = new VlastnostPopisek("259 - Příspěvek na dopravu");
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
