/*
 * Event handler delegate receiving the sender and an ExportGridButtonArgs instance.
 */
namespace AlriDor.WebControls
{
    public delegate void ExportGridButtonEventHandler(object sender, ExportGridButtonArgs e);
}
