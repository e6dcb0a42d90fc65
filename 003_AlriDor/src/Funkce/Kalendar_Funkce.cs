using System;

using AlriDor.Extensions;

#region Struktury
/// <summary>
/// Each field is nullable short, so null stands for a count that is not known and differs from
/// zero.
/// </summary>
public struct StrMesice
{
    public short? Dny1, Dny2, Dny3, Dny4, DnyCelkem, DnyPrac, Mesic, Rok, Svatky;

}
#endregion

namespace AlriDor.Funkce
{
    #region Struktury
    /// <summary>
    /// Obsahuje Datum a příznak pracovní den, svátek a nepracovní svátek
    /// </summary>
    public struct StrPlanovaciKalendar
    {
        /// <summary>
        /// Datum
        /// </summary>
        public DateTime datum;
        /// <summary>
        /// Je pracovní den
        /// </summary>
        public bool PracDen;
        /// <summary>
        /// Je Svátek
        /// </summary>
        public bool Svatek;
        /// <summary>
        /// Je Nepracovní svátek
        /// </summary>
        public bool NepracSvatek;
    }

    #endregion
}
