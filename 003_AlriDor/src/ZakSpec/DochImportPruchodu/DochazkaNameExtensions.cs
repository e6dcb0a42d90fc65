/*
 * Maps each DochazkaNameOrUloha value to a display name: Anet and Cominfo get their own names, and
 * every other value gets an empty string.
 */
using static AlriDor.ZakSpec.DochImportPruchodu.DochImportPruchodu;
namespace AlriDor.ZakSpec.DochImportPruchodu;

public static class DochazkaNameExtensions
{
    /// <summary>
    /// Writing dch.ToString() runs the enum's own instance ToString, because instance methods win
    /// over extensions; this mapping runs only when called as DochazkaNameExtensions.ToString(dch).
    /// </summary>
    public static string ToString(this DochazkaNameOrUloha dch)
    {
        switch (dch)
        {
            case DochazkaNameOrUloha.Anet:
                return "Anet";
            case DochazkaNameOrUloha.Cominfo:
                return "Cominfo";
            default:
                return string.Empty;
        }
    }
}
