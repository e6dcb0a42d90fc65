/*
 * Response wrapper for GetSablony and UlozSablony. Each SablonaZatrzitko pairs a key and display
 * name with the Zatrzeno flag, and the constructor starts with an empty list so Count returns 0.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public class ResultSablony
    {
        public ResultSablony()
        {
            Data = new List<SablonaZatrzitko>();
        }

        public int Count
        {
            get
            {
                return Data.Count;
            }
        }

        public List<SablonaZatrzitko> Data { get; set; }
    }

    public class SablonaZatrzitko
    {
        public bool Zatrzeno { get; set; }
        public string SablonaKey { get; set; }
        public string SablonaNazev { get; set; }
    }
}
