/*
 * Delegates for TreeItem events, one of which also takes a command argument string.
 */
namespace AlriDor.WebControls
{
    public delegate void TreeItemCommandEventHandler(TreeItem item, string eventArgument);

    public delegate void TreeItemEventHandler(TreeItem item);
}
