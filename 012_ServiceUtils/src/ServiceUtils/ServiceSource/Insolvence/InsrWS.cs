/*
 * Queries the insolvency web service for one subject through the generated
 * IsirWsCuzkPortTypeClient. The client is built with optional credentials from the application
 * settings. A status carrying an error code is turned into an exception. On success the reported
 * synchronization time is kept in casSynchronizace, and rc and psc values in the results are
 * normalized. The service call is timed, and Stop writes a WS timing record through InsrAudit.
 */
using System;
using System.Configuration;
using System.Linq;
using AlriDor;
using ServiceUtils.wsr_Isir2;

namespace ServiceUtils.ServiceSource.Insolvence
{
    /// <summary>
    /// Slouzi pro komunikaci s Web Sluzbou.
    /// </summary>
    public class InsrWS
    {
        /// <summary>
        /// Casovac operaci 
        /// </summary>
        private TimeMonitor _timeMonitor;

        /// <summary>
        /// Datum a cas na strane WS slouzici k synchronizaci zdroju.
        /// </summary>
        private DateTime? _casSynchronizace;

        /// <summary>
        /// Datum a cas na strane WS slouzici k synchronizaci zdroju.
        /// </summary>
        public DateTime? casSynchronizace
        {
            get
            {
                return _casSynchronizace;
            }
            // A null value is ignored, so a synchronization time from an earlier call survives a
            // response that does not report one.
            set
            {
                if (value.HasValue)
                {
                    _casSynchronizace = value;
                }
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public InsrWS()
        {
            _timeMonitor = new TimeMonitor();
            _timeMonitor.OnStop += new StopHandler(LogTimeDelay);
        }

        private IsirWsCuzkPortTypeClient GetProxyISIR()
        {
            // cteni nastaveni ProxyUserName, ProxyPassword a ProxyDomain
            string proxyUserName = ConfigurationManager.AppSettings["ProxyUserName"] == null ? string.Empty :
                ConfigurationManager.AppSettings["ProxyUserName"].ToString();
            string proxyPassword = ConfigurationManager.AppSettings["ProxyPassword"] == null ? string.Empty :
                ConfigurationManager.AppSettings["ProxyPassword"].ToString();
            string proxyDomain = ConfigurationManager.AppSettings["ProxyDomain"] == null ? string.Empty :
                ConfigurationManager.AppSettings["ProxyDomain"].ToString();

            IsirWsCuzkPortTypeClient proxy = new IsirWsCuzkPortTypeClient();
            // Credentials are set only when both the user name and the password are non-empty;
            // otherwise the client keeps its default configuration.
            if (proxyUserName != string.Empty && proxyPassword != string.Empty)
            {
                proxy.ClientCredentials.UserName.UserName = proxyUserName;
                proxy.ClientCredentials.UserName.Password = proxyPassword;
            }
            return proxy;
        }

        /// <summary>
        /// Slouzi ke stazeni insolvencnich udaju pres webovou sluzbu.
        /// </summary>
        /// <param name="aRC">Rodne cislo subjektu.</param>
        /// <param name="aJmeno">Jmeno subjektu.</param>
        /// <param name="aPrijmeni">Prijmeni subjektu.</param>
        /// <param name="aDatumNarozeni">Datum narozeni subjektu.</param>
        /// <param name="aJenAktualniRizeni">Filtr zda vratit jen aktualni rizeni.</param>
        /// <param name="aIsirStatus">Stav odpovedi webove sluzby.</param>
        public isirWsCuzkData[] GetIsirData(string aRC, string aJmeno, string aPrijmeni, DateTime? aDatumNarozeni,
            bool aJenAktualniRizeni, out isirWsCuzkStatus aIsirStatus)
        {
            isirWsCuzkData[] isirData = new isirWsCuzkData[0];
            // A null RC is sent as an empty string, and a missing birth date is sent as
            // default(DateTime), because the service call needs non-null values.
            if (string.IsNullOrEmpty(aRC))
            {
                aRC = "";
            }
            if (!aDatumNarozeni.HasValue)
            {
                aDatumNarozeni = new DateTime?(new DateTime());
            }
            isirWsCuzkStatus isirStatus = new isirWsCuzkStatus();
            IsirWsCuzkPortTypeClient proxy = GetProxyISIR();
            try
            {
                // aJenAktualniRizeni selects the filter value T; otherwise F is sent.
                filtrRazeniType rozsah = aJenAktualniRizeni ?
                                  filtrRazeniType.T :
                                  filtrRazeniType.F;
                // For one configured customer, TLS 1.2 is forced through ServicePointManager,
                // which affects every later connection in the process.
                if (Zakaznik.IsCurrent("RENVENOR_GROUP"))
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
                _timeMonitor.Start("Načítání udajů z webové služby");
                isirData = proxy.getIsirWsCuzkData(
                            "",
                            aRC,
                            "",
                            0,
                            0,
                            aPrijmeni,
                            aJmeno,
                            aDatumNarozeni.Value,
                            200,
                            rozsah,
                            out isirStatus);
                proxy.Close();
                // Stop fires LogTimeDelay. If the call throws first, the catch below aborts the
                // proxy and no timing record is written.
                _timeMonitor.Stop();

                aIsirStatus = isirStatus;
                // Error code WS2 together with zero results counts as a normal empty answer. It
                // returns early, so the synchronization time is not updated in this case.
                if (isirStatus.kodChyby == kodChybyType.WS2 && isirStatus.pocetVysledku == 0)
                {
                    return isirData;
                }
                string textChyby = string.IsNullOrEmpty(isirStatus.textChyby) ? "" : " | Text chyby: " + isirStatus.textChyby;
                string popisChyby = string.IsNullOrEmpty(isirStatus.popisChyby) ? "" : " | Popis chyby: " + isirStatus.popisChyby;
                // Any other specified error code throws, for example "Kód chyby: X | Text chyby:
                // ..."; the catch then aborts the proxy and rethrows.
                if (isirStatus.kodChybySpecified)
                {
                    throw new Exception("Kód chyby: " + isirStatus.kodChyby.ToString() + textChyby + popisChyby);
                }
            }
            catch
            {
                proxy.Abort();
                throw;
            }

            // The stored synchronization time changes only when the service marks it as specified.
            if (isirStatus.casSynchronizaceSpecified)
            {
                casSynchronizace = isirStatus.casSynchronizace;
            }

            for (int i = 0; i < isirData.Count(); i++)
            {
                isirData[i].rc = ModifyRC(isirData[i].rc);
                isirData[i].psc = ModifyPSC(isirData[i].psc);
            }

            return isirData;
        }

        private string ModifyPSC(string aPSC)
        {
            if (!string.IsNullOrEmpty(aPSC))
            {
                return aPSC.Replace(" ", "");
            }
            return aPSC;
        }

        private string ModifyRC(string aRC)
        {
            string result = aRC;
            // Removes '/', '-' and 'ú' from the value, for example "12/34-56" becomes "123456";
            // null passes through.
            result = result == null ? result : result.Replace("/", "");
            result = result == null ? result : result.Replace("-", "");
            result = result == null ? result : result.Replace("ú", "");
            return result;
        }

        private void LogTimeDelay()
        {
            // Timing records from this class carry ID "-1".
            InsrAudit audit = new InsrAudit(-1);
            audit.WriteAuditTimeWS(_timeMonitor, _timeMonitor.Message);
        }

        /// <summary>
        /// Calls GetIsirData with fixed sample inputs and discards the result; any service error
        /// propagates to the caller.
        /// </summary>
        public void Test()
        {
            isirWsCuzkStatus isirStatus = new isirWsCuzkStatus();
            GetIsirData("000101001", "Alena", "Vzorová", new DateTime(),
                        false, out isirStatus);
        }
    }
}
