/*
 * Defines the "premiekorekce" column, an editable, visible amount. The caller chooses its second
 * header and the wage code it is recorded under, with SAZBA as the value type.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// hodnota premiek po korekci - editacni policko zadavatele/garanta/vedouciho pro prevedeni na stat.
    /// </summary>
    public class PolozkaPremieKorekce : PolozkaPT
    {
        public PolozkaPremieKorekce(SablonaPT s, SecondHeaderEnum sh, int mzd_kod)
            : base(s)
        {
            const int MaxDuvodKorekce = 100000;
            
            NameId = "premiekorekce";
            Popisek = new VlastnostPopisek("Prémie po korekci");
            Editable = new VlastnostEditable(true);
            Visible = new VlastnostVisible(true);
            Width = new VlastnostWidth();
            ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA;
            MzdyZapis = new MzdyZapisPT(mzd_kod, TypHodnotyZapisMzdyPTEnum.SAZBA);
            SecondHeader = sh;
            Typ = TypPolozkyEnum.EDITOVATELNA;
            DuvodValidation = new DuvodValidationPremiePoKorekciPT();
            // Values must pass both the reason check of DuvodValidationPremiePoKorekciPT and the
            // numeric bounds of 0 and MaxDuvodKorekce (100000). For example, 120000 is out of
            // range.
            NumericValidation = new NumericValidationPT((decimal?)0, MaxDuvodKorekce);
        }
    }
}
