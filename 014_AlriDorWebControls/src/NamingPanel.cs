using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
	/// <summary>Panel, který tvoří vlastní jmenný kontejner.</summary>
	public class NamingPanel : Panel, INamingContainer
	{
	}
}
