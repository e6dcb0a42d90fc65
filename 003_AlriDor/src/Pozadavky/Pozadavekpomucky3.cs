/*
 * Extra aids variant 3 keeps all the request logic. It grants viewing right 556 only with
 * sensitive-request rights, and always uses editing right 557.
 */
using AlriDor.Prava;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// "Extra pomůcky 3"
    /// </summary>
    public class Pozadavekpomucky3 : Pozadavekpomucky
    {

        public Pozadavekpomucky3() : base() { }

        public Pozadavekpomucky3(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni => PravaAkce.PravaNaCitlivePozadavky ? 556 : (int?)null;
        public override int? IdPravaEditace => 557;
    }
}
