/*
 * Appends log entries to XML files in the directory given to the constructor. Message and
 * exception entries are always written to Insolvence_log.xml; time entries go to
 * Insolvence_logTime.xml only when their source is enabled in the configuration, which is read
 * again from the configuration file on every time entry. Each write loads the whole file, adds one
 * element and saves the whole file back. InsrDB and InsrWS create a new instance in their
 * TimeMonitor stop handlers.
 */
using System;
using AlriDor.Obecne;
using System.IO;
using System.Xml.Linq;

namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS
{
	/// <summary>
	/// Log ISIR do XML souboru v adresari aLogPath: zpravy a chyby do Insolvence_log.xml, casove udaje do
	/// Insolvence_logTime.xml (jen zdroje jmenovane v klici LogSource konfiguracniho souboru, oddelene ;).
	/// </summary>
	public class InsrAudit
	{
		private const string _FileName = "Insolvence_log.xml";
		private const string _FileNameTime = "Insolvence_logTime.xml";
		private string _ConfigFile;
		private string _Path;

		public InsrAudit(string aConfigFile, string aLogPath)
		{
			_ConfigFile = aConfigFile;
			_Path = aLogPath;
		}

		public void WriteAuditMessage(string aMessage)
		{
			_WriteAuditXML(_FileName, _PrepareAudit(aMessage, "Message"));
		}

		public void WriteAuditException(string aException)
		{
			_WriteAuditXML(_FileName, _PrepareAudit(aException, "Exception"));
		}

		public void WriteAuditTimeDB(TimeMonitor aTM, string aMessage)
		{
			if (_IsLog("TimeDB"))
				_WriteAuditXML(_FileNameTime, _PrepareAuditTime(aTM, aMessage, "DB"));
		}

		public void WriteAuditTimeWS(TimeMonitor aTM, string aMessage)
		{
			if (_IsLog("TimeWS"))
				_WriteAuditXML(_FileNameTime, _PrepareAuditTime(aTM, aMessage, "WS"));
		}

		public void WriteAuditTimeProcess(TimeMonitor aTM, string aMessage)
		{
			if (_IsLog("TimeProcess"))
				_WriteAuditXML(_FileNameTime, _PrepareAuditTime(aTM, aMessage, "Process"));
		}

		/// <summary>
		/// Prida element do souboru; soubor, ktery neexistuje, zalozi s korenem ISIR.
		/// </summary>
		private void _WriteAuditXML(string aFileName, XElement aXML)
		{
			// A null path is replaced by an empty one, so the file name is then taken relative to
			// the current working directory.
			string file = Path.Combine(_Path ?? "", aFileName);
			// An existing file is loaded whole and the entry is added under whatever root it
			// already has; ISIR is used only when a new file is started.
			XElement xe = File.Exists(file) ? XElement.Load(file) : new XElement("ISIR");
			xe.Add(aXML);
			xe.Save(file);
		}

		private XElement _PrepareAudit(string aText, string aTypeMessage)
		{
			string user = (string.IsNullOrEmpty(Environment.UserDomainName) ? "" : Environment.UserDomainName + @"\") + Environment.UserName;
			// The element is named after the entry type, Message or Exception; the timestamp has
			// day and month without leading zeros and 24-hour time.
			return new XElement(aTypeMessage,
				new XAttribute("DateTime", DateTime.Now.ToString("d.M.yyyy HH:mm:ss")),
				new XAttribute("AppName", System.Diagnostics.Process.GetCurrentProcess().ProcessName),
				new XAttribute("UserName", user),
				new XElement("Text", aText));
		}

		private XElement _PrepareAuditTime(TimeMonitor aTM, string aText, string aTypeMessage)
		{
			// A missing start, end or difference is written as an empty attribute; DiffTime is the
			// difference in seconds, formatted with the current culture, so its decimal separator
			// follows that culture.
			return new XElement(aTypeMessage,
				new XAttribute("DateTime", DateTime.Now.ToString("d.M.yyyy HH:mm:ss")),
				new XAttribute("StartTime", aTM.StartTime.HasValue ? aTM.StartTime.Value.ToString("d.M.yyyy HH:mm:ss") : ""),
				new XAttribute("EndTime", aTM.EndTime.HasValue ? aTM.EndTime.Value.ToString("d.M.yyyy HH:mm:ss") : ""),
				new XAttribute("DiffTime", aTM.TimeDiff.HasValue ? aTM.TimeDiff.Value.TotalSeconds.ToString() : ""),
				new XElement("Text", aText));
		}

		private bool _IsLog(string aSource)
		{
			string logSource = new WSAppConfigSetting(_ConfigFile).AppSettings["LogSource"]?.Value;
			// Wrapping both strings in semicolons matches whole names only: LogSource
			// "TimeDB;TimeWS" becomes ";TimeDB;TimeWS;", which contains ";TimeWS;" but not
			// ";Time;". Matching is case-sensitive, and a space after a semicolon stops the
			// following name from matching.
			return !string.IsNullOrEmpty(logSource) && (";" + logSource + ";").Contains(";" + aSource + ";");
		}
	}
}
