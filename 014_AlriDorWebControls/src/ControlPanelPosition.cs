/*
 * Enumeration of where a control panel is placed: None or TitleRow.
 */
namespace AlriDor.WebControls
{
    public enum ControlPanelPosition
    {
        None = 0,
        TitleRow = 1
    }
}
