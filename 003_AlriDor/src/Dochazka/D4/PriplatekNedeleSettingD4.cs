/*
 * Sunday bonus setting: whether it is due, and its wage code.
 */
namespace AlriDor.Dochazka.D4
{
    public class PriplatekNedeleSettingD4
    {
        public bool Narok { get; set; }
        public int? MzdKod { get; set; }
    }
}
