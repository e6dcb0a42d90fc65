/*
 * Declares two enums. RadpravaTyp pins each member to an explicit, sparse int, with negatives and
 * zero below the positive kinds, so stored numbers rather than declaration order identify members.
 */
namespace AlriDor.Prava
{
    public enum RadpravaTyp : int
    {
        NEEXISTIJICI_UZIVATEL = -2,
        CHYBA = -1,
        NENACTENO = 0,
        STANDARD = 1,
        SYSTEMIZACE = 2,
        VSICHNI = 3,
        ACTIVEDIRECTORY = 4,
        ACTIVEDIRECTORY_PRIMY = 104,
        RB = 901,
        VICE_ICO = 5,
        ORGSTRU = 6,
        EVIDENCNI_POLOZ = 7,
        ALVEBEX = 902,
        SYSTEMIZACE_PRAC = 102
    }

    public enum ZamykaniTyp
    {
        /// <summary>
        /// Zero is the default, so an unassigned ZamykaniTyp reads as Nenastaveno.
        /// </summary>
        Nenastaveno = 0,
        Uživatel = 1,
        Role = 2,
        RoleStaciJednaZamcena = 3,
        Zjednodusene = 4
    }
}
