/*
 * Defines the "prescassvateksobota" column, labelled with code 215. It is a visible amount of type
 * NATAZENOZMEZD under the priplatky second header, and its editability is the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPrescasSvatekSobotaPT : PolozkaPT
    {
        public PolozkaPrescasSvatekSobotaPT(SablonaPT s)
            : base(s)
        {
            NameId = "prescassvateksobota";
            Popisek = new VlastnostPopisek("215 - Přesčas 25% (svátek v sobotu)");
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
