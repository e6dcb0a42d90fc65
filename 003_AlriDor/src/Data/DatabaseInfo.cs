/*
 * Finds SQL Server databases and builds connection-string lists. The instance methods discover
 * visible SQL Server instances through SqlDataSourceEnumerator and open each one with a fixed
 * login. They keep every database whose pracovnici table has rows, as "server\instance:database
 * (count)" entries in the shared io_List, which each discovery clears first. GetConnectionStrings
 * returns the configured connection strings. In test mode it instead builds one collection from
 * the test settings, the user databases of an optional test server, and the configuration entries.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml.XPath;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Data
{
    public class DatabaseInfo
    {
        /// <summary>
        /// Filled by lf_ListServer and returned as the same object by lf_GetMicrosoftDatabaseList,
        /// so the next discovery clears a list a caller may still hold.
        /// of_GetMicrosoftDatabaseListArray returns a copy instead.
        /// </summary>
        private List<string> io_List;

        public DatabaseInfo()
        {
            io_List = new List<string>();
        }

        public string[] of_GetMicrosoftDatabaseListArray()
        {
            return lf_GetMicrosoftDatabaseList().ToArray();
        }

        public string of_GetMicrosoftDatabaseListString()
        {
            // Every name gets a trailing semicolon, the last one included, as in "s\i:db (3);".
            // When nothing is found, the result is an empty string.
            string ls_List = "";

            foreach (string ls_Help in lf_GetMicrosoftDatabaseList())
                ls_List = ls_List + ls_Help + ";";

            return ls_List;
        }

        private void lf_ListServer(string as_ServerName)
        {
            string ld_UID = "mzdy";
            string ld_PWD = "<db-password>";

            using (SqlConnection sqlCon = new SqlConnection(string.Format("Data Source=" + as_ServerName + ";User ID=" + ld_UID + ";Password=" + ld_PWD)))
            {
                // Any failure to connect or to read the database list ends this server silently,
                // keeping the entries already added.
                try
                {
                    sqlCon.Open();

                    DataTable databases = sqlCon.GetSchema("Databases");
                    foreach (DataRow database in databases.Rows)
                    {
                        int lI_Pocet = 0;
                        String ls_DatabaseName = database[0].ToString();
                        // The name is bracket-quoted with ] doubled, so a]b becomes [a]]b]. The
                        // count targets pracovnici in that database's default schema.
                        String ls_Sql = "SELECT count(*) FROM [" + ls_DatabaseName.Replace("]", "]]") + "]..pracovnici";
                        SqlCommand sqlCmd = new SqlCommand(ls_Sql, sqlCon);

                        try 
                        {
                            // Databases without the table, or that the login cannot read, throw
                            // here and count as zero, so they are left out of the list.
                            lI_Pocet = (int)sqlCmd.ExecuteScalar();
                        } 
                        catch 
                        {
                            lI_Pocet = 0;
                        }

                        if (lI_Pocet > 0)
                            io_List.Add( as_ServerName + ":" + ls_DatabaseName + " (" + lI_Pocet.ToString() + ")");
                    }

                    sqlCon.Close();
                }
                catch { }
            }
        }

        private List<string> lf_GetMicrosoftDatabaseList()
        {
            io_List.Clear();
            
            // Each discovered instance is probed in turn on the calling thread, one connection at
            // a time.
            DataTable tab = SqlDataSourceEnumerator.Instance.GetDataSources();

            foreach (DataRow row in tab.Rows)
            {
                string ls_ServerName = row["ServerName"].ToString();
                string ls_InstanceName = row["InstanceName"].ToString();

                string ls_Help = ls_ServerName + "\\" + ls_InstanceName;

                lf_ListServer(ls_Help);
            }

            return io_List;
        }

        private static ConnectionStringSettingsCollection GetMssqlConnectionStrings(string sqlServer, string login, string password)
        {
            // Entries are named "[Mssql] server:database" and use the SqlClient provider. If the
            // server cannot be reached, the collection comes back empty.
            ConnectionStringSettingsCollection connectionStrings = new ConnectionStringSettingsCollection();

            string connectionString = string.Format("Server={0};User Id={1};Password={2}", sqlServer, login, password);
            
            SqlConnection sqlCon = null;
            try
            {
                sqlCon = new SqlConnection(connectionString);
                sqlCon.Open();             

                DataTable databases = sqlCon.GetSchema("Databases");

                // dbid > 4 skips the four SQL Server system databases, and the rest are added in
                // ascending name order.
                foreach (DataRow database in databases.Select("dbid > 4", "database_name ASC"))
                {
                    String databaseName = database.Field<String>("database_name");
                    var databaseId = database.Field<Int16>("dbid");

                    String cs = string.Format("Server={0};Database={1};User ID={2};Password={3}", sqlServer, databaseName, login, password);

                    var cssItem = new ConnectionStringSettings("[Mssql] " + sqlServer + ":" + databaseName, cs, "System.Data.SqlClient");
                    connectionStrings.Add(cssItem);                    
                }                
            }
            catch { } // if the connection can't be established just do nothing and skip directly to return

            finally
            {
                // Runs after success or failure. sqlCon is still null only when the SqlConnection
                // constructor itself threw.
                if (sqlCon != null)
                {
                    sqlCon.Close();
                    sqlCon.Dispose();
                }
            }

            return connectionStrings;
        }


        public static ConnectionStringSettingsCollection GetConnectionStrings()
        {
            if (Globals.IsTestApp)
            {
                ConnectionStringSettingsCollection list = new ConnectionStringSettingsCollection();
               
                foreach (TestSettings.DbConnection connection in AppConfiguration.TestSetting.DbConnections)
                {
                    ConnectionStringSettings css = new ConnectionStringSettings("[TestSettings] " + connection.Name, connection.ConnectionString, connection.ProviderName);
                    list.Add(css);
                }
                
                // Only a non-blank TestMssqlServer setting triggers the server scan. Its databases
                // follow the TestSettings entries.
                string testMssqlServer = AppConfiguration.GetAppSetting<String>("TestMssqlServer", null);
                if (!string.IsNullOrWhiteSpace(testMssqlServer))
                    foreach (ConnectionStringSettings connection in GetMssqlConnectionStrings(testMssqlServer, "sa", "<sa-password>"))
                        list.Add(connection);

                //Získat z ConnexionStrings v APPConfiguration a přidat do kolekce.               
                foreach (ConnectionStringSettings connection in ConfigurationManager.ConnectionStrings)
                {
                    // Configuration entries come last, skipping the one named LocalSqlServer.
                    if(connection.Name != "LocalSqlServer")                        
                        list.Add(connection);
                }
                
                return list;
            }

            // Outside test mode, the configuration collection itself is returned, not a copy.
            return ConfigurationManager.ConnectionStrings;
        }
    }
}
