using System.Web.UI.WebControls;

namespace AlriDor.WebControlsAlone
{
    /// <summary>
    /// Panel with a title shown above its content.
    /// </summary>
    public class TitledPanel : Panel
    {
        public string Title
        {
            get { return GroupingText; }
            set { GroupingText = value; }
        }
    }
}
