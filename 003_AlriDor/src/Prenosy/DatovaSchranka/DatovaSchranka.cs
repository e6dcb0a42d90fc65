/*
 * Declares an empty public class with no members or behavior.
 */
namespace AlriDor.Prenosy.DatovaSchranka
{
    public class DatovaSchranka
    {
    }
}
