/*
 * Vydej and Vraceni follow NespecifikovanoAsiChyba implicitly as 1 and 2.
 */
namespace AlriDor.Pozadavky
{
    using System.Dynamic;

    using AlriDor.Funkce;

    public enum DlouhodobeZapujceniVozidlaTypOperaceEnum
    {
        NespecifikovanoAsiChyba = 0,
        Vydej,
        Vraceni,
    }
}
