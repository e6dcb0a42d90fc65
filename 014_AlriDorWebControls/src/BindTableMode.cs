/*
 * Enumeration of the two table binding modes: ReadOnly as 0 and Edit as 1.
 */
namespace AlriDor.WebControls
{
    public enum BindTableMode
    {
        ReadOnly = 0,
        Edit = 1
    }
}
