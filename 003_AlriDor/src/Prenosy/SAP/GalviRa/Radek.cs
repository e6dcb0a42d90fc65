/*
 * Holds 25 public string fields in an internal struct visible only inside its assembly. Even
 * fields named like dates or amounts, such as datum_nastupu, hod_uvaz and tarif_plati_od, stay
 * unparsed text, so converting and checking them falls to whatever code reads the struct.
 */
namespace AlriDor.Prenosy.SAP.GalviRa
{
    internal struct Radek
    {
        public string rodne_cislo;
        public string stat_adr;
        public string tr_ulice;
        public string tr_cislo;
        public string misto_trv;
        public string psc_trv;
        public string jmeno;
        public string prijmeni;
        public string st_prisl;
        public string rodin_stav;
        public string evid_cislo;
        public string stat_nar;
        public string misto_narozeni;
        public string postup_plati_od;
        public string typ_mzdy;
        public string hod_uvaz;
        public string smluv_pom_uv;
        public string pozice;
        public string pozice_plati_od;
        public string prac_str;
        public string datum_nastupu;
        public string datum_ukonc;
        public string tarif;
        public string druh_pom_j;
        public string tarif_plati_od;
    }
}
