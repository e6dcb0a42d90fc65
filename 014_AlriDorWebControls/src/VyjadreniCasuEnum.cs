/*
 * Enumeration of two time display forms: Decimalni as 0 and HodinyMinuty as 1.
 */
namespace AlriDor.WebControls
{
    public enum VyjadreniCasuEnum
    {
        Decimalni = 0,
        HodinyMinuty = 1
    }
}
