/*
 * Plain data holder for one employment record of an employee, with start date, optional end date
 * and workplace identifiers.
 */
namespace ServiceUtils.ServiceSource.MIVARIX_CORE
{
    using System;

    /// <summary>
    /// Struktura pro výchozí umístění zaměstnance
    /// </summary>
    public struct StructPracPom
    {
        public decimal OsCislo;
        public short? CisloPom;
        public DateTime DatumNastupu;
        /// <summary>
        /// Null means no end date is recorded.
        /// </summary>
        public DateTime? DatumUkonceni;
        public int IdPracMist;
        public string CisloPracMist;
        public string NazevPracMist;
    }
}
