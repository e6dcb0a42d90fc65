/*
 * Extra aids variant 1 keeps all the request logic. It grants viewing right 552 only with
 * sensitive-request rights, and always uses editing right 553.
 */
using AlriDor.Prava;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// "Extra pomůcky 1"
    /// </summary>
    public class Pozadavekpomucky1 : Pozadavekpomucky
    {

        public Pozadavekpomucky1() : base() { }

        public Pozadavekpomucky1(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni => PravaAkce.PravaNaCitlivePozadavky ? 552 : (int?)null;
        public override int? IdPravaEditace => 553;
    }
}
