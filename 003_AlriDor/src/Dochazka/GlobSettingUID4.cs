/*
 * Holds the single boolean flag PoznamkyBlob, which callers set and read directly.
 */
namespace AlriDor.Dochazka
{
    public class GlobSettingUID4
    {
        public bool PoznamkyBlob { get; set; }
    }
}
