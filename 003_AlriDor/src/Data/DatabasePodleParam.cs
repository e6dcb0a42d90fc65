/*
 * Builds Enterprise Library Database objects from configured connection strings and checks that
 * the connected database's schema version fits the running application. Create resolves a name,
 * either given or from GetDefautlDbName, and substitutes SQL-login placeholders. It then sets the
 * Oracle environment, creates the database, and has _onDatabaseCreated run CheckDbStructure and,
 * for Oracle, OpimizeOra. GetDefaultConnectionString reads a given config file directly.
 * DBConnectNetBridge builds a database from supplied values, stores it in Globals.Db and runs no
 * structure check. The static _afterConnectCommand is shared by DBConnectNetBridge and the
 * connection-opened handler, so a later call replaces the command for every subscribed database.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Configuration;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Diagnostics;
using System.Data.Common;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Linq;
using AlriDor.Funkce;
using System.Xml;
using AlriDor.Exceptions;

namespace AlriDor.Data
{
	public class DatabasePodleParam
	{
		/// <summary>
		/// Runs the shared version check against Globals.Verze, then probes for the
		/// info_blob2.sdil_uloz column. The 0=1 filter returns no rows, so the query fails only if
		/// that table or column is absent or the server cannot answer.
		/// </summary>
		private static void CheckDbStructure(Database database)
        {
            string appVerze = Globals.Verze;
            CheckDbStructureAuto(database, "Tarsil portál", appVerze);

            //zkoušíme najít info_blob2 jako index na contenstore - pokud se nepodaří najít, pravděpodobně uložiště neexistuje = jsme připojeni na DB bez specifické DB pro CS
            string sql = "select sdil_uloz from info_blob2 where 0=1";
            DbCommand cmd = database.GetSqlStringCommand(sql);
            try
            {
                database.ExecuteScalar(cmd);
            }
            catch ( Exception ex)
            {
                // A failure with this particular HResult is reported as a busy server, asking the
                // user to retry later; any other failure asks for the database upgrade to be run.
                if(ex.HResult == -2146232060) {
                    throw new NoticeException("Nepodařilo se zkontrolovat verzi databáze " + database.Name + ", databázový server je vytížen, zkuste se přihlásit později.", ex);
                }

                throw new NoticeException("Kontaktujte prosím správce systému, v aplikaci Tarsil mzdy je potřeba spustit úpravu databáze " + database.Name, ex);
            }
        }

		/// <summary>
		/// Метод проверки структуры БД
		/// </summary>
		/// <param name="aDatabase">База данных</param>
		/// <param name="aAppName">Название приложения</param>
		/// <param name="aAppVersion">Версия приложения</param>
		/// <exception cref="NoticeException">Структура базы данных или приложения устарела</exception>
		public static void CheckDbStructureAuto(Database aDatabase, string aAppName, string aAppVersion)
        {
            string sql = "";
            string appVersion = aAppVersion;
            string dbVersion = "";
            string dbVersionLastChange = "";
            // Both reads share one catch, so a missing table or a connection error ends as a
            // NoticeException before any comparison is made.
            try
            {
                // The version stored on the pracovnici row is taken as the database version. If
                // the row or value is missing, dbVersion stays empty and the comparison block
                // below is skipped.
                sql = @"select verze from tabulky where nazev='pracovnici'";
                DbCommand cmd = aDatabase.GetSqlStringCommand(sql);
                object resDb = aDatabase.ExecuteScalar(cmd);
                if (resDb != null && !DBNull.Value.Equals(resDb))
                {
                    dbVersion = resDb as string;
                }

                // Finds the highest verze_zmena among rows of that same version. Trailing spaces
                // are trimmed before matching, and doubling single quotes keeps the value a valid
                // SQL literal.
                sql = @"select max(verze_zmena) from tabulky where verze='" + dbVersion.TrimEnd().Replace("'", "''") + "'";
                cmd = aDatabase.GetSqlStringCommand(sql);
                resDb = aDatabase.ExecuteScalar(cmd);
                if (resDb != null && !DBNull.Value.Equals(resDb))
                {
                    dbVersionLastChange = resDb as string;
                }
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2146232060)
                {
                    throw new NoticeException("Nepodařilo se zkontrolovat verzi databáze " + aDatabase.Name + ", databázový server je vytížen, zkuste se přihlásit později.", ex);
                }

                // --> aplikace se pravděpodobně zkouší připojit k DB bez specifické DB pro CS / neexistující DB
                throw new NoticeException("Kontaktujte prosím správce systému, v aplikaci Tarsil mzdy je potřeba spustit úpravu databáze " + aDatabase.Name, ex);
            }

            // The comparisons run only for application versions starting with CS16 and a non-empty
            // database version; in any other case the method returns without error.
            if (appVersion.StartsWith("CS16") && !dbVersion.Equals(""))
            {
                //uprava zaplaty
                appVersion = appVersion.Replace(",", ".").Replace(" ", "");
                dbVersion = dbVersion.Replace(",", ".").Replace(" ", "");
                dbVersionLastChange = dbVersionLastChange.Replace(",", ".").Replace(" ", "");

                // All three values are first normalised: commas become dots and spaces are
                // removed. A '.T' marker is then rewritten by inserting 0 before the last
                // character and dropping the T, so 'X.T5' becomes 'X.T05' and then 'X.05'.
                if (appVersion.Contains(".T"))
                {
                    appVersion = appVersion.Insert(appVersion.Length - 1, "0").Replace(".T", ".");
                }

                if (dbVersion.Contains(".T"))
                {
                    dbVersion = dbVersion.Insert(dbVersion.Length - 1, "0").Replace(".T", ".");
                }

                if (dbVersionLastChange.Contains(".T"))
                {
                    dbVersionLastChange = dbVersionLastChange.Insert(dbVersionLastChange.Length - 1, "0").Replace(".T", ".");
                }

                // A last change later than the version itself is capped to it, so the range
                // reported below cannot start above dbVersion.
                if (dbVersionLastChange.CompareTo(dbVersion) > 0)
                {
                    dbVersionLastChange = dbVersion;
                }


                //oddelime verzi od changesetu
                string appV = appVersion.Substring(0, appVersion.Length - 2);
                // The last two characters are treated as the changeset and cut off, so appV and
                // dbV1 keep only the base version for the upgrade check.
                string dbV1 = dbVersion.Substring(0, dbVersion.Length - 2);

                // If the database's newest change is above the application version, the
                // application is too old. The message names one version when the last change
                // equals dbVersion, and otherwise the range from dbVersionLastChange to dbVersion.
                if (dbVersionLastChange.CompareTo(appVersion) > 0)
                {
                    if (dbVersionLastChange.Equals(dbVersion))
                    {
                        throw new NoticeException(@"Kontaktujte prosím správce systému, aplikaci " + aAppName + " je potřeba aktualizovat. Struktura DB " + aDatabase.Name + " odpovídá vyšší verzi " + dbVersion + ".");
                    }
                    else
                    {
                        throw new NoticeException(@"Kontaktujte prosím správce systému, aplikaci " + aAppName + " je potřeba aktualizovat. Struktura DB " + aDatabase.Name + " odpovídá vyšší verzi " + dbVersionLastChange + " až " + dbVersion + ".");
                    }
                }

                // If the database's base version is lower than the application's, the database
                // must be upgraded, and the message asks for at least appV followed by '1A'. Equal
                // base versions pass this check whatever their changesets.
                if (dbV1.CompareTo(appV) < 0)
                {
                    throw new NoticeException(@"Kontaktujte prosím správce systému, je potřeba spustit úpravu databáze " + aDatabase.Name
                        + " v aplikaci Tarsil mzdy minimálně ve verzi " + appV + "1A. Struktura DB odpovídá nižší verzi " + dbVersion);
                }
            }
        }

        /// <summary>
        /// zjisti defaultní DBName ze app.config
        /// </summary>
        public static string GetDefautlDbName()
        {
            // Resolution order: in a test application a non-empty defaultDatabase from the test
            // settings wins. Next comes the Enterprise Library dataConfiguration default, then the
            // only configured connection string.
            if(Globals.IsTestApp 
				&& AppConfiguration.TestSetting.AppSettings.ContainsKey("defaultDatabase")
				&& !string.IsNullOrEmpty(AppConfiguration.TestSetting.AppSettings["defaultDatabase"]))
			{
				return AppConfiguration.TestSetting.AppSettings["defaultDatabase"];
            }

            var dbSettings = DatabaseSettings.GetDatabaseSettings(new SystemConfigurationSource());

            if (dbSettings != null && !string.IsNullOrEmpty(dbSettings.DefaultDatabase))
            {
                return dbSettings.DefaultDatabase;
            }

            var connStrings = DatabaseInfo.GetConnectionStrings();

			// Without an explicit default exactly one connection string is required; two or more
			// throw here, and zero falls through to the final throw.
			if(connStrings.Count > 1)
			{
				throw new Exception("Není možné určit výchozí databázi, v konfiguračním souboru je více databází a není definována výchozí databáze!");
			}

			if(connStrings.Count > 0)
			{
				return connStrings[0].Name;
			}

            throw new Exception("V konfiguračním souboru není definován žádný connection string!");
        }

		/// <summary>
		/// Для NetBridge - мы не можем через конфиг давать какие то настройки. Это делается через API вызов. И поэтому мы обязаны в конфиге хранить дефолтный коннекшен. 
		/// </summary>
		public static string GetDefaultConnectionString(string configFilePath, out string provider)
		{
			// A missing file yields an empty connection string and provider. The working directory
			// is traced because a relative path is resolved against it.
			if (!File.Exists(configFilePath))
			{
				Trace.WriteLine($"GetCurrentDirectory() = {Directory.GetCurrentDirectory()}");
				provider = string.Empty;
				return string.Empty;
			}

            var fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = configFilePath };

			var cfg = ConfigurationManager.OpenMappedExeConfiguration(
					fileMap,
					ConfigurationUserLevel.None);

            var sect = cfg.GetSection("dataConfiguration");

            string defaultDatabase = string.Empty;

			// The dataConfiguration section's raw XML is parsed directly for its defaultDatabase
			// attribute; GetAttribute returns an empty string when the attribute is absent.
			if (sect != null && sect.SectionInformation.GetRawXml() != null)
			{
				string xmlRaw = sect.SectionInformation.GetRawXml();

                var doc = new XmlDocument();
                doc.LoadXml(xmlRaw);

                defaultDatabase = doc.DocumentElement.GetAttribute("defaultDatabase");
			}

			// In a test application the test settings may replace the default name. If one of
			// their connections carries that name, it supplies both results without consulting the
			// config file's connection strings.
			if (Globals.IsTestApp)
			{
				var ts = TestSettings.ReadFromJsomFile();

				if (ts.AppSettings.ContainsKey("defaultDatabase"))
				{
					defaultDatabase = ts.AppSettings["defaultDatabase"];
				}

				foreach (var dbItem in ts.DbConnections)
				{
					if (dbItem.Name == defaultDatabase)
					{
						provider = dbItem.ProviderName;
						return dbItem.ConnectionString;
					}
				}
			}
						
			// An unknown name gives a null provider and a null result, unlike the empty strings
			// returned for a missing file.
			provider = cfg.ConnectionStrings.ConnectionStrings[defaultDatabase]?.ProviderName;
			var connStr = cfg.ConnectionStrings.ConnectionStrings[defaultDatabase];

			if (connStr != null)
				return cfg.ConnectionStrings.ConnectionStrings[defaultDatabase].ConnectionString;
			else
				return null;
		}

		public static Database Create(String dbName, String user, String pwd)
		{
			// A null or empty name falls back to the configured default, which may itself throw.
			if(String.IsNullOrEmpty(dbName))
			{
				dbName = GetDefautlDbName();
			}

			ConnectionStringSettings settings = DatabaseInfo.GetConnectionStrings()[dbName];

			if(settings == null)
			{
				throw new NoticeException("V konfiguračním souboru není definován connection string s názvem " + dbName);
			}

			string connection = settings.ConnectionString;

            // hasMask is computed before any substitution so that the non-SQL branch can reject
            // strings that still carry placeholders.
            bool hasMask = connection.Contains("%user%") || connection.Contains("%password%");

            //Typ overeni SQL - potrebne nahrazeni masek %user% a &password% v connection stringu
			if( SpravaUziv.TypOvereni == SpravaUziv.TypOvereniEnum.SQL) //Typ overeni pomoci ucty SQL serveru
			{
				// In SQL-login mode both placeholders must be present and both credentials
				// non-blank; each missing piece throws before any text is replaced.
				if(!connection.Contains("%user%"))
				{
					throw new SecurityException("TypOvereni sql: v ConnectionStringu v souboru web.config chybí maska %user%");
				}

				if(!connection.Contains("%password%"))
				{
					throw new SecurityException("TypOvereni sql: v ConnectionStringu v souboru web.config chybí maska %password%");
				}

				if(String.IsNullOrWhiteSpace(user))
				{
					throw new ArgumentNullException("user");
				}

				if(String.IsNullOrWhiteSpace(pwd))
				{
					throw new ArgumentNullException("pwd");
				}

				// Every occurrence of each placeholder is replaced with the raw user name or
				// password.
				connection = connection.Replace("%user%", user);
				connection = connection.Replace("%password%", pwd);
			}
            //neni potreba nahrazeni masek, proto nesmeji byt obsazeny
            else if (hasMask)
            {
                throw new SecurityException("Od verze 7641A je nutné při používání ověřování uživatele SQL účtem nastavit ve web.config parametr TypOvereni na hodnotu sql");
            }


            _settingEnvironment(settings.ProviderName);

            Database db;

            //pokusime se vytvorit spojeni. Pokud selze, zabalime udalost do vlastni vyjimky aby bylo jasne o co jde
            try
            {
                db = DatabaseFactory.CreateDatabase(dbName, connection, settings.ProviderName);
            }
            catch (Exception ex)
            {
                //pokud je navazane spojení přes sql účet, možno chybu vytahnout z vyjimky a nahradit vyjimku popisem pro uživatele
				if( ex is SqlException && ex.HResult == -2146232060 && SpravaUziv.TypOvereni == SpravaUziv.TypOvereniEnum.SQL)
                {
                    // Only a SqlException with this HResult in SQL-login mode becomes a
                    // LoginException, with the HResult appended to its text. Every other failure
                    // is wrapped in a generic exception that keeps the original as its inner
                    // exception.
                    throw new LoginException("[%Uživatele se nepodařilo ověřit proti databázi.%]" + ex.HResult);
                }

                throw new Exception("[%Připojení k databázi se nezdařilo%]", ex);
            }

            // If the structure check throws, Create throws after the database object exists, and
            // the object is not returned.
            _onDatabaseCreated(db, settings);

            return db;
		}

        /// <summary>
        /// Overload without credentials, so it throws whenever the authentication mode is SQL.
        /// </summary>
        public static Database Create(String dbName)
		{
			return Create(dbName, null, null);
		}

		/// <summary>
		/// Используйте этот способ, если выполняете подключение только через NetBridge!
		/// </summary>
		public static void DBConnectNetBridge(string dbName, string connectionString, string provider, string afterConnectCMD="")
		{
			var db = DatabaseFactory.CreateDatabase(dbName, connectionString, provider);

			// The handler is attached only when a command is given. An empty command leaves any
			// earlier stored command in place for databases already subscribed.
			if (!String.IsNullOrEmpty(afterConnectCMD))
			{
				_afterConnectCommand = afterConnectCMD;
				db.NewConnectionOpened += db_NewConnectionNetbridgeOpened;
			}

			// The created database replaces whatever Globals.Db held before.
			Globals.Db = db;
		}

		/// <summary>
		/// Read on each connection opening by every subscribed database; being static, one value
		/// serves all of them.
		/// </summary>
		private static String _afterConnectCommand = null;

		/// <summary>
		/// Runs the stored text as a non-query command on each newly opened connection, and does
		/// nothing if no command is stored.
		/// </summary>
		static void db_NewConnectionNetbridgeOpened(DbConnection connection)
		{
			if (String.IsNullOrEmpty(_afterConnectCommand))
				return;

			DbCommand cmd = connection.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = _afterConnectCommand;
			cmd.ExecuteNonQuery();
		}

		//NLS_LANG
		//Если задан параметр OraNlsLang в appSettings, то выполняем Environment.SetEnvironmentVariable, если переменная ещё не установлена в системе
		private static void _settingEnvironment(string provider)
		{
			//пока переменные определены только для Оракла
			if (provider != "System.Data.OracleClient") return;

			// Only a non-empty OraNlsLang setting changes anything. The process variable is
			// written only when its current value differs.
			var environment = ConfigurationManager.AppSettings["OraNlsLang"];

			//если переменная задана - настраиваем(если уже установлена правильно, не трогаем)
			if (!string.IsNullOrEmpty(environment))
			{
				if (Environment.GetEnvironmentVariable("NLS_LANG") != environment)
					Environment.SetEnvironmentVariable("NLS_LANG", environment);
			}
			
		}

        private static void _onDatabaseCreated(Database database, ConnectionStringSettings settings)
        {
            CheckDbStructure(database);

            // Provider names are compared exactly, so only System.Data.OracleClient gets the
            // optimizer setting.
            if (settings.ProviderName == "System.Data.OracleClient")
			{
				OpimizeOra(database);
			}
        }

		private static void OpimizeOra(Database database)
		{
			string opt = string.Empty;

			// Looks up ora_optimizer in three spellings that is valid today, with null bounds
			// counting as open, newest plati_od first. ExecuteScalar keeps only hodnota of the
			// first row.
			string sqlStr = "SELECT hodnota, plati_od " +
					 " FROM e_param " +
					 " WHERE (polozka = 'ora_optimizer' or polozka = 'ORA_OPTIMIZER' or polozka = 'Ora_optimizer') AND (plati_od <= '" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "' OR plati_od IS NULL) " +
					 " AND (plati_do IS NULL " +
					 " OR plati_do >= '" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "') ORDER BY plati_od DESC";

			opt = string.Empty;

			DbCommand cmd = database.GetSqlStringCommand(sqlStr);
			object val = database.ExecuteScalar(cmd);

			if (val != null && val != DBNull.Value)
			{
				opt = Convert.ToString(val).Trim();
			}

			if (string.IsNullOrWhiteSpace(opt))
			{ 
				return;
			}

			foreach (var ch in opt)
			{
				if (!char.IsDigit(ch) && ch != '.')
				{
					return; //ora optimizer must be number
				}
			}

			// Any failure of the session statement is ignored, so database setup continues and
			// Create still returns the database.
			try
			{
				object[] param = new object[] { };
				database.ExecuteSprocAccessor<object>("alter session set optimizer_features_enable = '" + opt + "'", param);
			}
			catch
			{

			}
		}
    }
}
