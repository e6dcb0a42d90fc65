/*
 * Builds the application's database object from a named connection string, first turning a
 * marker-wrapped coded password back into plain text. CreateDatabase keeps the entry name, the
 * decoded string and the provider in static fields that GetUserName and the properties read later,
 * so these stay null until it runs. The new database is stored in Globals.Db. For the Oracle
 * client provider, the optimizer features level may then be set from a parameter.
 */
using System;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Configuration;
using AlriDor.Zpravy;
using System.Diagnostics;
using AlriDor.Funkce;
using AlriDor.Data;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace AlriDor.AS.ASClasses
{
	public class ASDatabase
	{
		/// <summary>
		/// Marker pairs around a coded password in a connection string, long and short form.
		/// </summary>
		public const string LongKSCryptoBegStr = "!!!KSAS1!!!";
		public const string LongKSCryptoEndStr = "!!!KSAS2!!!";
		public const string ShortKSCryptoBegStr = "!K1!";
		public const string ShortKSCryptoEndStr = "!K2!";

		private static string _connectionStringName;
		private static string _connectionString;
		private static string _providerName;

		public static string ConnectionStringName
		{
			get { return _connectionStringName; }
		}
		public static string ConnectionString
		{
			get { return _connectionString; }
		}
		public static String ProviderName
		{
			get { return _providerName; }
		}


		public static Database CreateDatabase()
		{
			Database db;

			// The app setting holds only the name of the connectionStrings entry. An unknown name
			// makes the lookup null, and reading its ConnectionString then throws.
			string connectionStringName = ConfigurationManager.AppSettings["connectionString"];
			var _connectionStringSettings = ConfigurationManager.ConnectionStrings[connectionStringName];
			string connectionString = _connectionStringSettings.ConnectionString;

			DecryptingPassword(ref connectionString);

			_connectionStringName = connectionStringName;
			_connectionString = connectionString;
			_providerName = _connectionStringSettings.ProviderName;

			EventLogWorker.PutToLog("Použitý provider: " + _providerName,
																System.Diagnostics.EventLogEntryType.Information);

			// The ODBC path passes only the entry name; other providers get the decoded string
			// directly.
			if (_providerName == "System.Data.Odbc")
			{
				db = DatabasePodleParam.Create(_connectionStringName);
				Globals.Db = db;
			}
			else
			{
				db = DatabaseFactory.CreateDatabase(_connectionStringName, connectionString, _providerName);
				Globals.Db = db;
			}
			OpimizeOra(_providerName);
			return db;
		}

		/// <summary>
		/// Replaces the first marker pair and the text between them with OLENotifikace.Code of that
		/// text. The short pair is tried only when both long markers are not present. Returns true
		/// after a replacement and false when neither pair is found, leaving the string unchanged.
		/// </summary>
		public static bool DecryptingPassword(ref string connection_string)
		{
			string startDelimiter1 = "!!!KSAS1!!!";
			string startDelimiter2 = "!!!KSAS2!!!";
			if ((connection_string.Contains(startDelimiter1)) && (connection_string.Contains(startDelimiter2)))
			{
				int startIndex = connection_string.IndexOf(startDelimiter1);

				if (startIndex >= 0)
				{
					startIndex = startIndex + startDelimiter1.Length;
				}

				int endIndex = connection_string.IndexOf(startDelimiter2);

				if (endIndex >= 0)
				{
					endIndex = endIndex + startDelimiter2.Length;
				}

				// With short markers in "Pwd=!K1!abc!K2!", startIndex is 4+4=8, endIndex is
				// 11+4=15, and the length is 15-8-4=3, which gives "abc".
				string ocistenehesloZachyceno = connection_string.Substring(startIndex, (endIndex - startIndex - startDelimiter2.Length));

				string ocistenehesloZachyceno2 = OLENotifikace.Code(ocistenehesloZachyceno, 22);

				connection_string = connection_string.Replace((startDelimiter1 + ocistenehesloZachyceno + startDelimiter2), ocistenehesloZachyceno2);

				return true;
			}
			else
			{
				startDelimiter1 = "!K1!";
				startDelimiter2 = "!K2!";
				if ((connection_string.Contains(startDelimiter1)) && (connection_string.Contains(startDelimiter2)))
				{
					int startIndex = connection_string.IndexOf(startDelimiter1);

					if (startIndex >= 0)
					{
						startIndex = startIndex + startDelimiter1.Length;
					}

					int endIndex = connection_string.IndexOf(startDelimiter2);

					if (endIndex >= 0)
					{
						endIndex = endIndex + startDelimiter2.Length;
					}

					string ocistenehesloZachyceno = connection_string.Substring(startIndex, (endIndex - startIndex - startDelimiter2.Length));

					string ocistenehesloZachyceno2 = OLENotifikace.Code(ocistenehesloZachyceno, 22);

					connection_string = connection_string.Replace((startDelimiter1 + ocistenehesloZachyceno + startDelimiter2), ocistenehesloZachyceno2);

					return true;
				}
			}
			return false;
		}

		public static void OpimizeOra(string aProvider)
		{
			// Both sides are upper-cased, so any casing of the Oracle client provider name
			// matches.
			if (aProvider.ToUpper() == ("System.Data.OracleClient").ToUpper())
			{
				string features = AlriDor.Funkce.Parametr_cti.Get("ora_optimizer")?.Trim();
				if (string.IsNullOrWhiteSpace(features))
					return;
				foreach (var character in features)
				{
					if (!Char.IsDigit(character) && character != '.')
						return;
				}
				SqlPrikaz.ExecuteNonQuery("ALTER SESSION SET optimizer_features_enable = '" + features + "'", true, null);
			}
		}

		/// <summary>
		/// metoda vrací uživatelské jméno z connection stringu
		/// </summary>
		/// <returns></returns>
		public static string GetUserName()
		{
			string retVar = null;

			try
			{
				// ODBC strings name the user by Uid or User, and Uid wins when both are present;
				// other providers are read through the SQL Server builder's UserID.
				if (_providerName == "System.Data.Odbc")
				{
					var builder = new OdbcConnectionStringBuilder(_connectionString);
					string property = builder.ContainsKey("Uid") ? "Uid" : builder.ContainsKey("User") ? "User" : null;
					if (property != null && builder.ContainsKey(property))
					{
						retVar = builder[property].ToString();
					}
				}
				else
				{
					SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_connectionString);
					retVar = builder.UserID;
				}
			}
			catch (Exception ex)
			{
				Audit audit = new Audit();
				audit.Write(ex, null, true, Audit.AuditSourceType.KSAS);
			}
			return retVar;
		}
	}
}
