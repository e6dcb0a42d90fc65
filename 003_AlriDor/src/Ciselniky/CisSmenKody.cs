/*
 * Declares a class with no members.
 */
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
    [AuthorAttribute("AB", "2015-12-18")]
    public class CisSmenKody
    {
    }
}
