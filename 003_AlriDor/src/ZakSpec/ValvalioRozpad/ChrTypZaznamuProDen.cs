/*
 * Names per-day record kinds; implicit values run from 0 to 3.
 */
namespace AlriDor.ZakSpec.ValvalioRozpad
{
    public enum ChrTypZaznamuProDen
    {
        HodinyZDochazky,
        NevykazaneHodiny,
        ProjektPrvek,
        StavSchvaleni
    }
}
