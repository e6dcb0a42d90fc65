namespace AlriDor.Prenosy.Banky
{
    /// <summary>
    /// Společný předek údajů, které se dosazují do šablony bankovního souboru (veřejné vlastnosti podle názvu).
    /// </summary>
    public abstract class BankaDataBase
    {
    }
}
