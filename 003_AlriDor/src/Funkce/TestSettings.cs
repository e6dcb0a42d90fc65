/*
 * Loads test settings, meaning application key-value pairs and named database connections, from
 * TestSettings.json in the application's base directory. It returns an empty instance when the
 * file cannot be found.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlriDor.Funkce
{
	public class TestSettings
	{
		public static string FilePath
		{
			get
			{
				string result = AppDomain.CurrentDomain.BaseDirectory + @"TestSettings.json";
				// Only under the Zdroje.vshost debug host does a missing file fall back to a
				// relative path to the ObveRia copy.
				if (!File.Exists(result) && System.Diagnostics.Process.GetCurrentProcess().ProcessName == "Zdroje.vshost")
					result = @"..\..\..\ObveRia\TestSettings.json";
				return result;
			}
		}

		public static bool IsFileExists
		{
			get
			{
				return File.Exists(FilePath);
			}
		}

		public Dictionary<string, string> AppSettings { get => _appSettings; set => _appSettings = value; }
		public List<DbConnection> DbConnections { get => _dbConnections; set => _dbConnections = value; }

		public static TestSettings ReadFromJsomFile()
		{
			TestSettings result;
			// FilePath is evaluated again inside IsFileExists and again for the read, each time
			// checking the file and the process name.
			if (IsFileExists)
			{
				result = F_Json.ReadFromJsonFile<TestSettings>(FilePath);
			}
			else
			{
				// Without a file, the result holds the empty collections from the field
				// initializers.
				result = new TestSettings();
			}
			return result;
		}

		private Dictionary<string, string> _appSettings = new Dictionary<string, string>();
		private List<DbConnection> _dbConnections = new List<DbConnection>();

		/// <summary>
		/// A plain value type that holds a connection's name, connection string and provider name.
		/// </summary>
		public struct DbConnection
		{
			public string Name;
			public string ConnectionString;
			public string ProviderName;

			public DbConnection(string name, string connectionString, string providerName)
			{
				this.Name = name;
				this.ConnectionString = connectionString;
				this.ProviderName = providerName;
			}



		}
	}
}
