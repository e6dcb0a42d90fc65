/*
 * Response wrappers for the page methods. One carries a list of PolozkaPTEditace with its Count,
 * and the other carries a single item. Both constructors create Data, so callers can add to it or
 * set its fields straight away.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public class ResultPolozkyVlastnosti
    {
        public ResultPolozkyVlastnosti()
        {
            Data = new List<PolozkaPTEditace>();
        }

        public int Count
        {
            get
            {
                return Data.Count;
            }
        }

        public List<PolozkaPTEditace> Data { get; set; }
    }

    public class ResultPolozkaVlastnostEditace
    {
        public ResultPolozkaVlastnostEditace()
        {
            Data = new PolozkaPTEditace();
        }

        public PolozkaPTEditace Data { get; set; }
    }
}
