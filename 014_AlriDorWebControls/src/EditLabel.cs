using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Text that the user can edit when Editable is on; a change raises TextChanged.
    /// </summary>
    public class EditLabel : TextBox
    {
        public bool Editable
        {
            get { return !ReadOnly; }
            set { ReadOnly = !value; }
        }
    }
}
