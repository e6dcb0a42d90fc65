/*
 * Defines the "penzprip" column. It is a visible amount of type NATAZENOZMEZD with no second
 * header and no wage code, and its editability is the default one.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPenzPripPT : PolozkaPT
    {
        public PolozkaPenzPripPT(SablonaPT s)
            : base(s)
        {
             NameId = "penzprip";
            Popisek = new VlastnostPopisek("Penzijní připojištění");
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            Typ = TypPolozkyEnum.NATAZENOZMEZD;
            Sablona = s;           
        }
    }
}
