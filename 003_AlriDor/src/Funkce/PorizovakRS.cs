namespace AlriDor.Funkce
{
    using DORDEREN.Classes;
    using DORDEREN.Report;
    using DORDEREN.Interface;
    using System.Dynamic;
    using static DORDEREN.Util;
    using static DORDEREN.Classes.DAL;

    /// <summary>
    /// Zero means neither the previous nor the next shift was chosen.
    /// </summary>
    public enum PredchazejiciNeboNasledujiciSmenaEnum
    {
        Nespecifikovano = 0,
        PredchazejiciSmena = 1,
        NasledujiciSmena = 2
    }
    /// <summary>
    /// Monthly is zero, so an unset value means a monthly balancing period.
    /// </summary>
    public enum VYROVNAVACI_OBDOBI_TYP { MESICNI = 0, TYDENNI = 1 };
}
