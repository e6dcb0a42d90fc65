using System;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Jeden podnik (vlastni 'vl' nebo sesterska 'sh' osoba) tak, jak ho vraci CisPodniky.VsechnyPodniky.
    /// </summary>
    public struct str_podnik
    {
        public string ico;
        public string ico_ext;
        public string nazev;
        public int id_podniku;
        public DateTime? obd_ukonc;
        public string typ;
    }

    /// <summary>
    /// Adresa podniku tak, jak ji vraci CisPodniky.Adresa.
    /// </summary>
    public struct str_adresa
    {
        public string ulice;
        public string cislo_domu;
        public string misto;
        public string psc;
    }
}
