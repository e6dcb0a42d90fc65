/*
 * Defines the "resitel_jmeno" column, labelled Řešitel. It is visible, not editable, 200 wide and
 * holds text, with type NESPECIFIKOVANO and no wage code.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaJmenoResitelePT : PolozkaPT
    {
        public PolozkaJmenoResitelePT(SablonaPT s)
            : base(s)
        {
            NameId = "resitel_jmeno";
            Popisek = new VlastnostPopisek("Řešitel");
            Editable = new VlastnostEditable(false);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth(200);
            ObsahHodnoty = ObsahHodnotyPTEnum.TEXT;
            Typ = TypPolozkyEnum.NESPECIFIKOVANO;
        }
    }
}
