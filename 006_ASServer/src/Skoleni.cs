/*
 * Plain record of public fields: a person's number and name parts, a code with its text, and an
 * end date.
 */
using System;

namespace ASServer
{
    public class Skoleni
    {
        public decimal os_cislo;
        public string cis_osve;
        public string text_osve;
        public DateTime plati_do;
        public string titul;
        public string jmeno;
        public string prijmeni;
        public string titul_za;
    }
}
