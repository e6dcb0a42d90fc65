using System;
using System.Web.UI;
using AlriDor.Sluzebky;

namespace ObveRia.Controls
{
    /// <summary>
    /// The travel order (cestovní příkaz) of one business trip, laid out for printing: the trip's header by its
    /// EvCislo from sluz_cesty, or from the request's copy in workfl_sluz_cesty while PozId names a request.
    /// </summary>
    public partial class CestovniPrikaz : UserControl
    {
        public int EvCislo { get; set; }

        public int? PozId { get; set; }

        public void Nacist()
        {
            DV_prikaz.DataSource = SlcHlavicka.Select(PozId > 0 ? "workfl_sluz_cesty" : "sluz_cesty", EvCislo);
            DV_prikaz.DataBind();
        }
    }
}
