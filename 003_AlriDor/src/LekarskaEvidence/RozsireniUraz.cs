/*
 * Turns numeric codes into fixed Czech descriptions of an injury's source (UrazZdroj, codes 1 to
 * 11) and cause (UrazPricina, codes 1 to 7), each paired with a Vyplneno flag. It also defines
 * StrukturaUrazu, a flat bag of mutable properties that holds one record together with lists of
 * such sources and causes. Nothing here reads or fills StrukturaUrazu, so callers set its
 * properties directly. ZdrojeUrazu has the same three members as UrazZdroj, but as unchecked
 * settable properties, so a value copied into it keeps whatever code and text it had. PricinyUrazu
 * only holds seven strings and has no logic.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.LekarskaEvidence {
    /// <summary>
    /// As a value type, default(UrazZdroj) or new UrazZdroj() skips the constructor and leaves
    /// CisloZdroje at 0 and Zdroj null, which is outside the checked range.
    /// </summary>
    public struct UrazZdroj {
        public Int32 CisloZdroje;
        public bool Vyplneno;
        public string Zdroj;

        /// <summary>
        /// Rejects codes outside 1 to 11 with a plain Exception before any field is set, then picks
        /// the text by code; Vyplneno is stored as passed and is not tied to the code.
        /// </summary>
        public UrazZdroj(Int32 CisZdroje, bool Vyplneno) {
            if (CisZdroje < 1 || CisZdroje > 11) {
                throw new Exception("Parametr číslo zdroje úrazu je mimo rozsah");
            }
            this.CisloZdroje = CisZdroje;
            // Code 10 has no case and lands in default, so UrazZdroj(10, true) gets the
            // unspecified-source text, while 1 to 9 and 11 each have their own text.
            switch (CisZdroje) {
                case 1: { this.Zdroj = "dopravní prostředek"; break; }
                case 2: { this.Zdroj = "kontakt se strojním zařízením nebo jeho částí"; break; }
                case 3: { this.Zdroj = "materiál, břemena, předměty (pád, přiražení, odlétnutí, náraz, zavalení)"; break; }
                case 4: { this.Zdroj = "pád na rovině, z výšky, do hloubky, propadnutí"; break; }
                case 5: { this.Zdroj = "nástroj, přístroj, nářadí"; break; }
                case 6: { this.Zdroj = "průmyslové škodliviny, chemické látky, biologické činitele"; break; }
                case 7: { this.Zdroj = "horké látky a předměty, oheň a výbušniny"; break; }
                case 8: { this.Zdroj = "stroje hnací, pomocné, obráběcí, pracovní"; break; }
                case 9: { this.Zdroj = "lidé, zvířata nebo přírodní živly"; break; }
                case 11: { this.Zdroj = "elektrická energie"; break; }
                default: { this.Zdroj = "jiný blíže nespecifikovaný zdroj"; break; }
            }
            this.Vyplneno = Vyplneno;
        }
    }

    /// <summary>
    /// Like UrazZdroj, its parameterless default leaves CisloPriciny at 0 and Pricina null without
    /// running the range check.
    /// </summary>
    public struct UrazPricina {
        public Int32 CisloPriciny;
        public bool Vyplneno;
        public string Pricina;

        /// <summary>
        /// Accepts 1 to 7 only and throws a plain Exception otherwise; the cases cover 1 to 6, so 7
        /// is the only valid code that reaches default and gets the unspecified-reason text.
        /// </summary>
        public UrazPricina(Int32 CisPriciny, bool Vyplneno) {
            if (CisPriciny < 1 || CisPriciny > 7) {
                throw new Exception("Parametr číslo příčiny úrazu je mimo rozsah");
            }
            this.CisloPriciny = CisPriciny;
            switch (CisPriciny) {
                case 1: { this.Pricina = "pro poruchu nebo vadný stav některého z prostředků zdrojů úrazu"; break; }
                case 2: { this.Pricina = "pro špatně nebo nedostatečně odhadnuté ririko"; break; }
                case 3: { this.Pricina = "pro závady na pracovišti"; break; }
                case 4: { this.Pricina = "pro nedostatečné osobní zajištění zaměstnance včetně osobních ochranných pracovních prostředků"; break; }
                case 5: { this.Pricina = "pro porušení pracovní kázně postiženým"; break; }
                case 6: { this.Pricina = "pro nepředvídatelné riziko práce nebo selhání lidského činitele"; break; }
                default: { this.Pricina = "pro jiný blíže nespecifikovaný důvod"; break; }
            }
            this.Vyplneno = Vyplneno;
        }
    }

    /// <summary>
    /// Holds one record as public get/set properties with no validation or defaults beyond the
    /// language's: strings and lists start null, non-nullable DateTime members such as
    /// zm_trv_dpn_od start at DateTime.MinValue, and Int32 and decimal members start at zero.
    /// </summary>
    public class StrukturaUrazu {
        public Int32 ident { get; set; }
        public Int32 evid_cis { get; set; }
        public string cislo_urazu { get; set; }
        public decimal os_cislo { get; set; }
        public string jmeno { get; set; }
        public string prijmeni { get; set; }
        public string pohlavi { get; set; }
        public string datum_narozeni { get; set; }
        public string ulice { get; set; }
        public string cislo { get; set; }
        public string psc { get; set; }
        public string obec { get; set; }
        public string stred { get; set; }
        public string adresa_doruceni { get; set; }
        public string misto { get; set; }
        public string pravid_prac { get; set; }
        public string pracoviste_nazev { get; set; }
        public string pracoviste_ulice { get; set; }
        public string pracoviste_misto { get; set; }
        public string pracoviste_psc { get; set; }
        public string pracoviste_okec { get; set; }
        public string kvalif { get; set; }
        public Nullable<int> zam_roky { get; set; }
        public Nullable<int> zam_mesice { get; set; }
        public Nullable<DateTime> datum { get; set; }
        public Nullable<DateTime> hodina { get; set; }
        public decimal poc_hodin { get; set; }
        public Nullable<DateTime> zac_smeny { get; set; }
        public Int32 poc_osob { get; set; }
        public Nullable<DateTime> datum_smeny { get; set; }
        public string druh_uraz { get; set; }
        /// <summary>
        /// Sources are kept as the ZdrojeUrazu class while causes are kept as the UrazPricina
        /// struct, so code filling both must convert UrazZdroj values into ZdrojeUrazu but can add
        /// cause structs directly.
        /// </summary>
        public List<ZdrojeUrazu> zdrojobs { get; set; }
        /// <summary>
        /// Elements are struct copies, so pricinaobs[i].Vyplneno = x does not compile on a List
        /// indexer; changing a flag means reading the item, changing the copy and storing it back
        /// at the same index.
        /// </summary>
        public List<UrazPricina> pricinaobs { get; set; }
        public Nullable<int> cinn_id { get; set; }
        public string cinn { get; set; }
        public Nullable<int> dr_pr_id { get; set; }
        public string dr_pr { get; set; }
        public Nullable<int> dr_zran_id { get; set; }
        public string dr_zran { get; set; }
        public Nullable<int> popis_id { get; set; }
        public string popis { get; set; }
        public Nullable<int> predpis_id { get; set; }
        public string predpis { get; set; }
        public string pracoviste_ico { get; set; }
        public string pracoviste_cz_nace { get; set; }
        /// <summary>
        /// sest is followed by eleven numbered fields, the same count as the source codes UrazZdroj
        /// accepts.
        /// </summary>
        public string sest { get; set; }
        public string sest_1 { get; set; }
        public string sest_2 { get; set; }
        public string sest_3 { get; set; }
        public string sest_4 { get; set; }
        public string sest_5 { get; set; }
        public string sest_6 { get; set; }
        public string sest_7 { get; set; }
        public string sest_8 { get; set; }
        public string sest_9 { get; set; }
        public string sest_10 { get; set; }
        public string sest_11 { get; set; }
        /// <summary>
        /// sedm is followed by eight numbered fields, one more than the seven cause codes
        /// UrazPricina accepts and the seven fields of PricinyUrazu.
        /// </summary>
        public string sedm { get; set; }
        public string sedm_1 { get; set; }
        public string sedm_2 { get; set; }
        public string sedm_3 { get; set; }
        public string sedm_4 { get; set; }
        public string sedm_5 { get; set; }
        public string sedm_6 { get; set; }
        public string sedm_7 { get; set; }
        public string sedm_8 { get; set; }
        /// <summary>
        /// The trvani_dpn_ dates are nullable and can stay unset, whereas the zm_ dates further
        /// down are plain DateTime and always carry a value, DateTime.MinValue when never assigned.
        /// </summary>
        public Nullable<System.DateTime> trvani_dpn_od { get; set; }
        public Nullable<System.DateTime> trvani_dpn_do { get; set; }
        public Nullable<int> trvani_dpn_kd { get; set; }
        public Nullable<System.DateTime> datum_umrti { get; set; }
        public string cast_tela { get; set; }
        public string navyk_latky { get; set; }
        public string navyk_latky_k { get; set; }
        public Nullable<int> opatreni_id { get; set; }
        public string opatreni { get; set; }
        public Nullable<int> vyjadreni_id { get; set; }
        public string vyjadreni { get; set; }
        public string zm_hospit { get; set; }
        public DateTime zm_trv_dpn_od { get; set; }
        public DateTime zm_trv_dpn_do { get; set; }
        public DateTime zm_datum_smrti { get; set; }
        public Int32 zm_jine { get; set; }
        public DateTime datum_vystaveni { get; set; }
        public string postizeny { get; set; }
        public string svedek1 { get; set; }
        public string svedek2 { get; set; }
        public string svedek3 { get; set; }
        public string zastupce_z { get; set; }
        public string zastupce_oo { get; set; }
        public string zastupce_org { get; set; }
        public string prac_zaraz { get; set; }
        public string st_prisl { get; set; }
        public string dr_zran_d1 { get; set; }
        public string dr_zran_d2 { get; set; }
        public string dr_zran_d3 { get; set; }
        public string cast_tela_d1 { get; set; }
        public string cast_tela_d2 { get; set; }
        public string druh_vztahu { get; set; }
        public string nbsp { get; set; }
        public string zm_datum_vyst { get; set; }
        public string zm_zastupce_org { get; set; }
        public string zm_prac_zaraz { get; set; }
        public string cis_on { get; set; }

    }

    /// <summary>
    /// Settable counterpart of UrazZdroj with no range check, so CisloZdroje and Zdroj may disagree
    /// or fall outside 1 to 11 if set separately.
    /// </summary>
    public class ZdrojeUrazu {
        public Int32 CisloZdroje { get; set; }
        public bool Vyplneno { get; set; }
        public string Zdroj { get; set; }
    }

    /// <summary>
    /// Seven public string fields, all null until assigned; nothing shown links them to UrazPricina
    /// codes or to the sedm_ properties.
    /// </summary>
    public class PricinyUrazu {
        public string Sedm1;
        public string Sedm2;
        public string Sedm3;
        public string Sedm4;
        public string Sedm5;
        public string Sedm6;
        public string Sedm7;
    }
}
