/*
 * Defines the "osohfinal" column. It is a summing amount with an empty label, zero width, Visible
 * false and Zobrazitelna false, tied to the OSOHFINAL wage code. It carries a value and a wage
 * code without being shown.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaOSOHFinalPT : PolozkaPT
    {
        public PolozkaOSOHFinalPT(SablonaPT s)
            : base(s)
        {
            NameId = "osohfinal";
            Popisek = new VlastnostPopisek("");
            Editable = new VlastnostEditable();
            Visible = new VlastnostVisible(false);
            Width = new VlastnostWidth(0);
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            MzdyZapis = new MzdyZapisPT((int)MzdokodyPTEnum.OSOHFINAL);
            Typ = TypPolozkyEnum.SUMACNI;
            Zobrazitelna = false;
            Sablona = s;
        }
    }
}
