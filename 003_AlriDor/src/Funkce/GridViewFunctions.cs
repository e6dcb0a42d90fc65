/*
 * Finds the position of the first GridView column whose ToString text equals the given name, and
 * returns -1 when none matches.
 */
using AlriDor.Extensions;
using System.Web.UI.WebControls;

namespace AlriDor.Funkce
{
    public class GridViewFunctions
    {

        public static int GetColumnIndex(GridView grid, string anazev)
        {
            for (int i = 0; i < grid.Columns.Count; i++)
                if (grid.Columns[i].ToString() == anazev) return i;
            return -1;
        }
    }
}
