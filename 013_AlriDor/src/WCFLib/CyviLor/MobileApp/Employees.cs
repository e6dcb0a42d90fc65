/*
 * Data shapes for the mobile application's employee list. The list is grouped under a surname
 * letter, and each employee carries nested lists of employment relations, languages, education and
 * notes. The classes hold no logic.
 */
using System;
using System.Collections.Generic;

namespace WCFLib.CyviLor.MobileApp
{
    /// <summary>
    /// Employees whose surname starts with one letter, as the mobile application lists them.
    /// </summary>
    public class Employees
    {
        /// <summary>
        /// The lowercase names letter and zamci are kept as they stand.
        /// </summary>
        public string letter { get; set; }
        public List<Employee> zamci { get; set; }
    }

    public class Employee
    {
        public decimal OsCislo { get; set; }
        public string Prijmeni { get; set; }
        public string Jmeno { get; set; }
        /// <summary>
        /// DatumNastupu is not nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DatumNastupu { get; set; }
        public string TrvaleBydliste { get; set; }
        public string PrechodneBydliste { get; set; }
        public string RodinStav_text { get; set; }
        public string KmenStr_text { get; set; }
        public string ZP_text { get; set; }
        public string EmailVyplListek { get; set; }
        public string EmailDoPrace { get; set; }
        public string MobilDoPrace { get; set; }
        public string NalehavyPripad { get; set; }
        public string TelefonDoPrace { get; set; }
        /// <summary>
        /// These four lists have no initializer and are null until assigned, so readers must allow
        /// for null as well as empty.
        /// </summary>
        public List<PracPom> Pomery { get; set; }
        public List<Jazyky> Jazyky { get; set; }
        public List<Vzdelani> Vzdelani { get; set; }
        public List<Poznamky> Poznamky { get; set; }
    }

    public class PracPom
    {
        public short CisloPom { get; set; }
        public string DruhPom_text { get; set; }
        public string PovFunkce_text { get; set; }
        public string PracStr_text { get; set; }
        public string TypKal_text { get; set; }
        /// <summary>
        /// Smena is null when no shift is given.
        /// </summary>
        public short? Smena { get; set; }
        public DateTime DatumNastupu { get; set; }
        /// <summary>
        /// ZkDoba is nullable, unlike DatumNastupu above, so a missing trial period stays null.
        /// </summary>
        public DateTime? ZkDoba { get; set; }
        public string DobaUvazku_text { get; set; }
        /// <summary>
        /// IdPracmist is 0 when it is not set.
        /// </summary>
        public int IdPracmist { get; set; }
    }

    public class Jazyky
    {
        public string Jazyk { get; set; }
        public string Stupen { get; set; }
        public string DruhZkousky { get; set; }
    }

    public class Vzdelani
    {
        public string OborNazev { get; set; }
        public string Obor { get; set; }
        /// <summary>
        /// RokUkonc is null when the completion year is unknown.
        /// </summary>
        public short? RokUkonc { get; set; }
        public string Stupen { get; set; }
        public string StupenNazev { get; set; }
    }

    public class Poznamky
    {
        public string Hlavicka { get; set; }
        public string Obsah { get; set; }
    }
}
