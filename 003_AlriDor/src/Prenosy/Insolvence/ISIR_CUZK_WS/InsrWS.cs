/*
 * Calls the ISIR web service for one person and returns the matching records. GetIsirData builds a
 * new client from the ISIR configuration file on each call, times only the service call through
 * TimeMonitor, and logs the time via InsrAudit when Stop fires OnStop. After the call it reads the
 * returned status: an empty WS2 result comes back as is, any other reported error code becomes an
 * exception, and on success the service's synchronization time is kept in casSynchronizace and the
 * rc and psc fields of each record are stripped of separators.
 */
using System;
using AlriDor.Obecne;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS;

namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS
{
	/// <summary>
	/// Volani webove sluzby ISIR CUZK. Binding a adresa se berou z konfiguracniho souboru ISIR (endpoint s
	/// bindingConfiguration "IsirWsCuzkPortTypeBinding", jinak endpoint bez bindingConfiguration), prihlaseni k proxy
	/// z klicu ProxyUserName/ProxyPassword.
	/// </summary>
	public class InsrWS
	{
		private const string _EndpointConfigName = "IsirWsCuzkPortTypeBinding";
		private TimeMonitor _TimeMonitor;
		private string _ConfigFile;
		private string _LogPath;
		private DateTime? _casSynchronizace;

		/// <summary>
		/// Datum a cas na strane WS slouzici k synchronizaci zdroju.
		/// </summary>
		public DateTime? casSynchronizace
		{
			get { return _casSynchronizace; }
			// A null value is ignored, so once a synchronization time has been stored, a later
			// response without one keeps the earlier value.
			set { if (value.HasValue) _casSynchronizace = value; }
		}

		public InsrWS(string aConfigFile, string aLogPath)
		{
			_ConfigFile = aConfigFile;
			_LogPath = aLogPath;
			_TimeMonitor = new TimeMonitor();
			_TimeMonitor.OnStop += _LogTimeDelay;
		}

		private IsirWsCuzkPortTypeClient _GetProxyISIR()
		{
			WSAppConfigSetting config = new WSAppConfigSetting(_ConfigFile);
			ChannelEndpointElement endpoint = config.ResolveEndpoint(_EndpointConfigName) ?? config.ResolveEndpoint(string.Empty);
			if (endpoint == null)
				throw new Exception("V konfiguračním souboru ISIR není zadán endpoint '" + _EndpointConfigName + "'.");

			// An endpoint without a binding configuration gets a plain basic HTTP binding (transport security for https).
			System.ServiceModel.Channels.Binding binding = config.ResolveBinding(endpoint.BindingConfiguration)
				?? new BasicHttpBinding(endpoint.Address.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
			// An endpoint whose binding configuration does not resolve gets BasicHttpBinding, with
			// transport security only when the address scheme is https.
			IsirWsCuzkPortTypeClient proxy = new IsirWsCuzkPortTypeClient(binding, new EndpointAddress(endpoint.Address));
			string proxyUserName = config.AppSettings["ProxyUserName"]?.Value ?? string.Empty;
			string proxyPassword = config.AppSettings["ProxyPassword"]?.Value ?? string.Empty;
			// Proxy credentials are set only when both the user name and the password are
			// non-empty; one of them alone is ignored.
			if (proxyUserName != string.Empty && proxyPassword != string.Empty)
			{
				proxy.ClientCredentials.UserName.UserName = proxyUserName;
				proxy.ClientCredentials.UserName.Password = proxyPassword;
			}
			return proxy;
		}

		/// <summary>
		/// Stazeni insolvencnich udaju osoby. Chyba hlasena sluzbou (mimo WS2 = nic nenalezeno) vyvola vyjimku.
		/// </summary>
		public isirWsCuzkData[] GetIsirData(string aRC, string aJmeno, string aPrijmeni, DateTime? aDatumNarozeni,
			bool aJenAktualniRizeni, out isirWsCuzkStatus aIsirStatus)
		{
			isirWsCuzkStatus isirStatus = new isirWsCuzkStatus();
			isirWsCuzkData[] isirData;
			IsirWsCuzkPortTypeClient proxy = _GetProxyISIR();
			try
			{
				_TimeMonitor.Start("Načítání udajů z webové služby");
				// Arguments in order: empty ic, rc or empty, empty druhVec, 0 and 0 for bcVec and
				// rocnik, surname as nazevOsoby, first name, birth date or default DateTime when
				// none, at most 200 results and the T/F filter; a null array becomes an empty one.
				isirData = proxy.getIsirWsCuzkData("", aRC ?? "", "", 0, 0, aPrijmeni, aJmeno, aDatumNarozeni ?? new DateTime(), 200,
					aJenAktualniRizeni ? filtrRazeniType.T : filtrRazeniType.F, out isirStatus) ?? new isirWsCuzkData[0];
				proxy.Close();
				// Stop raises OnStop, which writes the WS time entry; when the call throws, Stop
				// is not reached and no time entry is written.
				_TimeMonitor.Stop();

				aIsirStatus = isirStatus;
				// WS2 with zero results counts as "nothing found" and returns at once, so
				// casSynchronizace is not updated for that response.
				if (isirStatus.kodChyby == kodChybyType.WS2 && isirStatus.pocetVysledku == 0)
				{
					return isirData;
				}
				// Any other specified error code, including WS2 when results were reported, is
				// raised as an exception joining the code with any text and description.
				if (isirStatus.kodChybySpecified)
				{
					throw new Exception("Kód chyby: " + isirStatus.kodChyby.ToString()
						+ (string.IsNullOrEmpty(isirStatus.textChyby) ? "" : " | Text chyby: " + isirStatus.textChyby)
						+ (string.IsNullOrEmpty(isirStatus.popisChyby) ? "" : " | Popis chyby: " + isirStatus.popisChyby));
				}
			}
			catch
			{
				// Both transport failures and the status exception thrown above reach this block;
				// the client is aborted and the original exception is rethrown with its stack.
				proxy.Abort();
				throw;
			}

			if (isirStatus.casSynchronizaceSpecified)
			{
				casSynchronizace = isirStatus.casSynchronizace;
			}

			foreach (isirWsCuzkData d in isirData)
			{
				// For example an rc of "12/34-56" becomes "123456"; null rc and psc values stay
				// null.
				d.rc = d.rc?.Replace("/", "").Replace("-", "").Replace("ú", "");
				d.psc = d.psc?.Replace(" ", "");
			}

			return isirData;
		}

		private void _LogTimeDelay()
		{
			new InsrAudit(_ConfigFile, _LogPath).WriteAuditTimeWS(_TimeMonitor, _TimeMonitor.Message);
		}
	}
}
