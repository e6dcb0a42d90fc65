/*
 * Enumerations for the rights area. Agenda lists named agendas, AgendaTyp sorts them into three
 * kinds with explicit values 1 to 3, and RadpravaParam chooses between NIC and PO_POMERECH.
 */
namespace AlriDor.Prava
{
    using System.Dynamic;
    using System.Data.Common;


    /// <summary>
    /// Members have implicit values 0 to 26 in declaration order, so inserting one renumbers every
    /// later member. Names with double underscores and Czech letters come back from Enum.ToString
    /// exactly as written.
    /// </summary>
    public enum Agenda
    {
        dohody_valnetec,
        Evidence__Evidence_zaměstnanců,
        Evidence__Pracovní_poměry,
        Evidence__Služební_cesty__Cestovní_příkazy,
        Evidence__Zákaznické_speciality__Prémie,
        Mzdy__Doplatky,
        Mzdy__Hromadný_příkaz,
        Mzdy__Mzdové_číselníky__Mzdové_položky,
        Mzdy__Nepřítomnosti,
        Mzdy__Odměny_a_prémie,
        Mzdy__Platby,
        Mzdy__Pořizování_dat,
        Mzdy__Příplatky,
        Mzdy__Stravné,
        Mzdy__Vyúčtování_zaměstnanců,
        Mzdy__Zpracování_brutto,
        Mzdy__Změny_os_hodnocení,
        Portál__Požadavky_na_odměny,
        pracovní_poměry_mvčr,
        Přenos_dat_z_výroby,
        služební_poměry,
        Evidence_Služební_cesty__Cestovní_příkazy__Vyúčtování,
        Evidence__Služební_cesty__Cestovní_příkazy__Vyúčt____do_akt____obd___,
        Mzdy__Pořizování_směn__Pořizování_směn,
        Portál__Ujeté_km,
        ExtracastkyVZA,
        Generální_zámek____automatické_zamknutí_agend_během_procesu_měsíční_závěrky____
    };

    /// <summary>
    /// No member is 0, so a default AgendaTyp value matches none of the names.
    /// </summary>
    public enum AgendaTyp
    {
        /// <summary>
        /// 1 ... Mzdy, nutno uchovávat pro dokumentování.
        /// </summary>
        MZ = 1,
        /// <summary>
        /// 2 ... Evidenční, nutno uchovávat pro dokumentování.
        /// </summary>
        EV = 2,
        /// <summary>
        /// 3 ... Generální.
        /// </summary>
        GE = 3

    };

    public enum RadpravaParam { NIC, PO_POMERECH }
}
