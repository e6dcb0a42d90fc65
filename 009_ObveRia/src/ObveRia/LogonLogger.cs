/*
 * Appends one line per login attempt to Logs\Logons.log under the application base directory,
 * unless the "Logons.log" app setting is "n". The directory and file are created on demand, and
 * access failures are rethrown with a message asking for write rights. Each line is a set of
 * key=value fields joined with ';'. Writes that fail with an IOException are retried up to ten
 * times, 100 ms apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using AlriDor.Diagnostics;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace ObveRia
{
	/// <summary>
	/// Class for writing login IP addresses to Logs/Logons.log
	/// </summary>
	public class LogonLogger
	{
		/// <summary>
		/// Write saved ip address from Logged user or Tries to log as user.
		/// </summary>
		/// <param name="login">Login</param>
		/// <param name="authMetod">Authentication method</param>
		/// <param name="result">Operation result</param>
		public static void WriteLine(string login, string authMetod, string result)
		{
			// Only the exact value "n" disables logging; a missing setting defaults to "" and
			// logging goes ahead.
			if (AlriDor.Funkce.AppConfiguration.GetAppSetting("Logons.log", "") == "n")
				return;
			string basePath = System.AppDomain.CurrentDomain.BaseDirectory;
			string logPath = basePath + "Logs\\";
			string logonFile = logPath + "Logons.log";

			//creates directory Logs if does not exists
			if(!Directory.Exists(logPath))
				Directory.CreateDirectory(logPath);

			//files must be writable by Authenticated Users.
			if(!File.Exists(logonFile))
			{
				try
				{
					FileStream fs = File.Create(logonFile);
					fs.Close();
				} catch(System.UnauthorizedAccessException ex)
				{
					throw new System.UnauthorizedAccessException("Do adresáře Logs nelze zapisovat! Přidělte skupině Autheticated Users právo měnit obsah složek Logs a Temp!", ex);
				}
			}
			// String concatenation turns a null login into an empty value, so a failed card lookup
			// still writes a "Login=" field.
			Dictionary<string, string> logDataRecord = new Dictionary<string, string>();
			logDataRecord.Add("Time", DateTime.Now.ToString("s"));
			logDataRecord.Add("HostIp", System.Web.HttpContext.Current.Request.UserHostAddress);
			logDataRecord.Add("Login", login);
			logDataRecord.Add("AuthenticationMethod", authMetod);
			logDataRecord.Add("Result", result);

			// SessionId is added only when session state is available for the request.
			if(System.Web.HttpContext.Current.Session != null)
				logDataRecord.Add("SessionId", System.Web.HttpContext.Current.Session.SessionID);

			string line = string.Join(";", logDataRecord.Select(x => x.Key + "=" + x.Value).ToArray());

			int autoRepeat = 10;
			// Attempts 1 to 9 that hit an IOException are traced, wait 100 ms and retry. On
			// attempt 10 the filter is false, so that IOException propagates. A successful write
			// reaches the break.
			for (int opakovat = 1; opakovat <= autoRepeat; opakovat++)
			{
				try
				{
					InternalWriteLine(logonFile, line);
				}
				catch(UnauthorizedAccessException ex)
				{
					throw new UnauthorizedAccessException("Do adresáře Logs nelze zapisovat! Přidělte skupině Autheticated Users právo měnit obsah složek Logs a Temp!", ex);
				}
				catch (IOException ex) when (opakovat < autoRepeat)
				{
					BraneVio.WriteLine($"Systému se nepodařilo zapsat do souboru Logons.log, pokus č. {opakovat} , " + ex.Message);
					Task.Delay(100).Wait();
					continue;
				}
				break;
			}
		}


		/// <summary>
		/// The file is opened for append, written and closed on each call, so no handle stays open
		/// between log lines.
		/// </summary>
		private static void InternalWriteLine(string logFile, string line)
		{
			StreamWriter logWriter = File.AppendText(logFile);
			logWriter.AutoFlush = true;
			logWriter.WriteLine(line);
			logWriter.Close();
			logWriter.Dispose();
		}
	}
}
