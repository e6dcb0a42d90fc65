namespace AlriDor.Vzdelavani
{
    /// <summary>
    /// Zdroj (druh) pozadavku na vzdelani v pozadav_funk.druh. Editovatelne zdroje jsou na zacatku,
    /// az po DobrovolnyALzeEditovat; 1 zapisuje pozadavek z katalogu vzdelavani, 9 hodnoceni.
    /// </summary>
    public enum ZdrojPozadavku : short
    {
        NutnyCIS = 0,
        DobrovolnyCIS = 1,
        DobrovolnyALzeEditovat = DobrovolnyCIS,
        Kariera = 8,
        HodnoceniHlavni = 9,
        HodnoceniVedouci = 10,
        HodnoceniPersonalni = 11,
    }
}
