/*
 * Defines the "poznamkapt" column. It is an editable, visible text note of type POZNAMKA, 200
 * wide, and is the visible counterpart of "poznamkampt".
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPoznamkaPT : PolozkaPT
    {
        public PolozkaPoznamkaPT(SablonaPT s)
            : base(s)
        {
            NameId = "poznamkapt";
            Popisek = new VlastnostPopisek("Poznámka");
            Editable = new VlastnostEditable(true);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth(200);
            ObsahHodnoty = ObsahHodnotyPTEnum.TEXT;
            Typ = TypPolozkyEnum.POZNAMKA;
            Sablona = s;
        }
    }
}
