namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Kontrola zadaných hodin: počet hodin nesmí být záporný.
    /// </summary>
    public class HodinyValidationPT : NumericValidationPT
    {
        public HodinyValidationPT()
            : base((decimal?)0, null)
        {
        }
    }
}
