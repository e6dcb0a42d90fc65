/*
 * Extra aids variant 4 keeps all the request logic. It grants viewing right 558 only with
 * sensitive-request rights, and always uses editing right 559.
 */
using AlriDor.Prava;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// "Extra pomůcky 4"
    /// </summary>
    public class Pozadavekpomucky4 : Pozadavekpomucky
    {

        public Pozadavekpomucky4() : base() { }

        public Pozadavekpomucky4(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni => PravaAkce.PravaNaCitlivePozadavky ? 558 : (int?)null;
        public override int? IdPravaEditace => 559;
    }
}
