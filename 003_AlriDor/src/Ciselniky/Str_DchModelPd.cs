/*
 * Holds one public field per column of a dch_model_pd row, with no logic of its own. As a struct
 * it is copied on every assignment and parameter pass, so changing a copy leaves the original
 * unchanged. The nullable fields can carry a column with no value, while the others come out as 0,
 * or null for strings, in a default instance.
 */
using System;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Řádek modelu pracovní doby (dch_model_pd), jak jej čte a zapisuje CisDchModelyPd.
    /// </summary>
    public struct Str_DchModelPd
    {
        /// <summary>
        /// id and cislo are non-nullable, so a default instance has both set to 0.
        /// </summary>
        public int id;
        public int cislo;
        public string nazev;
        /// <summary>
        /// Being nullable, the shift start and end can tell "no value" apart from 0.
        /// </summary>
        public int? zac_smeny;
        public int? kon_smeny;
        public int pres_delka;
        public int pres_inter;
        public string pres_ic;
        public int ranni_od;
        public int odpol_od;
        public int nocni_od;
        public int prislsmeny;
        public short nar_odpol;
        public short nar_nocni;
        public short nar_svat;
        public short nar_sobota;
        public short nar_nedele;
        public int prescas;
        public int? aut_svatek;
        public int? stravne1_po;
        public int? stravne2_po;
        public int? kod_stravneho;
        /// <summary>
        /// cena_stravneho is a nullable decimal, so an unset price stays null rather than 0.
        /// </summary>
        public decimal? cena_stravneho;
        public short? pr_poc_obd;
        public short? pr_mes_od;
        public int? pr_nepl_limit;
        public int? pr_nepl_limit_v;
        public int? pr_odecet_propl;
        public int? pr_nabizet_vse;
        public int? fond_exp;
        public int? gen_cast_dne;
        public int? aut_gen_ne;
        public int? schval_ne;
        public int? gen_kod;
        public short? pf_jiny;
        public string pf_jednotka;
        public int? pf_delka;
        /// <summary>
        /// pf_start_datum is nullable, so a missing date stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? pf_start_datum;
        public int def_model;
        public int pres_inter1;
        public string pr_jednotka;
        public DateTime? pr_start_datum;
        public int pr_delka;
        public int nar_odpol_odpr;
        public int nar_nocni_odpr;
        public int? kod_strav_prisp;
        public decimal? cena_strav_prisp;
        public short? ppd_od;
        public short? ppd_do;
        public short slc_neorez;
        public short pres_delka1;
        public int? zkr_uv_tyden;
        public short riziko;
        public int? mim_premie;
        /// <summary>
        /// odpol_dny and nocni_dny are plain strings whose content this struct does not check.
        /// </summary>
        public string odpol_dny;
        public string nocni_dny;
        public string ext_terminal;
        public string nestruktur_data;
        public int? gen_odpr_doby;
        public int? prichod_zaokr;
        public int? odchod_zaokr;
    }
}
