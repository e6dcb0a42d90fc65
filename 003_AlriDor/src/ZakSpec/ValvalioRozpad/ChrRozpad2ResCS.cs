using System;
using System.Collections.Generic;

namespace AlriDor.ZakSpec.ValvalioRozpad
{
    /// <summary>
    /// Odpovědi z API pro získání rozpadu daného týdne pro zadaného zaměstnance
    /// </summary>
    public class ChrRozpadRes2
    {
        public ChrRozpadRes2()
        {
            Hlavicka = new List<Tuple<string, string, string>>();
            Telo = new List<Tuple<string, string, string, string, string, string, string>>();
            Strediska = new List<Tuple<string, string>>();
        }

        /// <summary>
        /// Each list is created in the constructor, so a new response never holds null lists.
        /// </summary>
        public List<Tuple<string, string, string>> Hlavicka { get; set; }

        /// <summary>
        /// Jeden řádek jsou hodnoty k jednomu aktivitnímu rozpadu.
        /// </summary>
        /// <remarks>
        /// dim1,dim2,dim3,dim4,stav pomocný text, hodiny, Id strediska
        /// </remarks>
        public List<Tuple<string, string, string, string, string, string, string>> Telo { get; set; }

        /// <summary>
        /// Id strediska, název
        /// </summary>
        public List<Tuple<string, string>> Strediska { get; set; }

    }

    /// <summary>
    /// Like ChrRozpadRes2, but each body row carries the employee and employment keys with the
    /// first three dimensions, and errors are reported through Chyba.
    /// </summary>
    public class ChrRozpadRes3
    {
        public ChrRozpadRes3()
        {
            Hlavicka = new List<Tuple<string, string, string>>();
            Telo = new List<Tuple<decimal, short, string, string, string>>();
            Strediska = new List<Tuple<string, string>>();
        }

        /// <summary>
        /// Informace o týdnu a zaměstnanci
        /// </summary>
        public List<Tuple<string, string, string>> Hlavicka { get; set; }
        /// <summary>
        /// Jeden řádek jsou hodnoty k jednomu aktivitnímu rozpadu
        /// </summary>
        /// <remarks>
        /// os_cislo, cislo_pom, dim1, dim2, dim3
        /// </remarks>
        public List<Tuple<decimal, short, string, string, string>> Telo { get; set; }
        /// <summary>
        /// Id strediska, název
        /// </summary>
        public List<Tuple<string, string>> Strediska { get; set; }

        public string Chyba { get; set; }
    }
}
