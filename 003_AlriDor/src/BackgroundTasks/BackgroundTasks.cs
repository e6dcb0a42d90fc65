/*
 * Starts PeltaTix as a hidden background process to run tasks recorded in table ulohy_na_pozadi,
 * and reads and updates those rows. RunTask either inserts a new row from a parameter string or
 * takes ids of rows already stored. _Run then builds the command line from the task ids, the
 * company id and the login parameters, starts the executable and writes the process id into each
 * task row. LoginParameters derives the database part of that command line from the connection
 * string on first use. GetStatus, GetResult, SetStatus and SetMessage read and write the stav and
 * zprava columns of a task row.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web;

using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;
using System.IO;
using System.Security.Principal;
using Itenso.TimePeriod;

namespace AlriDor.BackgroundTasks
{
    public class BackgroundTasks
    {
        /// <summary>
        /// Filled by _DatabaseInfoInit, and only for SQL Server; on other platforms these keep
        /// their defaults.
        /// </summary>
        private DbPlatform _dbPlatform;
        private string _dbPlatformName;
        private string _dbServerName;
        private string _dbName;
        private string _dbUserName;
        private string _dbUserPassword;

        /// <summary>
        /// Written to the vlozil and zdroj columns by InsertTask. The parameterless constructor
        /// leaves the user null and sets the source to PeltaTix.
        /// </summary>
        private string _userName;
        private Source _source;

        private int _idPodniku;

        /// <summary>
        /// An empty string marks these cached values as not yet computed.
        /// </summary>
        private string _loginParameters = string.Empty;
        private string _separator = string.Empty;
        private string _PeltaTixAppPath = string.Empty;

        public BackgroundTasks(string aUserName, Source aSource)
        {
            _userName = aUserName;
            _source = aSource;
        }

        public BackgroundTasks()
        {
            _source = Source.PeltaTix;
        }

        public string LoginParameters
        {
            // Built from the connection settings on first read. If the platform is not SQL Server
            // the value stays empty, so initialisation repeats on every read. For server SRV and
            // database DB the result looks like /P "Microsoft SQL" /D "SRV:DB" /L user /HHAS
            // "<encoded password>", and the encoded password is computed only once, during
            // initialisation.
            get
            {
                if (string.IsNullOrEmpty(_loginParameters))
                    _DatabaseInfoInit();


                if (!string.IsNullOrEmpty(_dbName) && _dbPlatform == DbPlatform.SqlClient)
                {
                    _loginParameters = "/P \"" + _dbPlatformName + "\"" +
                    " /D \"" + _dbServerName + _separator + _dbName + "\"" +
                    " /L " + _dbUserName + " /HHAS \"" + _dbUserPassword + "\"";

                }

                return _loginParameters;
            }
        }


        /// <summary>
        /// Cesta k aplikaci PeltaTix
        /// </summary>
        public string PeltaTixAppPath
        {
            // Cached only once it is non-empty. A desktop app uses the entry assembly's own path,
            // while other hosts read the PeltaTixAppPath setting; any exception leaves the value
            // empty, so the next read tries again.
            get
            {
                if (string.IsNullOrEmpty(_PeltaTixAppPath))
                {
                    try
                    {
                        if (Globals.IsDesktopApp())
                        {
                            string fileName = Assembly.GetEntryAssembly().Location;
                            if (fileName != null)
                            {
                                _PeltaTixAppPath = fileName;
                            }
                        }
                        else
                        {
                            _PeltaTixAppPath = ConfigurationManager.AppSettings["PeltaTixAppPath"];
                        }
                    }
                    catch { }
                }

                return _PeltaTixAppPath;
            }
        }

        /// <summary>
        /// Exceptions raised in the main block come back inside the response with Status
        /// ProcessedError and the exception text in Message. A non-empty aTaskIdList selects
        /// package mode, which runs existing rows and inserts nothing. Otherwise aParameters must
        /// contain /BTNAME and is stored as a new row with status Inserted.
        /// </summary>
        private BGTask_Response _Run(string aLoginParameters, string aParameters, int aIdPodniku, List<int> aTaskIdList = null)
        {
            BGTask_Response retval = new BGTask_Response() { TaskId = null, Status = BGTaskStatus.None };

            bool usepackage = (aTaskIdList != null) && aTaskIdList.Count > 0;

            try
            {
                var taskId = new List<int>();//Package je List<int> v pripade pouziti seznamu uloh s parametry ktere jsou jiz ulozeny

                // Checked before anything is inserted, so a missing path leaves no new task row
                // behind.
                if (string.IsNullOrEmpty(PeltaTixAppPath))
                {
                    throw new Exception("Nenalezena cesta k aplikaci PeltaTix.");
                }

                if (usepackage)
                {
                    if (usepackage)
                        taskId = aTaskIdList;
                }
                else
                {

                    if (string.IsNullOrEmpty(aParameters))
                    {
                        throw new Exception("Nebyly předány žádné parametry.");
                    }

                    if (!aParameters.Contains("/BTNAME"))
                    {
                        throw new Exception("Nebyl zadán povinný parametr '/BTNAME'.");
                    }

                    // From here on TaskId is set, so any later failure marks this row as
                    // ProcessedError in the catch block.
                    retval.TaskId = InsertTask(aParameters);
                    retval.Status = BGTaskStatus.Inserted;

                    taskId.Add(retval.TaskId.Value);
                }

                if (taskId == null || taskId.Count == 0)
                {
                    throw new Exception("Nebyla zjištěna hodnota parametru '/BACKGROUNDTASK'.");
                }

                // Ids are joined with commas inside quotes, so ids 12 and 15 give /BACKGROUNDTASK
                // "12,15". With company 3 the arguments then start /PODNIK 3 /HIDDEN /CLOSE
                // /BACKGROUNDTASK "12,15", followed by the login parameters.
                string bkgParameter = "/BACKGROUNDTASK " + "\"" + string.Join(",", taskId) + "\"";
                string arguments = string.Format("/PODNIK {0} /HIDDEN /CLOSE {1} {2}", aIdPodniku, bkgParameter, aLoginParameters);

                string trace = System.Configuration.ConfigurationManager.AppSettings["PeltaTixTraceLog"];
                // The setting is compared case-insensitively, so True or TRUE also add /TRACE; a
                // missing setting adds nothing.
                if (trace != null && trace.ToLower() == "true")
                {
                    arguments += " /TRACE";
                }

                var PeltaTixAppPath2 = PeltaTixAppPath;
                // A path that does not end in main.exe, in any letter case, is treated as a
                // folder, and MAIN.EXE is appended to it.
                if (!PeltaTixAppPath.ToLower().EndsWith("main.exe")) PeltaTixAppPath2 = Path.Combine(PeltaTixAppPath, "MAIN.EXE");

                ProcessStartInfo it = new ProcessStartInfo()
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = PeltaTixAppPath2,
                    Arguments = arguments ?? ""
                    ,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // The process is started but not waited for. Disposing the Process object only
                // releases its handle, so PeltaTix keeps running while this method returns.
                using (var process = Process.Start(it))
                {
                    if (process != null)
                    {
                        var id = process.Id;
                        retval.ProcessId = id;

                        // Every task id passed to the process gets the same process_id, matched
                        // through an IN clause built from the list.
                        var whereClause = SqlPrikaz.GetINclause("id", taskId.ConvertAll(x => (object)x));
                        SqlPrikaz.ExecuteNonQuery(string.Format("UPDATE ulohy_na_pozadi SET process_id = {0} WHERE {1}"
                            , id, whereClause));
                    }
                }

                return retval;
            }
            catch (Exception ex)
            {
                // TaskId is null in package mode, so this comparison is false and the stored rows
                // stay as they are; only a row inserted by this call is marked as failed.
                if (retval.TaskId > 0)
                {
                    SetStatus(retval.TaskId.Value, BGTaskStatus.ProcessedError);
                    SetMessage(retval.TaskId.Value, ex.Message);
                }

                retval.Status = BGTaskStatus.ProcessedError;
                retval.Message = ex.Message;

                return retval;
            }
        }


        // INFO O DATABAZI
        private void _DatabaseInfoInit()
        {
            var db = Globals.Db;
            var settings = ConfigurationManager.ConnectionStrings[0];

            string dbProviderName = "";

            // dbProviderName is empty here, so the switch falls to default, and SQL Server
            // settings are taken only when Globals.DbPlatformaString is SQLCLIENT. Server,
            // catalog, user and encoded password then come from the connection string of
            // Globals.Db, with ':' separating server and database.
            switch (dbProviderName)
            {
                case "System.Data.Odbc":
                    break;
                default:
                    if (dbProviderName == "System.Data.SqlClient" || Globals.DbPlatformaString == "SQLCLIENT")
                    {
                        SqlConnectionStringBuilder odbcSettings = new SqlConnectionStringBuilder(db.ConnectionString);
                        _dbPlatform = DbPlatform.SqlClient;
                        _dbPlatformName = "Microsoft SQL";
                        _separator = ":";
                        _dbServerName = odbcSettings.DataSource;
                        _dbName = odbcSettings.InitialCatalog;
                        _dbUserName = odbcSettings.UserID;
                        _dbUserPassword = _PasswordEncrypt(odbcSettings.Password);
                    }
                    break;
            }
        }

        /// <summary>
        /// The password gets an underscore and the current time in ddMMyyyyHHmmss form appended
        /// before OLENotifikace.Code is applied, so the encoded value changes from one second to
        /// the next.
        /// </summary>
        private string _PasswordEncrypt(string aPassword)
        {
            // ani pokud je prazdny retezec neodesilej jako prazdny retezec
            return OLENotifikace.Code(aPassword + "_" + DateTime.Now.ToString("ddMMyyyyHHmmss"), 45);
        }

        private string _GetLoginParameters()
        {
            return "";
        }

        /// <summary>
        /// Spusti PeltaTix v background modu, ulozi loginParamsters, zavola AKci nad danou tridou
        /// </summary>
        public BGTask_Response RunTask(string aParameters, int aIdPodniku = 0)
        {
            // Reading LoginParameters here runs the database initialisation before the process is
            // started.
            return _Run(LoginParameters, aParameters, aIdPodniku, null);
        }

        /// <summary>
        /// Runs tasks whose rows already exist, passing an empty parameter string because package
        /// mode ignores it. An empty or null list does not select package mode, so _Run then fails
        /// on the missing parameters and returns ProcessedError.
        /// </summary>
        public BGTask_Response RunTask(List<int> aTaskId, int aIdPodniku = 0)
        {
            return _Run(LoginParameters, "", aIdPodniku, aTaskId);
        }

        /// <summary>
        /// Inserts a task row with stav "1", today's date and the current time formatted by
        /// F_DateTime.TimeToString6. The id column is written as {0} and handed, with the table and
        /// column names, to SqlPrikaz.InsertWithSerial, whose result is returned as the task id.
        /// </summary>
        public int InsertTask(string aParameters)
        {
            ParametryPrikazu paramaters = new ParametryPrikazu()
            {
                new VelmeZo("parametry", aParameters, DbType.String),
                new VelmeZo("vlozil", _userName, DbType.String),
                new VelmeZo("zdroj", _source.ToString(), DbType.String),
                new VelmeZo("stav", "1", DbType.String),
                new VelmeZo("datum_zapisu", DateTime.Today.Date, DbType.DateTime),
                new VelmeZo("cas_zapisu", F_DateTime.TimeToString6(DateTime.Now), DbType.String)
            };


            return SqlPrikaz.InsertWithSerial("INSERT INTO ulohy_na_pozadi(id, parametry, vlozil, zdroj, stav, datum_zapisu, cas_zapisu)" +
             " VALUES ({0}, @parametry, @vlozil, @zdroj, @stav, @datum_zapisu, @cas_zapisu)", "ulohy_na_pozadi", "id", ref paramaters);
        }

        public BGTaskStatus GetStatus(int aId)
        {
            // stav is read as a 16-bit value and cast to BGTaskStatus, with 0 passed as the
            // fallback value.
            return (BGTaskStatus)SqlPrikaz.ExecuteScalarInt16(String.Format("SELECT stav FROM ulohy_na_pozadi WHERE id = {0}", aId), 0);
        }
        /// <summary>
        /// When no row exists, only TaskId is set: Status keeps the default of BGTaskStatus and
        /// Message stays null.
        /// </summary>
        public BGTask_Response GetResult(int aId)
        {
            var response = new BGTask_Response()
            {
                TaskId = aId
            };

            using (var dr = SqlPrikaz.ExecuteReader(String.Format("SELECT stav, zprava FROM ulohy_na_pozadi WHERE id = {0}", aId)))
            {
                if (dr.Read())
                {
                    response.Status = (BGTaskStatus)dr.GetInt32("stav", 0);
                    response.Message = dr.GetString("zprava");
                }
            }

            return response;
        }
        public string GetParameters(int aId)
        {
            // Returns the stored parameter string, or the empty string passed as the fallback.
            return SqlPrikaz.ExecuteScalarString(String.Format("SELECT parametry FROM ulohy_na_pozadi WHERE id = {0}", aId), string.Empty);
        }

        // aktualizace stavu
        public void SetStatus(int aId, BGTaskStatus aStatus)
        {
            // Stored as a short, matching the 16-bit value that GetStatus reads back.
            var parameters = new ParametryPrikazu()
            {
                new VelmeZo("id", aId, DbType.Int32),
                new VelmeZo("stav", (short)aStatus, DbType.Int16),
            };

            SqlPrikaz.ExecuteNonQuery("UPDATE ulohy_na_pozadi SET stav = @stav WHERE id = @id", ref parameters);
        }
        public void SetStatus(int aId, short aStatusCode)
        {
            // Lets callers pass a raw status code, which is cast to BGTaskStatus without a range
            // check.
            SetStatus(aId, (BGTaskStatus)aStatusCode);
        }

        public void SetMessage(int aId, string aMessage)
        {
            // Keeps at most 500 characters: a 750-character message is stored as its first 500,
            // and a shorter one is stored unchanged.
            String normalizedMessage = aMessage.Substring(0, Math.Min(500, aMessage.Length));

            var parameters = new ParametryPrikazu()
            {
                new VelmeZo("id", aId, DbType.Int32),
                new VelmeZo("zprava", normalizedMessage, DbType.String),
            };

            SqlPrikaz.ExecuteNonQuery("UPDATE ulohy_na_pozadi SET zprava = @zprava WHERE id = @id", ref parameters);
        }

    }

}
