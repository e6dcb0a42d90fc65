/*
 * Defines five workflow request types derived from Pozadavekzavazek that differ only in their
 * access rights. Each returns its own viewing right id when the user has rights to sensitive
 * requests, and null otherwise. Each also returns a fixed editing right id. The viewing ids are
 * 536, 538, 540, 542 and 544, and each editing id is the next number, so the classes form
 * consecutive pairs from 536/537 to 544/545.
 */
using System.Web.UI.WebControls;
using AlriDor.Prava;
using static AlriDor.Pozadavky.PozadavekZpracovaniAbstract;
using static AlriDor.Pozadavky.Pozadavekzavazek5;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Požadavek na pracovní závazek 1
    /// </summary>
    public class Pozadavekzavazek1 : Pozadavekzavazek
    {
        public Pozadavekzavazek1() : base() { }
        public Pozadavekzavazek1(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Unlike Pozadavekzmuctu, which falls back to the base right, this returns null when the
        /// user lacks rights to sensitive requests.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky) return 536;
                return null;
            }
        }

        /// <summary>
        /// The editing right does not depend on the sensitive-requests flag.
        /// </summary>
        public override int? IdPravaEditace
        {
            get
            {
                return 537;
            }
        }
    }

    /// <summary>
    /// Požadavek na pracovní závazek 2
    /// </summary>
    public class Pozadavekzavazek2 : Pozadavekzavazek
    {
        public Pozadavekzavazek2() : base() { }
        public Pozadavekzavazek2(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Same pattern as Pozadavekzavazek1, with the pair 538/539.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky) return 538;
                return null;
            }
        }

        public override int? IdPravaEditace
        {
            get
            {
                return 539;
            }
        }
    }

    /// <summary>
    /// Požadavek na pracovní závazek 3
    /// </summary>
    public class Pozadavekzavazek3 : Pozadavekzavazek
    {
        public Pozadavekzavazek3() : base() { }
        public Pozadavekzavazek3(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Same pattern, with the pair 540/541.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky) return 540;
                return null;
            }
        }

        public override int? IdPravaEditace
        {
            get
            {
                return 541;
            }
        }
    }

    /// <summary>
    /// Požadavek na pracovní závazek 4
    /// </summary>
    public class Pozadavekzavazek4 : Pozadavekzavazek
    {
        public Pozadavekzavazek4() : base() { }
        public Pozadavekzavazek4(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Same pattern, with the pair 542/543.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky) return 542;
                return null;
            }
        }

        public override int? IdPravaEditace
        {
            get
            {
                return 543;
            }
        }
    }

    /// <summary>
    /// Požadavek na pracovní závazek 5
    /// </summary>
    public class Pozadavekzavazek5 : Pozadavekzavazek
    {
        public Pozadavekzavazek5() : base() { }
        public Pozadavekzavazek5(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Same pattern, with the pair 544/545; this class is also imported statically at the top
        /// of the file.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky) return 544;
                return null;
            }
        }

        public override int? IdPravaEditace
        {
            get
            {
                return 545;
            }
        }
    }
}
