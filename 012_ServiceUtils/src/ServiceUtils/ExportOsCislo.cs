/*
 * Groups plain value-type records. ExportOsCislo bundles nullable keys, text fields, a change
 * date, an ExportItemStav, one ExportOsCisloItem and a Platnost, so assigning one copies every
 * field.
 */
using System;

namespace ServiceUtils
{
    public struct ExportOsCisloItem
    {
        public string Stare;
        public string Nove;
        public string Vyznam;
        public string Sloupec;
    }

    public struct Platnost
    {
        public DateTime? platnost_od;
        public DateTime? platnost_do;
        public bool isPlatnost;
    }

    public struct ExportOsCislo
    {
        public decimal? OsCislo;
        public short? Cislo_pom;
        public string Tabulka;
        public string Podminka;
        public string UpresZdroje;
        public DateTime DatumZmeny;
        public ExportItemStav Stav;
        public ExportOsCisloItem Polozky;

        /// <summary>
        /// Left unset, both dates are null and isPlatnost is false.
        /// </summary>
        public Platnost platnost;
        public DateTime VObdobi;
    }
}
