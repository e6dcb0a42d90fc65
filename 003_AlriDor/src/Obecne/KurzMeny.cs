/*
 * Holds one exchange rate, as amount, two currency codes, rate and the rate's date, filled from
 * the kurzy_men table, from text or by copying. Nacti works out from the kalendar table which
 * working day's rate should apply, finds the newest stored rate not after the requested date, lets
 * KurzyMenAktualizace download missing rates when allowed, and then reads that row. Errors and
 * warnings come back in is_error, which can be non-empty even when a rate was loaded.
 * InsertOrUpdate writes one rate row and changes an existing one only when its values differ.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Obecne
{
    public class KurzMeny
    {
        public int? il_mnozstvi;      //mnoziství porovnávané měny
        public string is_mena1;       //měna 1
        public decimal? idc_kurz;     //kurz
        public string is_mena2;       //měna 2
        /// <summary>
        /// Nacti sets this to the date of the row it used, which may be earlier than the requested
        /// day.
        /// </summary>
        public DateTime? id_datum;    //datum k němuž se kurz vztahuje
        public string is_error;       //chyba

        //naplni kurzy pro danou menu a dany den
        public bool Nacti(string as_kod_meny, DateTime ad_datum, bool ab_aktualizace = true)
        {
            // Both lists are searched by substring, so a code counts as listed when it occurs
            // anywhere in the pipe-separated text; codes in the second list take the monthly
            // branch below.
            const string _kodMeny = "CZK|AUD|BGN|BRL|CAD|CHF|CNY|DKK|EUR|GBP|HKD|HRK|HUF|IDR|ILS|INR|JPY|KRW|MXN|MYR|NOK|NZD|PHP|PLN|RON|RUB|SEK|SGD|THB|TRY|USD|XDR|ZAR";
            const string _kodMenyNovaTED = "AFN|ALL|DZD|AOA|ARS|AMD|AWG|AZN|BSD|BHD|BDT|BBD|BZD|BYN|BMD|BTN|BOB|BAM|BWP|BND|BIF|ANG|DOP|DJF|EGP|ERN|ETB|FKP|FJD|XPF|GMD|GHS|GIP|GEL|GTQ|GNF|GYD|HTG|HNL|CLP|IQD|IRR|ISK|JMD|YER|JOD|KYD|KHR|CVE|QAR|KZT|KES|KPW|COP|KMF|CDF|CRC|CUP|KWD|KGS|LAK|LSL|LBP|LRD|LYD|MOP|MGA|MKD|MWK|MVR|MAD|MRU|MUR|MDL|MNT|MZN|MMK|NAD|NPR|NGN|NIO|OMR|PKR|PAB|PGK|PYG|PEN|RWF|SVC|WST|SAR|SCR|SLE|SOS|AED|RSD|LKR|XAF|XOF|SDG|SRD|SHP|STN|SZL|SYP|SBD|TJS|TWD|TZS|TOP|TTD|TND|TMT|UGX|UAH|UYU|UZS|VUV|VEF|VND|XCD|ZMW|ZWL";

            //vynuluje
            this.idc_kurz = null;
            this.is_error = string.Empty;

            // Returns before any query; idc_kurz is already null, matching the false result.
            if (as_kod_meny == null || as_kod_meny.Trim() == "")
            {
                this.is_error = "KurzyMen.of_nacti - Nezadán argument as_kod_meny!";
                return false;
            }

            DateTime ld_datum = ad_datum;

            //zkontroluje datum, pokud je datum vetsi nez dnesni datum, tak naplni dnesni datum
            if (ld_datum > DateTime.Today)
                ld_datum = DateTime.Today;

            //nacte den, pro ktery ma byt kurz platny
            if (_kodMenyNovaTED.IndexOf(as_kod_meny) >= 0)//mesicne vyhlasovane kurzy
            {
                // For monthly rates on a month's last calendar day, the month's last working day
                // is the target, unless that day is today, in which case the previous month's last
                // working day is used; any other day, e.g. the 15th, targets the last working day
                // of the month before.
                if(ld_datum == ld_datum.PosledniDen())//je poslední den v měsíci
                {
                    // 1900-01-01 is returned when the calendar has no matching working day.
                    ld_datum = SqlPrikaz.ExecuteScalarDateTime($"SELECT max(datum) FROM kalendar WHERE datum <= {SqlPrikaz.ValueToString(ld_datum)} and prac_den='p'", new DateTime(1900, 1, 1));//nejvetsi pracovni den pred nebo rovne datu posledniho dne v mesici
                    if(ld_datum == DateTime.Today)//je posledni pracovni den v mesici a je dnes
                    {
                        DateTime entry
                            = ld_datum.PrvniDen().AddDays(-1);//poslední den předchozího měsíce
                        ld_datum = SqlPrikaz.ExecuteScalarDateTime($"SELECT max(datum) FROM kalendar WHERE datum <= {SqlPrikaz.ValueToString(entry)} and prac_den='p'", new DateTime(1900, 1, 1));//nejvetsi pracovni den pred nebo rovne datu posledniho dne predchoziho mesice
                    }
                }
                else
                {
                    DateTime entry
                            = ld_datum.PrvniDen().AddDays(-1);//poslední den předchozího měsíce
                    ld_datum = SqlPrikaz.ExecuteScalarDateTime($"SELECT max(datum) FROM kalendar WHERE datum <= {SqlPrikaz.ValueToString(entry)} and prac_den='p'", new DateTime(1900, 1, 1));//nejvetsi pracovni den pred nebo rovne datu posledniho dne predchoziho mesice
                }                
            }
            else if (ld_datum == System.DateTime.Today)//datum je dnešní den
            {
                // For today the target is the last working day strictly before today.
                ld_datum = SqlPrikaz.ExecuteScalarDateTime($"SELECT max(datum) FROM kalendar WHERE datum < {SqlPrikaz.ValueToString(ld_datum)} and prac_den='p'", new DateTime(1900, 1, 1));//nejvetsi pracovni den pred dnesnim dnem
            }
            else //pracovni den je datum zadane nebo se datum nastavi na nejblizsi mensi pracovni den
            {
                // A non-working date moves back to the latest working day on or before it.
                ld_datum = SqlPrikaz.ExecuteScalarDateTime($"SELECT max(datum) FROM kalendar WHERE datum <= {SqlPrikaz.ValueToString(ld_datum)} and prac_den='p'", new DateTime(1900, 1, 1));//nejvetsi pracovni den pred nebo rovne datu
            }

            //nacte kurz: datum 
            DateTime? ld_datum_kurzu = null;            
            // Searches up to the original ad_datum, not the adjusted target and not clamped to
            // today, so a row newer than the target day is also accepted.
            ld_datum_kurzu = SqlPrikaz.ExecuteScalarDateTime($"select max(datum) from kurzy_men where kod = {SqlPrikaz.ValueToString(as_kod_meny)} and datum <= {SqlPrikaz.ValueToString(ad_datum)}"); //platny kurz pro dany den nebo ze dne ktery je mensi než dany den

            // Only a missing rate, or one older than the target day, triggers the download and the
            // checks; otherwise the found date is used directly.
            if (!ld_datum_kurzu.HasValue || ld_datum_kurzu.Value < ld_datum)
            {
                //pokud program ma aktualizovat kurzy 
                if (ab_aktualizace)
                {                    
                    KurzyMenAktualizace lo_kurzy = new KurzyMenAktualizace();

                    //pokud ma aktualizace udelat
                    if (_kodMeny.IndexOf(as_kod_meny) >= 0 || _kodMenyNovaTED.IndexOf(as_kod_meny) >= 0 || lo_kurzy.is_meny_aktualizuj.IndexOf(as_kod_meny) >= 0)
                    {
                        // The download starts at the target day, its error text goes straight into
                        // is_error, and the newest date is queried again afterwards.
                        lo_kurzy.AktualizujOd(ld_datum, as_kod_meny, out this.is_error);

                        //nacte kurz ktery je k dispozici v tabulce: datum 
                        ld_datum_kurzu = SqlPrikaz.ExecuteScalarDateTime($"select max(datum) from kurzy_men where kod = {SqlPrikaz.ValueToString(as_kod_meny)} and datum <= {SqlPrikaz.ValueToString(ad_datum)}"); //platny kurz pro dany den nebo nový
                    }
                }

                //zobrazeni chybove hlasky - priprava
                if (this.is_error == null) 
                    this.is_error = string.Empty;

                //kontrola, zda je nalezen datum kurzu a ostatní omezení
                if (ld_datum_kurzu == null)
                {
                    // No rate at all is the only failure in this block; messages from the download
                    // follow the prefix.
                    this.is_error = $"Nebyl nalezen žádný kurz pro měnu {as_kod_meny} ze dne {ad_datum:dd.MM.yyyy} nebo starší ! " + this.is_error;
                    return false;
                }

                // A stale rate only records a warning; the older rate is still loaded and can be
                // returned as success.
                if (ld_datum_kurzu < ld_datum && ld_datum != System.DateTime.Today)
                {
                    if (ld_datum != ad_datum)
                        this.is_error = $"Nebyl nalezen platný kurz pro měnu {as_kod_meny} ze dne {ld_datum:dd.MM.yyyy} (pro den {ad_datum:dd.MM.yyyy})! " + this.is_error;
                    else
                        this.is_error = $"Nebyl nalezen platný kurz pro měnu {as_kod_meny} ze dne {ld_datum:dd.MM.yyyy}! " + this.is_error;
                }
            }

            //nacteni kurzu: proved SELECT pro data
            string ls_sql = $"select kurz, mnozstvi from kurzy_men where kod = {SqlPrikaz.ValueToString(as_kod_meny)} and datum = {SqlPrikaz.ValueToString(ld_datum_kurzu)}";
            // ld_datum_kurzu always has a value here, because a null date returned false earlier.
            using (IDataReader idr = SqlPrikaz.ExecuteReader(ls_sql))
            {
                if (idr.Read()) //načetl jsem data z SELECTu
                {
                    this.idc_kurz = GetNullOrData.GetDecimal(idr, 0); //vyber kurz
                    this.il_mnozstvi = GetNullOrData.GetInt32(idr, 1);//vyber množstvi   
                    this.id_datum = ld_datum_kurzu;     //datum nalezeneho kurzu
                    // A non-positive rate is dropped, so the method returns false even though
                    // amount and id_datum have been set.
                    if (this.idc_kurz <= 0) this.idc_kurz = null;  //kurz musí být kladné číslo, jinak je to chyba

                    // When IsSR is true the home currency from Globals.KodMeny is mena1 and the
                    // requested one mena2; otherwise the other way round.
                    if (Zakaznik.IsSR())
                    {
                        this.is_mena1 = Globals.KodMeny;
                        this.is_mena2 = as_kod_meny;
                    }
                    else
                    {
                        this.is_mena1 = as_kod_meny;
                        this.is_mena2 = Globals.KodMeny;
                    }
                }
                else //nepodarilo se načíst data z SELECTu
                {
                    this.is_error = $"Nepodařilo se načíst kurz pro měnu {as_kod_meny} ze dne {ld_datum_kurzu.Value:dd.MM.yyyy}!";
                }

                //kontrola ukonceni SELECTu
                idr.Close();
            }

            return this.idc_kurz != null;//true, pokud je nalezeno, jinak false
        }

        /// <summary>
        /// Uses zeros and empty strings rather than nulls; IsEmpty still reports true afterwards.
        /// </summary>
        public void Empty()
        {
            this.il_mnozstvi = 0;
            is_mena1 = "";
            idc_kurz = 0;
            is_mena2 = "";
            id_datum = null;
            is_error = "";
        }

        public bool IsEmpty()
        {
            // Empty when amount, rate or either code is missing, zero or blank; id_datum and
            // is_error are not checked.
            return ((this.il_mnozstvi == null || this.il_mnozstvi == 0) || string.IsNullOrWhiteSpace(this.is_mena1) ||
                    ((this.idc_kurz == null || this.idc_kurz == 0) || string.IsNullOrWhiteSpace(this.is_mena2)));
        }

        public override string ToString()
        {
            // E.g. 100, JPY, a rate and CZK give "100 JPY = " followed by the rate as formatted by
            // SqlPrikaz.ValueToString and " CZK".
            if (this.IsEmpty())
                return "";
            else
                return this.il_mnozstvi + " " + this.is_mena1.Trim() + " = " + SqlPrikaz.ValueToString(this.idc_kurz) + " " + this.is_mena2.Trim();
        }

        public void Set(int al_mnozstvi, string as_mena1, decimal adc_kurz, string as_mena2)
        {
            this.il_mnozstvi = al_mnozstvi;
            this.is_mena1 = as_mena1;
            this.idc_kurz = adc_kurz;
            this.is_mena2 = as_mena2;
            // Clears is_error but leaves id_datum as it was.
            this.is_error = "";
        }

        public void CopyFrom(KurzMeny ao_kurz)
        {
            this.il_mnozstvi = ao_kurz.il_mnozstvi;
            this.is_mena1 = ao_kurz.is_mena1;
            this.idc_kurz = ao_kurz.idc_kurz;
            this.is_mena2 = ao_kurz.is_mena2;
            this.id_datum = ao_kurz.id_datum;
            this.is_error = ao_kurz.is_error;
        }

        /// <summary>
        /// Parses text such as "1 EUR = 25.30 CZK" or the reverse "25,30 CZK = 1 EUR" in scans:
        /// amount of digits and commas, uppercase code, a required '=', rate, code.
        /// </summary>
        public bool Set(string as_kurz)
        {
            if (as_kurz == null)
                return false;

            int li_index;
            char lc_znak = ' ';
            string ls_mnozstvi = string.Empty;
            string ls_mena1 = string.Empty;
            string ls_mnozstvi2 = string.Empty;
            string ls_mena2 = string.Empty;

            as_kurz = as_kurz.Trim();
            // Lowercase 'x' and spaces are removed and dots become commas, so "1 EUR = 25.30 CZK"
            // becomes "1EUR=25,30CZK".
            as_kurz = as_kurz.Replace('x'.ToString(), string.Empty);
            as_kurz = as_kurz.Replace(' '.ToString(), string.Empty);
            as_kurz = as_kurz.Replace('.', ',');

            li_index = 0;
            if (li_index < as_kurz.Length)
            {
                lc_znak = as_kurz[li_index];
                while ((lc_znak >= '0' && lc_znak <= '9') || lc_znak == ',')
                {
                    ls_mnozstvi += lc_znak.ToString();
                    li_index = li_index + 1;
                    // Stopping at the last character leaves the index at the length, so the next
                    // guard reads no further.
                    if (li_index > as_kurz.Length - 1) break;
                    lc_znak = as_kurz[li_index];
                }
            }

            if (li_index < as_kurz.Length)
            {
                lc_znak = as_kurz[li_index];
                while (lc_znak >= 'A' && lc_znak <= 'Z')
                {
                    ls_mena1 += lc_znak.ToString();
                    li_index = li_index + 1;
                    if (li_index > as_kurz.Length - 1) break;
                    lc_znak = as_kurz[li_index];
                }
            }

            if (li_index < as_kurz.Length)
                lc_znak = as_kurz[li_index];
            // Without '=' the method returns false and, unlike the final check, leaves the fields
            // untouched; an empty string also ends here because lc_znak stays a space.
            if (lc_znak != '=')
                return false;


            li_index = li_index + 1;
            if (li_index < as_kurz.Length)
            {
                lc_znak = as_kurz[li_index];
                while ((lc_znak >= '0' && lc_znak <= '9') || lc_znak == ',')
                {
                    ls_mnozstvi2 += lc_znak.ToString();
                    li_index = li_index + 1;
                    if (li_index > as_kurz.Length - 1) break;
                    lc_znak = as_kurz[li_index];
                }
            }

            if (li_index < as_kurz.Length)
            {
                lc_znak = as_kurz[li_index];
                while (lc_znak >= 'A' && lc_znak <= 'Z')
                {
                    ls_mena2 += lc_znak.ToString();
                    li_index = li_index + 1;
                    if (li_index > as_kurz.Length - 1) break;
                    lc_znak = as_kurz[li_index];
                }
            }

            //pokud je čárka v prvním textu, tak je potřeba text 1 a 2 prohodit
            if (ls_mnozstvi.IndexOf(',') > 0)
            {
                // A comma after the first character marks the left side as the rate, so
                // "25,30CZK=1EUR" is swapped to amount 1, EUR, rate 25,30, CZK.
                string lsTemp = ls_mnozstvi;
                ls_mnozstvi = ls_mnozstvi2;
                ls_mnozstvi2 = lsTemp;

                lsTemp = ls_mena1;
                ls_mena1 = ls_mena2;
                ls_mena2 = lsTemp;
            }

            //uloz ziskana data, pokud jsou spatne, navrat false
            int mnozstvi;
            // A failed parse leaves 0, e.g. for "1,5", which the check below rejects.
            int.TryParse(ls_mnozstvi, out mnozstvi);
            decimal? kurz = F_String.StrDecNum(ls_mnozstvi2);
            // Only three-letter codes with a positive amount and rate are kept; anything else
            // clears the object through Empty.
            if (ls_mena1.Length == 3 && ls_mena2.Length == 3 && mnozstvi > 0 && kurz != null && kurz > 0)
            {
                this.Set(mnozstvi, ls_mena1, (decimal)kurz, ls_mena2);
                return true;
            }
            else
            {
                this.Empty();
                return false;
            }
        }

        /// <summary>
        /// Looks up the row for the date and code, inserts when there is none or its rate is null,
        /// and updates only when rate or amount differ, so repeated calls with the same values
        /// write nothing.
        /// </summary>
        public static void InsertOrUpdate(DateTime ad_datum, string as_kod, decimal adc_kurz, int ai_mnozstvi)
        {
            //nacteni kurzu z tabulky kurzy_men
            string ls_sql = $"select kurz, mnozstvi from kurzy_men where datum = {SqlPrikaz.ValueToString(ad_datum)} and kod = {SqlPrikaz.ValueToString(as_kod)}";
            decimal? lc_kurz = null;
            int? li_mnozstvi = null;
            using (IDataReader ldr = SqlPrikaz.ExecuteReader(ls_sql))
            {
                if (ldr.Read())
                {
                    lc_kurz = GetNullOrData.GetDecimal(ldr, 0);
                    li_mnozstvi = GetNullOrData.GetInt32(ldr, 1);
                }
                ldr.Close();
            }

            if (lc_kurz == null)
            {
                ls_sql = $@"INSERT INTO kurzy_men (datum,kod,mnozstvi,kurz) values({SqlPrikaz.ValueToString(ad_datum)},{SqlPrikaz.ValueToString(as_kod)},{SqlPrikaz.ValueToString(ai_mnozstvi)},{SqlPrikaz.ValueToString(adc_kurz)})";
                SqlPrikaz.ExecuteNonQuery(ls_sql, true);
            }
            else
            {
                if (adc_kurz != lc_kurz || ai_mnozstvi != li_mnozstvi)
                {
                    ls_sql = $@"UPDATE kurzy_men set kurz={SqlPrikaz.ValueToString(adc_kurz)}, mnozstvi={SqlPrikaz.ValueToString(ai_mnozstvi)} where datum = {SqlPrikaz.ValueToString(ad_datum)} and kod = {SqlPrikaz.ValueToString(as_kod)}";
                    SqlPrikaz.ExecuteNonQuery(ls_sql, true);
                }
            }
        }
    }
}
