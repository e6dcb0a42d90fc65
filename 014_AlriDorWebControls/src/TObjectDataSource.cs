/*
 * An ObjectDataSource subclass visible only inside this assembly; its constructor only calls the
 * base.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Funkce;

namespace AlriDor.WebControls
{
    internal class TObjectDataSource : ObjectDataSource
    {

        public TObjectDataSource()
            : base()
        {
           
        }


    }
}
