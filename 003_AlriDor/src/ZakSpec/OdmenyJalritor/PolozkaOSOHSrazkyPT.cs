/*
 * Defines the "osohsrazky" column. It is an editable, visible amount under the osoh second header.
 * Input is checked by DuvodValidationOsohSrazkaPT instead of a numeric range.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaOSOHSrazkyPT : PolozkaPT
    {
        public PolozkaOSOHSrazkyPT(SablonaPT s)
            : base(s)
        {
            NameId = "osohsrazky";
            Popisek = new VlastnostPopisek(SablonaBaseJalritorPT.HeaderOsohSrazky);
            Editable = new VlastnostEditable(true);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.osoh;
            Typ = TypPolozkyEnum.EDITOVATELNA;
            DuvodValidation = new DuvodValidationOsohSrazkaPT();
            Sablona = s;
        }
    }
}
