using System;
using System.Data;

using AlriDor.Data;
using System.Text;
using AlriDor.Extensions;

namespace AlriDor.Funkce
{
    public class ZjistiParMzdy
    {
        private const string CachePrefix = "par_mzdy";

        /// <summary>
        /// Uses the current period `Globals.AktObdobi` as the date.
        /// </summary>
        public static string Get(string sloupec)
        {
            return Get(sloupec, Globals.AktObdobi);
        }

        /// <summary>
        /// Reads a payroll or company parameter by column name for the month of the given date,
        /// caching the trimmed string. Company identity columns come from the owner record in
        /// `osoby` (type `vl`). `dico` is built by `GetDico`. All other columns come from the live
        /// table `par_mzdy`, or from the archive `par_mzdy_zal` for months before the current
        /// period. Null or DBNull results become an empty string, and that empty string is cached
        /// like any other value.
        /// </summary>
        public static string Get(string sloupec, DateTime ad_datum)
        {
            bool _isSloupecInParamzery;

            string ds = "",
                    driv = null;

            bool ret = true;
            ad_datum = ad_datum.PrvniDen();

            var _parametr = new ParametryPrikazu();

            // The key formats only month and year, so every day of one month shares the same cache
            // entries.
            var retCached = CacheInfo.GetItemFromCache($"{CachePrefix}_{ad_datum.ToString("MM/yyyy")}{sloupec}");

            // `ico` and `ico_ext` skip the cache lookup and are always re-read, although their
            // result is still written to the cache below.
            if (sloupec.ToLower() == "ico") { retCached = null; }
            if (sloupec.ToLower() == "ico_ext") { retCached = null; }

            if (retCached != null)
            {
                driv = Convert.ToString(retCached);
                return driv.SafeTrim();
            }
            
            _isSloupecInParamzery = false;

            // The listed columns are read as `decimal`, so their text is the culture-formatted
            // decimal. All other columns are returned as whatever object the query yields.
            switch (sloupec)
            {
                case "min_vz_zp":
                case "max_vz_zp":
                case "min_vz_zp1":
                case "min_vz_zp2":
                case "proc_soc_zam":
                case "proc_soc_pod":
                case "proc_zdr_cel":
                case "star_poj_zam":
                case "star_poj_pod":
                case "uraz_poj_pod":
                case "zdr_poj_pod2":
                case "proc_soc_pod2":
                case "nezam_poj_zam":
                case "nezam_poj_pod":
                case "proc_vym_zakl":
                case "inv_poj_zam":
                case "inv_poj_pod":
                case "gar_poj_pod":
                case "rez_poj_pod":
                case "zdr_poj_zam":
                case "zdr_poj_pod":
                case "zak_uvazek":
                    _isSloupecInParamzery = true;
                    break;
            }

            switch (sloupec)
            {
                case "nazev":
                case "ulice":
                case "misto":
                case "nazev1":
                case "nazev2":
                case "e_mail":
                case "zkr_naz":
                case "ico_ext":
                case "telefon":
                case "cislo_domu":
                case "psc":
                case "ico":
                case "fax":
                    // These columns describe the company itself and ignore the date. `nazev1`
                    // reads `nazev`, and `zkr_naz` reads `nazev_zkr`.
                    if (sloupec == "nazev1")
                    {
                        sloupec = "nazev";
                    }
                    if (sloupec == "zkr_naz")
                    {
                        sloupec = "nazev_zkr";
                    }

                    ds = "select " + sloupec + " from osoby, osoby_typ " +
                        " where osoby.id_osoby = osoby_typ.id_osoby and osoby_typ.typ = 'vl'";
                    break;
                case "dico":
                    // `ret` is false here, so no query runs and the value comes from `GetDico`.
                    ret = false;
                    driv = GetDico();
                    break;
                default:
                    ds = "select " + sloupec.Trim().ToLower() + " from ";
                    // Months before the current period are read from the archive row for that
                    // date. The current or a later month reads the live table.
                    if (ad_datum < Globals.AktObdobi)
                    {
                        _parametr.Add(new VelmeZo("ad_datum", DbType.Date, ad_datum));
                        ds += "par_mzdy_zal where datum=@ad_datum";
                    }
                    else
                    {
                        ds += " par_mzdy";
                    }
                    break;
            }

            if (ret)
            {
                object na_vrat = null;

                try
                {
                    if (_isSloupecInParamzery)
                    {
                        na_vrat = SqlPrikaz.ExecuteScalar<decimal>(ds, ref _parametr);
                    }
                    else
                    {
                        na_vrat = SqlPrikaz.ExecuteScalar(ds, ref _parametr);
                    }

                    if (na_vrat == null || DBNull.Value.Equals(na_vrat)) { driv = string.Empty; } else { driv = na_vrat.ToString(); }
                }
                catch
                {
                    // For an archived month, a failing query falls back to
                    // `Parametr_cti.Get(sloupec, ad_datum, 0)`, and that result is not cached. For
                    // the current or a later period the error is rethrown.
                    if (ad_datum < Globals.AktObdobi)
                    {
                        // v archivu chybi nektere sloupecky
                        return Parametr_cti.Get(sloupec, ad_datum, 0);
                    }
                    else
                    {
                        throw;
                    }

                }
            }
            if (driv == null) { driv = string.Empty; }

            // Stored under the possibly renamed column name, with the same month-and-year key
            // format used for the lookup.
            CacheInfo.AddItemToCache($"{CachePrefix}_{ad_datum.ToString("MM/yyyy")}{sloupec}", driv);

            return driv.SafeTrim();
        }

        /// <summary>
        /// Builds the company's VAT-style identifier from the owner record's `ico` and `dico`, and
        /// throws when that record is missing. For the two customers checked by
        /// `Zakaznik.IsCurrent`, a numeric `dico` gets a `-` and the user parameter `dico` is
        /// appended. Otherwise a numeric three-character `dico` gets a `-`. A result of 10 or more
        /// characters is returned as is, and a shorter one has `ico` appended. For example, `123`
        /// with `ico` `45678901` gives `123-45678901`.
        /// </summary>
        public static string GetDico()
        {
            string sql = "", dic = "", ico = "", uziv = "";
            decimal mdic;

            // The user parameter is read up front but used only in the customer-specific branch.
            uziv = Parametr_cti.Get("dico");

            sql = "select ico, dico " +
                " from osoby, osoby_typ " +
                " where osoby.id_osoby = osoby_typ.id_osoby and osoby_typ.typ = 'vl'";
            IDataReader nacti = SqlPrikaz.ExecuteReader(sql);
            if (nacti.Read())
            {
                ico = nacti.GetString(0).Trim();
                dic = nacti.GetString(1).Trim();
            }
            else
            {
                throw new Exception("Select:'" + sql + "' ve funkci GetDico třídy ZjistiParMzdy nenašel v základních parametrech ICO a DIC");
            }

            if (Zakaznik.IsCurrent("velmevan") || Zakaznik.IsCurrent("VALVILIA"))
            {
                if (Decimal.TryParse(dic, out mdic))
                {
                    dic = dic + "-";
                }

                return dic + uziv.Trim();
            }

            if (decimal.TryParse(dic, out mdic) && dic.Length == 3)
                dic = dic + "-";
            if (dic.Length >= 10)
                return (dic);


            return (dic + ico.Trim());
        }
    }
}
