using System.Web.UI.WebControls;

namespace AlriDor.WebControlsAlone
{
    /// <summary>
    /// Menu whose items drop down from one root item.
    /// </summary>
    public class DropDownMenu : Menu
    {
        public DropDownMenu()
        {
            Orientation = Orientation.Horizontal;
            StaticDisplayLevels = 1;
        }
    }
}
