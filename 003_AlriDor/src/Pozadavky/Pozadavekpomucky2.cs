/*
 * Extra aids variant 2 keeps all the request logic. It grants viewing right 554 only with
 * sensitive-request rights, and always uses editing right 555.
 */
using AlriDor.Prava;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// "Extra pomůcky 2"
    /// </summary>
    public class Pozadavekpomucky2 : Pozadavekpomucky
    {

        public Pozadavekpomucky2() : base() { }

        public Pozadavekpomucky2(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni => PravaAkce.PravaNaCitlivePozadavky ? 554 : (int?)null;
        public override int? IdPravaEditace => 555;
    }
}
