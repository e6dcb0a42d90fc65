/*
 * StrRodPrisl and StrRodPrislSleva share the id_rod_prisl key. In StrRodPrislSleva, sleva_od,
 * sleva_do and poradi may be null, and datum_narozeni in StrRodPrisl is nullable too.
 */
namespace AlriDor.Personal
{
    using System;
    using System.Dynamic;
    using System.Data.Common;

    public struct StrRodPrisl {
        public int id_rod_prisl;
        public decimal os_cislo;
        public string vztah;
        public string jmeno, prijmeni, rodne_jmeno, rodne_cislo;
        public DateTime? datum_narozeni; 
        public string ulice_trv, misto_trv, psc_trv;
        public string jmeno_datum_narozeni;
    }

    public struct StrRodPrislSleva {
        public int id_rod_prisl;
        public string sleva;
        public DateTime? sleva_od, sleva_do;
        public short? poradi;
        public string popis;
    }
}
