using System;
using System.Collections.Generic;

namespace WCFLib.models
{
    /// <summary>
    /// A business trip request sent by the mobile application (insertSluzebku).
    /// </summary>
    public class SluzCestaModel
    {
        public string Token { get; set; }
        public string Zdroj { get; set; }
        public string Typ { get; set; }
        public DateTime? DatOd { get; set; }
        public DateTime? DatDo { get; set; }
        public string PocMisto { get; set; }
        public string KonMisto { get; set; }
        public string Cil { get; set; }
        public ZemeModel CilZeme { get; set; }
        public string Ucel { get; set; }
        public string DruhDopr { get; set; }
        public List<SpolucestujiciModel> Spolucestujici { get; set; }
    }

    public class ZemeModel
    {
        public string Zeme { get; set; }
    }

    public class SpolucestujiciModel
    {
        public decimal OsCislo { get; set; }
        public string Prijmeni { get; set; }
        public string Jmeno { get; set; }
    }

    /// <summary>
    /// A change of the state of a request in its workflow (zmenaStavuRequests).
    /// </summary>
    public class ZmenaStavu
    {
        public string Token { get; set; }
        public int IdPoz { get; set; }
        public string Stav { get; set; }
        public string Duvod { get; set; }
    }
}
