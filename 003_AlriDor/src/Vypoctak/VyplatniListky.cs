/*
 * Declares an internal class that has only an empty constructor and no behaviour.
 */
namespace AlriDor.Vypoctak
{
    class VyplatniListky
    {
        public VyplatniListky()
        {

        }
    }
}
