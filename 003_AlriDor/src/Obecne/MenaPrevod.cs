using System;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Převod částky mezi měnami přes kurzy vůči koruně (KurzMeny): kurz je množství jednotek měny
    /// za daný počet korun.
    /// </summary>
    public class MenaPrevod
    {
        private const string Koruna = "CZK";
        private readonly bool _vratitKurzy;
        private readonly bool _aktualizace;

        /// <param name="vratitKurzy">Použité kurzy se vracejí v parametrech Prevod.</param>
        /// <param name="aktualizace">Chybějící kurz se smí doplnit aktualizací (KurzMeny.Nacti).</param>
        public MenaPrevod(bool vratitKurzy, bool aktualizace)
        {
            _vratitKurzy = vratitKurzy;
            _aktualizace = aktualizace;
        }

        public decimal Prevod(decimal castka, string menaZ, string menaNa, DateTime kurzKeDni)
        {
            KurzMeny k1 = null, k2 = null;
            return Prevod(castka, menaZ, menaNa, kurzKeDni, ref k1, ref k2);
        }

        /// <summary>
        /// Částka v měně menaNa; kurzy obou měn ke dni (pro korunu žádný).
        /// </summary>
        public decimal Prevod(decimal castka, string menaZ, string menaNa, DateTime kurzKeDni, ref KurzMeny kurzZ, ref KurzMeny kurzNa)
        {
            menaZ = (menaZ ?? Koruna).Trim().ToUpper();
            menaNa = (menaNa ?? Koruna).Trim().ToUpper();
            if (menaZ == menaNa)
                return castka;
            KurzMeny k1 = _kurz(menaZ, kurzKeDni);
            KurzMeny k2 = _kurz(menaNa, kurzKeDni);
            if (_vratitKurzy)
            {
                kurzZ = k1;
                kurzNa = k2;
            }
            decimal vKorunach = k1 == null ? castka : castka * k1.idc_kurz.Value / k1.il_mnozstvi.Value;
            return k2 == null ? vKorunach : vKorunach * k2.il_mnozstvi.Value / k2.idc_kurz.Value;
        }

        private KurzMeny _kurz(string mena, DateTime den)
        {
            if (mena == Koruna)
                return null;
            KurzMeny kurz = new KurzMeny();
            if (!kurz.Nacti(mena, den, _aktualizace) || kurz.idc_kurz == null || kurz.il_mnozstvi.GetValueOrDefault() == 0)
                throw new Exception("Nelze zjistit kurz měny " + mena + " ke dni " + den.ToShortDateString() + ". " + kurz.is_error);
            return kurz;
        }
    }
}
