using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using System.Reflection;
using System.Xml.Serialization;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Management;
using System.Diagnostics;

namespace AlriDor.AS.ASClasses
    {
    /// <summary>
    /// Knihovna obsahujicí funkce vztahující se ke konkrétnímu nástroji (buildu) AS.
	/// kod je upraven pro netframework4 (pred verzi s7_1249_2)
    /// </summary>
    public class ASInfo
	    {
		private static string _version = string.Empty;
		private static string _serviceName = string.Empty;

		/// <summary>
		/// Aktuální verze AS serveru
		/// </summary>
		public static string Version
		{	
			get 
			{
				// The cached value is used once set; the build info resource is read only on the
				// first call.
				if (string.IsNullOrEmpty(_version))
				{
                    
                    try
                    {
                        //Přečte verzi z BuildInfo nasazenou při compilaci pouze ve speciální verzi.
                        var version = XDocument.Load(XmlReader.Create(Assembly.GetEntryAssembly().GetManifestResourceStream("ASServer.Resources.BuildInfo.xml"))).XPathSelectElement("/root/version");

                        if (version != null && version.Value != "1.0.0.0")
                            _version = version?.Value;
                    }
                    catch
                    {

                    }
				}

				if (string.IsNullOrEmpty(_version))
				{
					// The fallback is the entry assembly version; a missing or unreadable build
					// info resource is silently skipped.
					_version = Assembly.GetEntryAssembly().GetName().Version.ToString();
				}
				
				return _version; 
			}			
		}

		/// <summary>
		/// Returns only the cached value, so it stays empty until Version has been read.
		/// </summary>
		public static string PeltaTixVersion
		{
			get { return _version; }
		}

		/// <summary>
		/// jméno služby, která je jako server AS instalována.
		/// </summary>
		public static string ServiceName
		{
			get
			{
				// Cached after the first successful lookup; a failed lookup is retried on the next
				// call.
				if (String.IsNullOrEmpty(_serviceName))
				{
					_serviceName = _GetServiceName();
				}
				return _serviceName;
			}
		}

		/// <summary>
		/// Zjistí jméno služby, pod kterou je server AS spuštěn.
		/// </summary>
		/// <returns>jméno služby ve tvaru AlriDorAS_Server</returns>
		protected static string _GetServiceName()
		{
			int processId = Process.GetCurrentProcess().Id;
			// WMI is queried for the service whose process id is this process; the first match is
			// returned.
			string sqlSelect = "SELECT * FROM Win32_Service where ProcessId = " + processId;
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(sqlSelect);

			try
			{
				foreach (ManagementObject strObj in searcher.Get())
				{
					return strObj["Name"].ToString();
				}
			}
			catch (NotImplementedException)
			{
				// Mono on Unix has no WMI; there every server is the dispatcher and bears its name.
				return System.Configuration.ConfigurationManager.AppSettings["dispatcherName"];
			}

			// Throws when the process does not run as a Windows service, for example when started
			// from a console.
			throw new Exception("Can not get the ServiceName");
		}
	    }
     }
