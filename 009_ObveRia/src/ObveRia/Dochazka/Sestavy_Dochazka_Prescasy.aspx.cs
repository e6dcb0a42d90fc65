/*
 * A page class whose only code is its constructor, which sets IdPrava to 472 for the TPage base
 * class.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using AlriDor;
using AlriDor.WebControls;
using AlriDor.Sestavy;
using Telerik.Web.UI;
using System.Data.SqlClient;
using AlriDor.Extensions;

namespace ObveRia.Dochazka
{
	public class SestavaPrescasy : AlriDor.TPage
	{

		public SestavaPrescasy()
		{
			IdPrava = 472;
		}
	}
}
