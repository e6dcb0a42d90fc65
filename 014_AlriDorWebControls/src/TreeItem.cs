using System.Web.UI;

namespace AlriDor.WebControls
{
    /// <summary>
    /// An item of a tree, passed by TreeItemEventHandler and TreeItemCommandEventHandler.
    /// </summary>
    public class TreeItem : Control, INamingContainer
    {
    }
}
