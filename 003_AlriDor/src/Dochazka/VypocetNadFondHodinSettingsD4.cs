/*
 * Pairs a VypocetNadFondHodinEnum mode with a VypocetNadFondHodinZkraceneUvazky mode. Both are set
 * by the constructor, and only code in the same assembly can change them afterwards.
 */
namespace AlriDor.Dochazka
{
    public class VypocetNadFondHodinSettingsD4
    {
        public VypocetNadFondHodinEnum ZpusobZprac { get; internal set; }
        public VypocetNadFondHodinZkraceneUvazky ZpusobZpracZkraceneUvazky { get; internal set; }

        public VypocetNadFondHodinSettingsD4(VypocetNadFondHodinEnum zpusob, VypocetNadFondHodinZkraceneUvazky zkr_uv)
        {
            ZpusobZprac = zpusob;
            ZpusobZpracZkraceneUvazky = zkr_uv;
        }
    }
}
