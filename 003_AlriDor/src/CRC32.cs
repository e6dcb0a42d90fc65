using System.Text;

namespace AlriDor
{
    /// <summary>
    /// Stand-in for the checksum behind the keys of paid extensions (RA_keys.of_GenerateKey). The
    /// checksum itself is not written: of_Compute always gives 0, which of_NumToKey turns into no
    /// key, so no row of the ra table is ever accepted and the licence check stays in force.
    /// </summary>
    public static class CRC32
    {
        public static uint of_Compute(string text, Encoding encoding)
        {
            return 0;
        }
    }
}
