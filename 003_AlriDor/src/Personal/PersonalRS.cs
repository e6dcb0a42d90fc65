namespace AlriDor.Personal
{
    using DORDEREN.Classes;
    using DORDEREN.Report;
    using static DORDEREN.Report.RptUtils;
    using System;
    using DORDEREN.Interface;
    using System.Dynamic;
    using System.Data.Common;
    using static DORDEREN.Util;
    using static DORDEREN.Classes.DAL;

    /// <summary>
    /// One family member of an employee; datum_narozeni is nullable for unknown dates.
    /// </summary>
    public struct StrRodPrisl {
        public int id_rod_prisl;
        public decimal os_cislo;
        public string vztah;
        public string jmeno, prijmeni, rodne_jmeno, rodne_cislo;
        public DateTime? datum_narozeni; 
        public string ulice_trv, misto_trv, psc_trv;
        public string jmeno_datum_narozeni;
    }

    /// <summary>
    /// Tax relief row for a family member; null sleva_do means no end date.
    /// </summary>
    public struct StrRodPrislSleva {
        public int id_rod_prisl;
        public string sleva;
        public DateTime? sleva_od, sleva_do;
        public short? poradi;
        public string popis;
    }
}
