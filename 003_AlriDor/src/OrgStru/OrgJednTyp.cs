/*
 * Declares OrgJednTyp; None is 0, so unset values read as None.
 */
namespace AlriDor.OrgStru
{
    public enum OrgJednTyp
    {
        None = 0,
        Kontejner = 1,
        OsobniCislo = 2,
        Stredisko = 3,
        PracMisto = 4,
        OrganizacniJednotka = 5,
    }
}
