using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.ZakSpec
{
    /// <summary>
    /// Přihlášený uživatel v úkolech a odměnách: jaký je typ osoby a které prostředky vidí.
    /// Správce (superuživatel) a ředitel (akce "Seznam úkolů") vidí vše; vedoucí oddělení (akce "Prostředky pro vedoucí
    /// oddělení") odbor a své středisko, zaměstnanec svůj odbor; uživatel bez odboru nevidí nic.
    /// </summary>
    public class UkolyOdmeny2
    {
        public enum TypyOsob
        {
            Uzivatel,
            Zamestnanec,
            VedouciOddeleni,
            Reditel,
            Administrator,
        }

        public class OsobaInfo
        {
            public decimal OsCislo { get; set; }
            public TypyOsob TypOsoby { get; set; }
            /// <summary>
            /// Odbor (skupina středisek) kmenového střediska.
            /// </summary>
            public int? SkupStr { get; set; }
            public string KmenStr { get; set; }
        }

        private OsobaInfo _osobaInfo;

        public OsobaInfo GetOsobaInfo()
        {
            if (_osobaInfo != null)
                return _osobaInfo;

            OsobaInfo info = new OsobaInfo { OsCislo = Globals.OsCisloAktUser, TypOsoby = TypyOsob.Uzivatel };
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoOsCislo("os_cislo", info.OsCislo) };
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select z.kmen_str, s.skup_str from pracovnici z left outer join stred s on s.str = z.kmen_str where z.os_cislo = @os_cislo", par))
            {
                if (dr.Read())
                {
                    info.KmenStr = GetNullOrData.GetString(dr, 0).SafeTrim();
                    if (int.TryParse(GetNullOrData.GetString(dr, 1).SafeTrim(), out int skup))
                        info.SkupStr = skup;
                }
            }

            if (Globals.SuperUser)
                info.TypOsoby = TypyOsob.Administrator;
            else if (Prava.PravaAkce.PristupPovolen(186))
                info.TypOsoby = TypyOsob.Reditel;
            else if (info.SkupStr.HasValue)
                info.TypOsoby = Prava.PravaAkce.PristupPovolen(187) ? TypyOsob.VedouciOddeleni : TypyOsob.Zamestnanec;

            _osobaInfo = info;
            return info;
        }

        /// <summary>
        /// Prostředky platné v aktuálním období, které osoba vidí (sloupce por_prostredky, limit_kc, skup_str, kmen_str).
        /// </summary>
        public DataTable SelectProstredkyPrideleni()
        {
            OsobaInfo info = GetOsobaInfo();
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoDatum("obdobi", Globals.AktObdobi),
                new VelmeZoInt32("skup_str", info.SkupStr),
                new VelmeZoString("kmen_str", info.KmenStr)
            };
            string sql = "select por_prostredky, limit_kc, skup_str, kmen_str from ku_ukoly_prostr " +
                "where (plati_od <= @obdobi or plati_od is null) and (plati_do >= @obdobi or plati_do is null)";

            switch (info.TypOsoby)
            {
                case TypyOsob.Uzivatel:
                    sql += " and 1 = 0";
                    break;
                case TypyOsob.Zamestnanec:
                    sql += " and skup_str = @skup_str";
                    break;
                case TypyOsob.VedouciOddeleni:
                    sql += " and skup_str = @skup_str and kmen_str = @kmen_str";
                    break;
            }

            return SqlPrikaz.ExecuteCommand(sql + " order by por_prostredky", ref par);
        }
    }
}
