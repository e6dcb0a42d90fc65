/*
 * Interface adding a SetDirty method to ASP.NET's IStateManager.
 */
using System.Web.UI;

namespace AlriDor.WebControls
{
    public interface IStateManagedItem : IStateManager
    {
        void SetDirty();
    }
}
