/*
 * Defines the "poznamkampt" column. It is an editable text note of type POZNAMKA, 200 wide, and is
 * not visible, unlike the visible "poznamkapt".
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPoznamkaMPT : PolozkaPT
    {
        public PolozkaPoznamkaMPT(SablonaPT s)
            : base(s)
        {
            NameId = "poznamkampt";
            Popisek = new VlastnostPopisek("Poznámka p. Ptáček");
            Editable = new VlastnostEditable(true);
            Visible = new VlastnostVisible(false);
            Width = new VlastnostWidth(200);
            ObsahHodnoty = ObsahHodnotyPTEnum.TEXT;
            Typ = TypPolozkyEnum.POZNAMKA;
            Sablona = s;
        }
    }
}
