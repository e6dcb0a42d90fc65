/*
 * Holds one imported row: an optional row number and OsCislo, three text fields and two decimal
 * amounts. ToString writes each field as Name:value followed by a space, and prints the literal
 * text null for any null nullable or string field.
 */
using System;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class ImportovanaPolozka
    {
        public int? Radek { get; set; }
        public string FileName { get; set; }
        public decimal? OsCislo { get; set; }
        public string KmenStr { get; set; }
        public string Polozka { get; set; }
        public decimal Castka { get; set; }
        public decimal Obrat { get; set; }

        public override string ToString()
        {

            string vystup = "";
            vystup += "Radek:" + (Radek == null? "null" : Radek.Value.ToString())+ " ";
            vystup += "FileName:" + (FileName == null ? "null" : FileName) + " ";
            vystup += "OsCislo:" + (OsCislo == null ? "null" : OsCislo.Value.ToString()) + " ";
            vystup += "KmenStr:" + (KmenStr == null ? "null" : KmenStr) + " ";
            vystup += "Polozka:" + (Polozka == null ? "null" : Polozka) + " ";
            // Castka and Obrat are non-nullable, so they are formatted directly using the current
            // culture. For example, 12.5 prints as "Castka:12.5 " or "Castka:12,5 " depending on
            // that culture.
            vystup += String.Format("Castka:{0} ",Castka);
            vystup += String.Format("Obrat:{0} ", Obrat);

            return vystup;

        }
    }
}
