/*
 * Defines an editable, visible text column. The caller supplies its label, its maximum text length
 * and an optional reason validator; the shorter constructor passes null for the validator. NameId
 * comes from the static GetNameId, so every instance is "poznamka_prep" and code can name the
 * column without an instance.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class PolozkaPoznamkaPrepisovatelnaPT : PolozkaPT
    {
        public PolozkaPoznamkaPrepisovatelnaPT(SablonaPT s, string popisek, int max_text_length, DuvodValidationPT val)
            : base(s)
        {
            NameId = GetNameId();
            Popisek = new VlastnostPopisek(popisek);
            Editable = new VlastnostEditable(true);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth(200);
            ObsahHodnoty = ObsahHodnotyPTEnum.TEXT;
            Typ = TypPolozkyEnum.EDITOVATELNA;
            MaxTextLength = max_text_length;
            DuvodValidation = val;
        }

        public PolozkaPoznamkaPrepisovatelnaPT(SablonaPT s, string popisek, int max_text_length)
            : this(s, popisek, max_text_length, null)
        {
        }

        public static string GetNameId()
        {
            return "poznamka_prep";
        }
    }
}
