/*
 * Declares two enums; in VYROVNAVACI_OBDOBI_TYP, CASNEUS is an alias of MESICNI (both 0) and
 * ZadneVyrovnavaci is -1.
 */
namespace AlriDor.Funkce
{
    using System.Dynamic;

    public enum PredchazejiciNeboNasledujiciSmenaEnum
    {
        Nespecifikovano = 0,
        PredchazejiciSmena = 1,
        NasledujiciSmena = 2
    }
    public enum VYROVNAVACI_OBDOBI_TYP { MESICNI = 0, TYDENNI = 1, CASNEUS = MESICNI, ZadneVyrovnavaci = -1 };
}
