/*
 * Holds data only. StructUraz gathers one case as plain fields, most of them strings, plus a
 * UrazZdroj list and a UrazPricina list. UrazZdroje and UrazPriciny put the numbered Sest and Sedm
 * strings into separate small structs. Because StructUraz is a struct, assigning it copies every
 * field, but both copies then point at the same two lists.
 */
namespace AlriDor.LekarskaEvidence
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Data.Common;

    //Struktura vstupnich udaju pro tvorbu exportniho XML pro SSZ
    public struct StructUraz
    {
        public int ident;
        public int evid_cis;
        public string cislo_urazu;
        public decimal os_cislo;
        /// <summary>
        /// datum_narozeni is a string; the same kind of value appears further down as the nullable
        /// DateTime dat_nar, and nothing here keeps the two in step.
        /// </summary>
        public string jmeno, prijmeni, pohlavi, datum_narozeni;
        public string ulice, cislo, psc, obec, adresa_doruceni;
        public string stred, misto;
        /// <summary>
        /// pravid_prac exists both as text and, in the next field, as a bool; whoever fills one has
        /// to fill the other, since the struct does not derive either.
        /// </summary>
        public string pravid_prac;
        public bool pravid_prac_bool;
        public string kvalif;
        public int zam_roky, zam_mesice;
        public DateTime? datum, hodina;
        public int poc_hodin;
        public DateTime? zac_smeny;
        public int poc_osob;
        public string druh_uraz;
        public DateTime? datum_smeny;
        public string cast_tela, navyk_latky, navyk_latky_k;
        public string pracoviste_nazev, pracoviste_ulice, pracoviste_misto, pracoviste_psc, pracoviste_ico,
            pracoviste_okec, pracoviste_cz_nace;
        /// <summary>
        /// zdroj and pricina are list references: a default StructUraz holds null for both, and
        /// copies of the struct share the same lists.
        /// </summary>
        public List<UrazZdroj> zdroj;
        public List<UrazPricina> pricina;
        public string sest;
        /// <summary>
        /// sest_1 to sest_11 are eleven numbered strings beside sest, the same count as Sest1 to
        /// Sest11 in UrazZdroje.
        /// </summary>
        public string sest_1, sest_2, sest_3, sest_4, sest_5, sest_6, sest_7, sest_8, sest_9, sest_10, sest_11;
        public string sedm;
        /// <summary>
        /// sedm_1 to sedm_8 give eight numbered strings beside sedm.
        /// </summary>
        public string sedm_1, sedm_2, sedm_3, sedm_4, sedm_5, sedm_6, sedm_7, sedm_8;
        /// <summary>
        /// Each nullable id from cinn_id to vyjadreni_id sits beside a string of the same stem
        /// (seven pairs), so a case can carry an id, a text, both or neither.
        /// </summary>
        public int? cinn_id;
        public string cinn;
        public int? dr_pr_id;
        public string dr_pr;
        public int? dr_zran_id;
        public string dr_zran;
        public int? popis_id;
        public string popis;
        public int? predpis_id;
        public string predpis;
        public int? opatreni_id;
        public string opatreni;
        public int? vyjadreni_id;
        public string vyjadreni;
        /// <summary>
        /// trvani_dpn_kd is a separate nullable int next to the two nullable dates; nothing here
        /// computes it from them.
        /// </summary>
        public DateTime? trvani_dpn_od, trvani_dpn_do;
        public int? trvani_dpn_kd;
        /// <summary>
        /// Datum úmrtí
        /// </summary>
        public DateTime? datum_umrti;
        public DateTime? datum_vystaveni;
        public string postizeny;
        public string svedek1, svedek2, svedek3;
        public string zastupce_z;
        public string zastupce_oo;
        public string zastupce_org;
        public string prac_zaraz;
        public string st_prisl;
        public string dr_zran_d1, dr_zran_d2, dr_zran_d3, cast_tela_d1, cast_tela_d2;
        public string druh_vztahu;
        public string nbsp;

        /// <summary>
        /// Hospitalizace
        /// </summary>
        public string zm_hospit;
        /// <summary>
        /// The zm_ fields sit beside similar fields above: zm_trv_dpn_od, zm_trv_dpn_do and
        /// zm_datum_smrti are nullable dates, while zm_datum_vyst is a string although
        /// datum_vystaveni is a DateTime?.
        /// </summary>
        public DateTime? zm_trv_dpn_od;
        public DateTime? zm_trv_dpn_do;
        public DateTime? zm_datum_smrti;
        /// <summary>
        /// Jiné
        /// </summary>
        public int zm_jine;
        public string zm_datum_vyst;
        public string zm_zastupce_org;
        public string zm_prac_zaraz;

        /// <summary>
        /// Datum narození
        /// </summary>
        public DateTime? dat_nar;

        public string adresa;
        public string pv_rok;
        public string pv_mes;
        public string cis_on;
    }

    //Struktura pro vstup do metody Zdroje
    public struct UrazZdroje
    {
        public string Sest1;
        public string Sest2;
        public string Sest3;
        public string Sest4;
        public string Sest5;
        public string Sest6;
        public string Sest7;
        public string Sest8;
        public string Sest9;
        public string Sest10;
        public string Sest11;
    }

    //Struktura pro vstup do metody Pricina
    public struct UrazPriciny
    {
        public string Sedm1;
        public string Sedm2;
        public string Sedm3;
        public string Sedm4;
        public string Sedm5;
        public string Sedm6;
        public string Sedm7;
    }

}
