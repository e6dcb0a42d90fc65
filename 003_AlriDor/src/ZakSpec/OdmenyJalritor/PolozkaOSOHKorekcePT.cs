/*
 * Defines the "osohkorekce" column. It is an editable, visible amount under the osoh second
 * header, labelled with SablonaBaseJalritorPT.HeaderOsohKorekce.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaOSOHKorekcePT : PolozkaPT
    {
        public PolozkaOSOHKorekcePT(SablonaPT s)
            : base(s)
        {
            int MaxDuvodKorekceOsoh = 100000;
            NameId = "osohkorekce";
            Popisek = new VlastnostPopisek(SablonaBaseJalritorPT.HeaderOsohKorekce);
            Editable = new VlastnostEditable(true);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            SecondHeader = SecondHeaderEnum.osoh;
            Typ = TypPolozkyEnum.EDITOVATELNA;
            // Entered values are checked against 0 and MaxDuvodKorekceOsoh (100000). For example,
            // 150000 falls outside that range.
            NumericValidation = new NumericValidationPT((decimal?)0, MaxDuvodKorekceOsoh);
            Sablona = s;
        }
    }
}
