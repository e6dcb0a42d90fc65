namespace AlriDor.Odmenysl
{
    using System.Dynamic;
    using System.Data.Common;
    using System.Web.Hosting;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Single-letter codes compared as strings, so each code must stay unique and keep its exact
    /// case.
    /// </summary>
    public static class PorizPolozkaInformovatEnum
    {
        /// <summary>
        ///     Chce vědět o zákazu zdvojového porizování (porizovák).
        /// </summary>
        public const string ZakazDuplicitnihoPorizovani = "z";

        /// <summary>
        ///     Chce vědět kolik je jiných požadavků a sumu jejich částek v měně porizovaného (počet_aktivních).
        /// </summary>
        public const string PocetJinychPozadavkuASumy = "c";

        /// <summary>
        ///     Chce vědět kolik je jiných porizených požadavků a jaký je stav (proces_stav).
        /// </summary>
        public const string PocetJinychPozadavku = "p";
    }
}
