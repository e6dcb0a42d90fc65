namespace AlriDor.Extensions
{
    /// <summary>
    /// Rozšíření pro celá čísla.
    /// </summary>
    public static class IntExtensions
    {
        public static bool IsEven(this int cislo)
        {
            return cislo % 2 == 0;
        }
    }
}
