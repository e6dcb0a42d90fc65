namespace AlriDor
{
    /// <summary>
    /// Moduly aplikace, které zákazník kupuje; jejich platnost zjišťuje <see cref="Zakaznik.HasModul(AppModul)"/>.
    /// </summary>
    public enum AppModul
    {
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
        AsVyplatniListky,
        AsHodnoceniZamestnancu,
        AsVyhodnoceniSkoleni,
        AsUkonceniPracovnichPomeru,
        AsPrenosUchazecuZlmc,
        AsSestavaNovychUchazecu,
        AsImportMezdDoAx,
        AsImportPlatebDoAx,
        AsImportZamestnancuDoAx,
        AsUchazeciProdlouzeniSouhlasu,
        AsNoviUchazeciWeb,
        AsPrenosDoAttis,
        AsPrenosDoSap,
        AsVystupZamestnance,
        AsKonciZkusebniDoba,
        AsKonciOsvedceniVzdelavaciAktivity,
        AsKonciOsvedceniLekarskeProhlidky,
        AsNevyrizeneWorkflowPozadavkyVTerminu,
        AsPrenosDoAx2,
        AsKonciZkusebniDobaPodrizeneho,
        AsNastupNovehoPodrizeneho,
        AsKonciDobaUrcita,
        AsSablonovaciSystem,
        AsCyviLor
    }
}
