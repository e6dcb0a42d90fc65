/*
 * Downloads exchange rates from the Czech National Bank or the European Central Bank, depending on
 * the home currency in Globals.KodMeny, and stores them through KurzMeny.InsertOrUpdate. The codes
 * to store come from the MENY_AKT parameter, which the constructor reads once and the first
 * AktualizujOd overload may extend. That overload works out a start date from the newest stored
 * rates and clamps it. For web apps it also collects proxy settings, then hands over to the second
 * overload. The second overload picks the source URLs, fetches each one and passes it to the CNB
 * text parser or the ECB XML parser, which write row by row and commit once per document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Obecne
{
    public class KurzyMenAktualizace
    {
        /// <summary>
        /// Pipe-separated list of three-letter currency codes, kept as one constant string in the
        /// same form as is_meny_ostatni below.
        /// </summary>
        public const string is_meny_devizove = "CZK|AUD|BGN|BRL|CAD|CHF|CNY|DKK|EUR|GBP|HKD|HRK|HUF|IDR|ILS|INR|JPY|KRW|MXN|MYR|NOK|NZD|PHP|PLN|RON|RUB|SEK|SGD|THB|TRY|USD|XDR|ZAR";
        public const string is_meny_ostatni = "AFN|ALL|DZD|AOA|ARS|AMD|AWG|AZN|BSD|BHD|BDT|BBD|BZD|BYN|BMD|BTN|BOB|BAM|BWP|BND|BIF|ANG|DOP|DJF|EGP|ERN|ETB|FKP|FJD|XPF|GMD|GHS|GIP|GEL|GTQ|GNF|GYD|HTG|HNL|CLP|IQD|IRR|ISK|JMD|YER|JOD|KYD|KHR|CVE|QAR|KZT|KES|KPW|COP|KMF|CDF|CRC|CUP|KWD|KGS|LAK|LSL|LBP|LRD|LYD|MOP|MGA|MKD|MWK|MVR|MAD|MRU|MUR|MDL|MNT|MZN|MMK|NAD|NPR|NGN|NIO|OMR|PKR|PAB|PGK|PYG|PEN|RWF|SVC|WST|SAR|SCR|SLE|SOS|AED|RSD|LKR|XAF|XOF|SDG|SRD|SHP|STN|SZL|SYP|SBD|TJS|TWD|TZS|TOP|TTD|TND|TMT|UGX|UAH|UYU|UZS|VUV|VEF|VND|XCD|ZMW|ZWL";
        
        #region Konstruktor

        /// <summary>
        /// Spaces are stripped so the comma-separated list splits cleanly in ZjistiMinDate, e.g.
        /// "EUR, USD" becomes "EUR,USD". The value may also be "*", which the parsers treat as
        /// selecting every code.
        /// </summary>
        public KurzyMenAktualizace()
        {
            this.is_meny_aktualizuj = Funkce.Parametr_cti.Get("MENY_AKT").Trim().Replace(" ", string.Empty);
        }

        #endregion

        /// <summary>
        /// Either "*" or a comma-separated list of codes. Every code check in this class is a
        /// substring search with IndexOf on this string, so a code counts as selected when its
        /// letters occur anywhere in it. AktualizujOd(DateTime, string, out string) can append to
        /// it, and the change stays for later calls on the same instance.
        /// </summary>
        public string is_meny_aktualizuj;
        
        /// <summary>
        /// Finds the day after the oldest latest-stored rate among the selected codes, capped at
        /// today. Each code's max(datum) is read with one month and one day before
        /// Globals.AktObdobi passed as the second argument. Example: today is the 10th, EUR is
        /// stored up to the 5th and USD up to the 8th; the minimum is the 5th, so the result is the
        /// 6th. A "*" list is queried as the single code "*".
        /// </summary>
        public DateTime ZjistiMinDate()
        {
            string[] ls_meny = this.is_meny_aktualizuj.Split(',');
            DateTime ld_mindate;
            // Starting from today means the loop can only move the minimum earlier, never later.
            DateTime ld_today = DateTime.Today;

            for (int i = 0; i < ls_meny.Length; i++)
            {
                string ls_sql =
                    "select max(datum) from kurzy_men where kod=" + SqlPrikaz.ValueToString(ls_meny[i]);
                ld_mindate = SqlPrikaz.ExecuteScalarDateTime(ls_sql, Globals.AktObdobi.AddMonths(-1).AddDays(-1));

                if (ld_mindate < ld_today)
                {
                    ld_today = ld_mindate;
                }
            }

            // The extra day moves past the last stored day; the cap keeps a fully up-to-date
            // database from asking for tomorrow.
            DateTime ld_retVal = ld_today.AddDays(1);
            if(ld_retVal > DateTime.Today)
                ld_retVal = DateTime.Today;

            return ld_retVal;
        }

        /// <summary>
        /// Adds as_mena to the selection, then picks the start date: normally the day from
        /// ZjistiMinDate, but not earlier than PrvniDen of the date one year back. An earlier ad_od
        /// from the caller still wins over that clamp. Example: if the stored rates are two years
        /// old, the start becomes PrvniDen of today minus one year, unless the caller passes an
        /// even earlier date.
        /// </summary>
        public bool AktualizujOd(DateTime ad_od, string as_mena, out string as_error)
        {
            // With "*" every code is already covered, so nothing is appended; otherwise the code
            // is appended only when it is not found as a substring.
            if (is_meny_aktualizuj != "*" && is_meny_aktualizuj.IndexOf(as_mena) < 0)
            {
                    is_meny_aktualizuj = is_meny_aktualizuj + "," + as_mena;
            }
            
            DateTime ld_od = this.ZjistiMinDate();
            if (ld_od < DateTime.Today.AddYears(-1))
                ld_od = DateTime.Today.AddYears(-1).PrvniDen();
            if (ad_od < ld_od)
                ld_od = ad_od;

            string proxyUrl = null;
            string proxyPort = null;
            string proxyUsername = null;
            string proxyPassword = null;

            // Proxy settings are read only when Globals.IsWebApp() is true; otherwise all four
            // stay null and the other overload builds no proxy.
            if (Globals.IsWebApp())
            {
                proxyUrl = AppConfiguration.GetAppSetting<string>("proxyUrl");
                proxyPort = AppConfiguration.GetAppSetting<string>("proxyPort");
                proxyUsername = AppConfiguration.GetAppSetting<string>("proxyUsername");
                proxyPassword = AppConfiguration.GetAppSetting<string>("proxyPassword");
            }
            
            return AktualizujOd(ld_od, out as_error, proxyUrl, proxyPort, proxyUsername, proxyPassword);
        }

        /// <summary>
        /// Fetches and stores rates from ad_od onward for the home currency in Globals.KodMeny.
        /// Returns true with an empty as_error on success. On every failure path, including
        /// exceptions, it fills as_error, logs it, writes the end log line and returns false.
        /// </summary>
        public bool AktualizujOd(DateTime ad_od, out string as_error, string proxyUrl = null, string proxyPort = null, string proxyUsername = null, string proxyPassword = null)
        {
            BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") start");

            try
            {
                WebProxy proxy = null;

                if (proxyUrl != null || proxyPort != null || proxyUsername != null || proxyPassword != null)
                {

                    // A proxy is built only when both host and port are non-empty and the port
                    // parses as an integer; the text port is appended after a colon. Credentials
                    // are attached only when both user name and password are non-empty.
                    if (!String.IsNullOrEmpty(proxyPort) && !String.IsNullOrEmpty(proxyUrl) && Int32.TryParse(proxyPort, out var proxyPortNumeric))
                    {
                        proxy = new WebProxy(proxyUrl + ":" + proxyPort);

                        if (!string.IsNullOrEmpty(proxyUsername) && !string.IsNullOrEmpty(proxyPassword))
                        {
                            proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                        }
                    }

                }

                as_error = "";


                string ls_kod;
                List<string> ls_list = new List<string>(); 
                List<string> ls_list2 = new List<string>();

                DateTime ld_datod = ad_od;
                
                ls_kod = Globals.KodMeny;
                if (ls_kod == "CZK")
                {
                    // && binds tighter than ||, so the daily files are used when the start is
                    // today, or when it is yesterday and the current time is before 14:00; every
                    // other start takes the yearly path.
                    if (ld_datod == DateTime.Today || ld_datod == DateTime.Today.AddDays(-1)
                        && DateTime.Now < new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 14, 0, 0))
                    {
                        // Two requests: the daily file for that date and the monthly file of the
                        // second list for that month and year. ZpracujDataCNB tells their layouts
                        // apart by the first line.
                        ls_list.Add("https://www.cnb.cz/cs/financni_trhy/devizovy_trh/kurzy_devizoveho_trhu/denni_kurz.txt"
                                    + "?date=" + ld_datod.ToString("dd.MM.yyyy"));
                        ls_list.Add("https://www.cnb.cz/cs/financni_trhy/devizovy_trh/kurzy_ostatnich_men/kurzy.txt?mesic="+ld_datod.Month+"&rok=" + ld_datod.ToString("yyyy"));
                    }
                    else
                    {
                        // Two yearly files per calendar year from the start year to the current
                        // one, e.g. a start in the previous year gives four downloads; the parser
                        // drops rows before ld_datod.
                        for (int li = ld_datod.Year; li <= DateTime.Today.Year; li++)
                        {
                            
                            ls_list.Add("https://www.cnb.cz/cs/financni_trhy/devizovy_trh/kurzy_devizoveho_trhu/rok.txt"
                                        + "?rok=" + li);
                            ls_list.Add("https://www.cnb.cz/cs/financni_trhy/devizovy_trh/kurzy_ostatnich_men/rok.txt?rok=" + li);
                        }
                    }

                    foreach (string ls_url1 in ls_list)
                    {
                        // TLS 1.2 is set process-wide before each request, and the 5 second
                        // timeout applies to each file separately.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        WebRequest wrGETURL = WebRequest.Create(ls_url1);
                        wrGETURL.Timeout = 5000;
                        if (proxy != null)
                        {
                            wrGETURL.Proxy = proxy;
                        }

                        // A failed download or parse throws into the catch below, and no later
                        // file is fetched; files processed before it have already been committed
                        // by the parser.
                        Stream objStream = wrGETURL.GetResponse().GetResponseStream();
                        string ls_data = new StreamReader(objStream).ReadToEnd();

                        if (!this.ZpracujDataCNB(ls_data, ld_datod))
                        {
                            as_error = "Stažená data se nepodařilo zpracovat!";
                            BraneVio.WriteLine("KurzyMenAktualizace", "ERROR: " + as_error);
                            BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") end");
                            return false;
                        }
                    }
                }
                else if (ls_kod == "EUR")
                {
                    // The full history file is fetched when ad_od lies more than 90 days back, as
                    // F_DateTime.DaysAfter counts it; otherwise the 90-day file covers the range.
                    if (F_DateTime.DaysAfter(ld_datod, DateTime.Today) > 90)
                    {
                        ls_list.Add("https://www.ecb.europa.eu/stats/eurofxref/eurofxref-hist.xml");
                    }
                    else
                    {
                        ls_list.Add("https://www.ecb.europa.eu/stats/eurofxref/eurofxref-hist-90d.xml");
                    }
                    foreach (string ls_url1 in ls_list)
                    {
                        XmlDocument doc;

                        // Without a proxy XmlDocument loads the URL itself. With one, WebClient
                        // downloads the bytes through the proxy and the document is loaded from
                        // memory. XmlResolver is null in both branches, so external resources
                        // referenced by the document are not resolved.
                        if (proxy == null)
                        {
                            doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.Load(ls_url1);

                            if (!this.ZpracujDataECB(doc, ld_datod))
                            {
                                as_error = "Stažená data se nepodařilo zpracovat!";
                                BraneVio.WriteLine("KurzyMenAktualizace", "ERROR: " + as_error);
                                BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") end");
                                return false;
                            }
                        }
                        else
                        {
                            var wd =  new System.Net.WebClient() { Proxy = (IWebProxy) proxy}.DownloadData(ls_url1); 
                            MemoryStream ms = new MemoryStream(wd);
                            doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.Load(ms);

                            if (!this.ZpracujDataECB(doc, ld_datod))
                            {
                                as_error = "Stažená data se nepodařilo zpracovat!";
                                BraneVio.WriteLine("KurzyMenAktualizace", "ERROR: " + as_error);
                                BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") end");
                                return false;
                            }
                        }


                    }
                }
                else
                {
                    // Only CZK and EUR have a source; any other home currency fails here before
                    // any network access.
                    as_error = "Pro měnu " + ls_kod + " není aktualizace dat z internetu naprogramována!";
                    BraneVio.WriteLine("KurzyMenAktualizace", "ERROR: " + as_error);
                    BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") end");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The message collects the exception type and text, then the first file-and-line
                // location found in the stack trace, with English or Czech wording. The same is
                // then done for one level of inner exception.
                as_error = "Aktualizace měnových kurzů selhala: " + ex.GetType().ToString() + ": " + ex.Message;
                Match match = Regex.Match(ex.StackTrace, "[a-zA-Z\\.]+\\:(line|řádek)\\x20[0-9]+");
                if (match.Success)
                {
                    as_error = as_error + "(" + ex.StackTrace.Substring(match.Index, match.Length) + ")";
                }
                if (ex.InnerException != null)
                {
                    as_error = as_error + ":" + ex.InnerException.GetType().ToString() + ": " + ex.InnerException.Message;
                    match = Regex.Match(ex.InnerException.StackTrace, "[a-zA-Z\\.]+\\:(line|řádek)\\x20[0-9]+");
                    if (match.Success)
                    {
                        as_error = as_error + "(" + ex.InnerException.StackTrace.Substring(match.Index, match.Length) + ")";
                    }
                }
                
                BraneVio.WriteLine("KurzyMenAktualizace", "ERROR: " + as_error);
                BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") end");
                return false;
            }
            BraneVio.WriteLine("KurzyMenAktualizace", "AktualizujOd(" + ad_od.ToString() + ") end");
            return true;
        }

        /// <summary>
        /// Reads an ECB document shaped as root &gt; Cube &gt; Cube with a time attribute &gt; Cube
        /// with currency and rate attributes, storing each selected rate with amount 1. Malformed
        /// dates, missing attributes or unparsable rates throw to the caller's catch; otherwise it
        /// commits once and returns true.
        /// </summary>
        private bool ZpracujDataECB(XmlDocument xdoc, DateTime ad_datod)
        {
            XmlNodeList xnlRatesByDates;
            XmlNodeList xnlRatesByCurrencies;
            XmlNode xnRatesByDates;
            XmlNode xnRatesByCurrencies;
            XmlNode xnRatesByCurrency;
            string ls_kurz;
            string ls_mena;
            DateTime ld_datu;
            decimal ld_cizi_na_1_czk;
            
            int li_mnozstvi = 1;

            foreach (XmlNode xnord in xdoc.DocumentElement.ChildNodes)
            {
                if (xnord.Name != "Cube")
                    continue;

                xnRatesByDates = xnord;
                if (xnRatesByDates == null)
                    continue;

                xnlRatesByDates = xnRatesByDates.ChildNodes;

                var r = xnlRatesByDates != null ? xnlRatesByDates.Count : 0;
                for (int li = 0; li < r; li++)
                {
                    xnRatesByCurrencies = xnlRatesByDates.Item(li);
                    if (xnRatesByCurrencies.Name != "Cube")
                        continue;

                    // Time values of any length other than 10 are skipped; a yyyy-MM-dd value is
                    // cut at fixed positions: year 0–3, month 5–6, day 8–9.
                    ls_kurz = xnRatesByCurrencies.Attributes["time"].Value;

                    if (String.IsNullOrEmpty(ls_kurz) || ls_kurz.Length != 10)
                        continue;

                    ld_datu = new DateTime(Int32.Parse(ls_kurz.Substring(0, 4)), Int32.Parse(ls_kurz.Substring(5, 2)),
                        Int32.Parse(ls_kurz.Substring(8, 2)));

                    // Days are read in document order, and the first day older than ad_datod ends
                    // the loop. This relies on the newest day coming first; older days after it
                    // are never read.
                    if (ld_datu < ad_datod)
                        break;

                    xnlRatesByCurrencies = xnRatesByCurrencies.ChildNodes;
                    var r1 = xnlRatesByCurrencies != null ? xnlRatesByCurrencies.Count : 0;
                    for (int li1 = 0; li1 < r1; li1++)
                    {
                        xnRatesByCurrency = xnlRatesByCurrencies.Item(li1);
                        if (xnRatesByCurrency.Name != "Cube")
                            continue;

                        ls_mena = xnRatesByCurrency.Attributes["currency"].Value;
                        ld_cizi_na_1_czk = Decimal.Parse(
                            xnRatesByCurrency.Attributes["rate"].Value,
                            System.Globalization.NumberFormatInfo.InvariantInfo);

                        // A rate is stored when its code occurs in is_meny_aktualizuj or the list
                        // contains "*"; zero or negative rates are not stored.
                        if (is_meny_aktualizuj.IndexOf(ls_mena) >= 0 || is_meny_aktualizuj.IndexOf("*") >= 0)
                        {
                            if (ld_cizi_na_1_czk > 0)
                                AlriDor.Obecne.KurzMeny.InsertOrUpdate(ld_datu, ls_mena, ld_cizi_na_1_czk, li_mnozstvi);
                        }

                    }
                }

            }


            // Reached only after all rows are written; if parsing throws earlier, this commit does
            // not run.
            SqlPrikaz.Commit();

            return true;
        }

        /// <summary>
        /// Parses a CNB text file in one of two layouts chosen by its first line. The daily layout
        /// has a date line, a fixed header and one row per currency; the yearly layout has a
        /// "Datum|..." header and one row per day. Empty input is accepted without any write. An
        /// unknown layout or a bad row throws, so the method returns true or throws.
        /// </summary>
        private bool ZpracujDataCNB(string as_data, DateTime ad_datod)
        {
            if (string.IsNullOrEmpty(as_data))
                return true;
            string ls_line;
            string ls_datum;
            string ls_mena;
            string ls_kod;
            string ls_kurz;
            string ls_cizi_na_1_czk;
            string[] ls_column;
            string[] ls_menyline;
            DateTime ld_datum;
            DateTime ld_datum2;
            decimal ld_cizi_na_1_czk;
            int li_mnozstvi;
            int li;
            
            StringReader sr = new StringReader(as_data);
            // li follows the current input line number for the error messages.
            li = 1;

            ls_line = sr.ReadLine();
            ls_datum = ls_line;
            // Daily layout: the first line starts with a dd.MM.yyyy date followed by " #", so " #"
            // sits at index 10; day, month and year are cut from positions 0, 3 and 6.
            if (ls_datum.IndexOf(" #") == 10)
            {
                ld_datum = new DateTime(Int32.Parse(ls_datum.Substring(6,4)), Int32.Parse(ls_datum.Substring(3,2)), Int32.Parse(ls_datum.Substring(0,2)));
                
                li++;
                ls_line = sr.ReadLine();
                // The header must match exactly; any other second line aborts the whole file.
                if (ls_line != "země|měna|množství|kód|kurz")
                    throw new Exception("Formát dat je nesprávný (řádek: 2.)");
                li++;
                ls_line = sr.ReadLine();

                while (ls_line != null && ls_line.Length > 0)
                {
                    // Each row has five columns: country, currency name, amount, code, rate. For
                    // example, amount "100", code "JPY" and rate "15,123" store 15.123 with amount
                    // 100. Rows with an empty rate are skipped, and the first empty line or the
                    // end of input stops reading.
                    ls_column = ls_line.Split('|');
                    if (ls_column.Length != 5)
                        throw new Exception("Formát dat je nesprávný, chybný počet sloupců (řádek: " + li + ".)");
                    li_mnozstvi = Int32.Parse(ls_column[2]);
                    ls_kod = ls_column[3];
                    ls_kurz = ls_column[4];
                    if (ls_kurz != "")
                    {
                        // The file uses a decimal comma; replacing it with the invariant separator
                        // lets Decimal.Parse read it whatever the thread culture is.
                        ls_kurz = ls_kurz.Replace(",", System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                        ld_cizi_na_1_czk = Decimal.Parse(ls_kurz, System.Globalization.NumberFormatInfo.InvariantInfo);
                        if (is_meny_aktualizuj.IndexOf(ls_kod) >= 0 || is_meny_aktualizuj.IndexOf("*") >= 0)
                        {
                            AlriDor.Obecne.KurzMeny.InsertOrUpdate(ld_datum, ls_kod, ld_cizi_na_1_czk, li_mnozstvi);
                        }
                    }

                    
                    li++;
                    ls_line = sr.ReadLine();
                }

                SqlPrikaz.Commit();
            }
            else if(ls_datum.Length >= 10 && ls_datum.Substring(0,6) == "Datum|")
            {
                // Yearly layout: the first line is the header, e.g. "Datum|1 AUD|100 JPY|...", and
                // its cells define the amount and code for each later column.
                ls_menyline = ls_datum.Split('|');
                if (ls_menyline.Length < 2)
                    throw new Exception("Formát dat je nesprávný, chybný počet sloupců (řádek: " + li + ".)");
                li++;
                ls_line = sr.ReadLine();


                while (ls_line != null && ls_line.Length > 0)
                {
                    ls_column = ls_line.Split('|');
                    // A repeated "Datum" row replaces the header for the rows after it, so the
                    // column set can change within one file. Each time this happens, rows with
                    // code BYR dated on or after the fixed date are deleted.
                    if (ls_column.Length != 0 && ls_column[0] == "Datum")
                    {
                        ls_menyline = ls_column;
                        ld_datum2 = new DateTime(2016, 7, 29);

                        SqlPrikaz.ExecuteNonQuery("delete from kurzy_men where kod = 'BYR' and datum >= " + SqlPrikaz.ValueToString(ld_datum2), true);
                    }
                    else
                    {
                        // Every data row must have exactly as many columns as the header currently
                        // in force.
                        if (ls_column.Length != ls_menyline.Length)
                            throw new Exception("Formát dat je nesprávný, počet sloupců neodpovídá 1. řádku (řádek: " + li + ".)");
                        ls_datum = ls_column[0];

                        if (ls_datum.Length == 10)
                        {
                            ld_datum = new DateTime(Int32.Parse(ls_datum.Substring(6, 4)), Int32.Parse(ls_datum.Substring(3, 2)), Int32.Parse(ls_datum.Substring(0, 2)));
                            // Rows whose date field is not 10 characters long, or which are dated
                            // before ad_datod, are skipped without error.
                            if (ld_datum >= ad_datod)
                            {

                                for (int ic = 1; ic < ls_column.Length; ic++)
                                {
                                    ls_mena = ls_menyline[ic];
                                    // Header cells without a space are skipped. Otherwise the
                                    // number before the first space is the amount and the rest is
                                    // the code, e.g. "100 JPY" gives amount 100 and code JPY.
                                    if (ls_mena.IndexOf(" ") > 0 && ls_mena.IndexOf(" ") < ls_mena.Length)
                                    {
                                        li_mnozstvi = Int32.Parse(ls_mena.Substring(0, ls_mena.IndexOf(" ")));
                                        ls_kod = ls_mena.Substring(ls_mena.IndexOf(" ") + 1);

                                        ls_cizi_na_1_czk = ls_column[ic];
                                        if (ls_cizi_na_1_czk != "")
                                        {
                                            ls_cizi_na_1_czk = ls_cizi_na_1_czk.Replace(",",
                                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat
                                                    .NumberDecimalSeparator);
                                            ld_cizi_na_1_czk = Decimal.Parse(ls_cizi_na_1_czk,
                                                System.Globalization.NumberFormatInfo.InvariantInfo);
                                            
                                            if (is_meny_aktualizuj.IndexOf(ls_kod) >= 0 || is_meny_aktualizuj.IndexOf("*") >= 0)
                                            {
                                                AlriDor.Obecne.KurzMeny.InsertOrUpdate(ld_datum, ls_kod, ld_cizi_na_1_czk, li_mnozstvi);
                                            }
                                        }
                                    }

                                }

                            }
                        }

                    }

                    li++;
                    ls_line = sr.ReadLine();
                }

                // One commit after the whole file has been read.
                SqlPrikaz.Commit();
            }
            else
            {
                throw new Exception("Neznámý formát dat! " + ls_datum);
            }
            
            return true;
        }

    }
}
