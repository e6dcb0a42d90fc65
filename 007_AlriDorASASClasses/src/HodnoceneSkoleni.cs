/*
 * Declares an empty class with no members or behavior.
 */
namespace AlriDor.AS.ASClasses
{
    public class HodnoceneSkoleni
    {
    }
}
