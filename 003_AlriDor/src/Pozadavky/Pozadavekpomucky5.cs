/*
 * Extra aids variant 5 keeps all the request logic. It grants viewing right 560 only with
 * sensitive-request rights, and always uses editing right 561.
 */
using AlriDor.Prava;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// "Extra pomůcky 5"
    /// </summary>
    public class Pozadavekpomucky5 : Pozadavekpomucky
    {

        public Pozadavekpomucky5() : base() { }

        public Pozadavekpomucky5(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni => PravaAkce.PravaNaCitlivePozadavky ? 560 : (int?)null;
        public override int? IdPravaEditace => 561;
    }
}
