/*
 * Enumerates the modules checked for each customer. Application modules come first, then, from
 * AsCyviLor onward, modules whose names all begin with As.
 */
namespace AlriDor
{
    /// <summary>
    /// Moduly aplikace a aplikačního serveru, jejichž platnost určuje Zakaznik.HasModul.
    /// </summary>
    public enum AppModul
    {
        /// <summary>
        /// No member has an explicit value, so each takes its position in the list: Portal is 0,
        /// Urad 1, Dochazka_D1 13. Inserting or moving a member renumbers every member after it.
        /// </summary>
        Portal,
        Urad,
        SocialniProgram,
        SluzebniCesty,
        AdaptacniProces,
        ZastupRole,
        Vydaje,
        VybRiz,
        Pomucky,
        PopisyPracovnichMist,
        HodnoceniZamestnancu,
        Tym,
        Dochazka,
        Dochazka_D1,
        Dochazka_D4,
        /// <summary>
        /// AsCyviLor is number 15, directly after Dochazka_D4 at 14.
        /// </summary>
        AsCyviLor,
        AsHodnoceniZamestnancu,
        AsImportMezdDoAx,
        AsImportPlatebDoAx,
        AsImportZamestnancuDoAx,
        AsKonciDobaUrcita,
        AsKonciOsvedceniLekarskeProhlidky,
        AsKonciOsvedceniVzdelavaciAktivity,
        AsKonciZkusebniDoba,
        AsKonciZkusebniDobaPodrizeneho,
        AsNastupNovehoPodrizeneho,
        AsNevyrizeneWorkflowPozadavkyVTerminu,
        AsNoviUchazeciWeb,
        AsPrenosDoAttis,
        AsPrenosDoAx2,
        AsPrenosDoSap,
        AsPrenosUchazecuZlmc,
        AsSablonovaciSystem,
        AsSestavaNovychUchazecu,
        AsUchazeciProdlouzeniSouhlasu,
        AsUkonceniPracovnichPomeru,
        AsVyhodnoceniSkoleni,
        AsVyplatniListky,
        AsVystupZamestnance
    }
}
