using System;
using System.Collections.Generic;

namespace AlriDor.Prenosy.SAP.Mirotra
{
    /// <summary>
    /// Osobní údaje zaměstnance.
    /// </summary>
    public class PersonalData
    {
        /// <summary>
        /// Osobní číslo zaměstnance.
        /// </summary>
        public decimal osCislo;

        /// <summary>
        /// Jméno zaměstnance.
        /// </summary>
        public string jmeno;

        /// <summary>
        /// Příjmení zaměstnance.
        /// </summary>
        public string prijmeni;

        /// <summary>
        /// Rodné jméno.
        /// </summary>
        public string rodneJmeno;

        /// <summary>
        /// Datum nástupu.
        /// </summary>
        public DateTime datumNastupu;

        /// <summary>
        /// Datum ukončení. 
        /// </summary>
        public DateTime? datumVystupu;

        /// <summary>
        /// Rodné číslo zaměstnance.
        /// </summary>
        public string rodneCislo;

        /// <summary>
        /// Státní příslušnost zaměstnance.
        /// </summary>
        public string stPrisl;
    }

    /// <summary>
    /// Pracovní smlouva.
    /// </summary>
    public class Contract
    {
        /// <summary>
        /// Osobní číslo zaměstnance.
        /// </summary>
        public decimal osCislo;

        /// <summary>
        /// Pořadové číslo smlouvy.
        /// </summary>
        public short cisloPom;

        /// <summary>
        /// Datum nástupu (začátek platnosti smlouvy).
        /// </summary>
        public DateTime datumNastupu;

        /// <summary>
        /// Datum ukončení (konec platnosti smlouvy).
        /// </summary>
        public DateTime? datumUkonceni;

        /// <summary>
        /// Id pracovního místa.
        /// </summary>
        public int? idPracMist;

        /// <summary>
        /// Č. pracovního místa.
        /// </summary>
        public string cisPracMist;

        /// <summary>
        /// Skupina zařazení do pracovního místa.
        /// </summary>
        public string skupPrac;
    }

    /// <summary>
    /// Kombinace informačních objektů osobních údajů a pracovních smluv.
    /// </summary>
    public class Employee
    {
        /// <summary>
        /// Informační objekt osobních údajů.
        /// </summary>
        public PersonalData personalData;

        /// <summary>
        /// Informační objekt pracovních smluv.
        /// </summary>
        public List<Contract> contractData;
    }


}
