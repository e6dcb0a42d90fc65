/*
 * Plain data row that pairs a decimal number with a date and a string code.
 */
using System;

namespace AlriDor.Dochazka
{
    public class ExportPelberexItem
    {
        public decimal OsCislo { get; set; }
        public DateTime Datum { get; set; }
        public string Kod { get; set; }
    }
}
