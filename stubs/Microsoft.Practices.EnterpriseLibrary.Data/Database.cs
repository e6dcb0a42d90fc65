// Stand-in for the customised Enterprise Library Data "Database" the code was written against:
// commands, parameters and execution over an ADO.NET DbProviderFactory, plus the fork's additions
// (Name, date conversion, connection-opened event). Only the members the parts call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>Handler of <see cref="Database.NewConnectionOpened"/>.</summary>
    public delegate void NewConnectionOpenedEventHandler(DbConnection connection);

    /// <summary>One configured database: a name, a connection string and the provider that serves it.</summary>
    public class Database
    {
        private static readonly string[] CredentialKeys = { "password", "pwd", "user id", "uid", "user", "username" };

        private readonly string _providerNamespace;

        public Database(string name, string connectionString, DbProviderFactory dbProviderFactory)
        {
            if (dbProviderFactory == null)
            {
                throw new ArgumentNullException("dbProviderFactory");
            }

            Name = name ?? string.Empty;
            ConnectionString = connectionString;
            DbProviderFactory = dbProviderFactory;
            _providerNamespace = dbProviderFactory.GetType().Namespace ?? string.Empty;
        }

        /// <summary>The name the database was created under (the connection string's name).</summary>
        public string Name { get; private set; }

        public string ConnectionString { get; private set; }

        public DbProviderFactory DbProviderFactory { get; private set; }

        /// <summary>The connection string with the user and password keys left out.</summary>
        public string ConnectionStringWithoutCredentials
        {
            get
            {
                var builder = new DbConnectionStringBuilder(IsOdbc);
                builder.ConnectionString = ConnectionString;
                foreach (string key in CredentialKeys)
                {
                    builder.Remove(key);
                }
                return builder.ConnectionString;
            }
        }

        /// <summary>Raised each time the database opens a new connection for a command.</summary>
        public event NewConnectionOpenedEventHandler NewConnectionOpened;

        public void OnNewConnectionOpened(DbConnection connection)
        {
            NewConnectionOpened?.Invoke(connection);
        }

        private bool IsOdbc
        {
            get { return _providerNamespace.EndsWith(".Odbc", StringComparison.Ordinal); }
        }

        private bool IsSqlClient
        {
            get { return _providerNamespace.EndsWith(".SqlClient", StringComparison.Ordinal); }
        }

        public DbConnection CreateConnection()
        {
            DbConnection connection = DbProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(CommandType.Text, query);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
        }

        private DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            DbCommand command = DbProviderFactory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>The name of a parameter as it is written in the command text of this provider.</summary>
        public string BuildParameterName(string name)
        {
            if (_providerNamespace.EndsWith(".OracleClient", StringComparison.Ordinal))
            {
                return name.StartsWith(":") ? name : ":" + name;
            }
            if (IsOdbc || _providerNamespace.EndsWith(".OleDb", StringComparison.Ordinal))
            {
                return "?";
            }
            return name.StartsWith("@") ? name : "@" + name;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, string.Empty, DataRowVersion.Default, value);
        }

        public void AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction,
            string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            DbParameter parameter = DbProviderFactory.CreateParameter();
            parameter.ParameterName = IsSqlClient && !name.StartsWith("@") ? "@" + name : name;
            parameter.DbType = dbType;
            parameter.Direction = direction;
            parameter.SourceColumn = sourceColumn;
            parameter.SourceVersion = sourceVersion;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Gives the command an open connection: its own one if it has one, else a new one that
        /// the caller closes (returns true then).
        /// </summary>
        private bool Open(DbCommand command)
        {
            if (command.Connection != null)
            {
                if (command.Connection.State != ConnectionState.Open)
                {
                    command.Connection.Open();
                }
                return false;
            }

            DbConnection connection = CreateConnection();
            connection.Open();
            OnNewConnectionOpened(connection);
            command.Connection = connection;
            return true;
        }

        private T Run<T>(DbCommand command, Func<DbCommand, T> action)
        {
            bool own = Open(command);
            try
            {
                return action(command);
            }
            finally
            {
                if (own)
                {
                    command.Connection.Dispose();
                    command.Connection = null;
                }
            }
        }

        public IDataReader ExecuteReader(DbCommand command)
        {
            bool own = Open(command);
            try
            {
                return command.ExecuteReader(own ? CommandBehavior.CloseConnection : CommandBehavior.Default);
            }
            catch
            {
                if (own)
                {
                    command.Connection.Dispose();
                }
                throw;
            }
        }

        public object ExecuteScalar(DbCommand command)
        {
            return Run(command, c => c.ExecuteScalar());
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            return Run(command, c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the stored procedure with the values as its parameters, in order, when the result
        /// is enumerated, and maps each row onto the result's properties by column name.
        /// </summary>
        public IEnumerable<TResult> ExecuteSprocAccessor<TResult>(string procedureName, params object[] parameterValues)
            where TResult : new()
        {
            DbCommand command = GetStoredProcCommand(procedureName);
            for (int i = 0; i < parameterValues.Length; i++)
            {
                AddInParameter(command, "p" + i.ToString(CultureInfo.InvariantCulture), DbType.Object, parameterValues[i]);
            }

            using (command)
            using (IDataReader reader = ExecuteReader(command))
            {
                while (reader.Read())
                {
                    TResult result = new TResult();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo property = typeof(TResult).GetProperty(reader.GetName(i),
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (property != null && property.CanWrite && !reader.IsDBNull(i))
                        {
                            property.SetValue(result, reader.GetValue(i), null);
                        }
                    }
                    yield return result;
                }
            }
        }

        /// <summary>
        /// The text a date is written as in SQL (between apostrophes) and in date columns kept as
        /// text: yyyy-MM-dd, with the time only when the date has one.
        /// </summary>
        public string SetDateTime(DateTime value)
        {
            return value.TimeOfDay == TimeSpan.Zero
                ? value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a date written by <see cref="SetDateTime"/> (or any invariant date text).</summary>
        public DateTime GetDateTime(string value)
        {
            DateTime result;
            if (DateTime.TryParseExact(value.Trim(), new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A date from a value the provider returned as another type (text, offset, number of the provider).</summary>
        public DateTime DateTimeFromDb(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).DateTime;
            }
            string text = value as string;
            if (text != null)
            {
                return GetDateTime(text);
            }
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public DateTime DateTimeFromDb(IDataReader reader, int index)
        {
            return DateTimeFromDb(reader.GetValue(index));
        }
    }
}
