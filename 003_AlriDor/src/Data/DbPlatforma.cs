using System;
using System.Configuration;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor.Data
{
    /// <summary>
    /// Databázový server za ODBC spojením (appSettings OdbcDbPlatforma: Informix nebo PostgreSql).
    /// </summary>
    public enum ODBC_PLATFORMA
    {
        POSTGRESQL,
        INFORMIX,
        NEURCENA_PLATFORMA
    }

    /// <summary>
    /// Platform of the current database (Globals.Db): the provider's name as the SQL of the parts
    /// tests it ("SqlClient", "OracleClient", "Odbc", "Informix") and the dialect pieces that hang on it.
    /// </summary>
    public static class DbPlatforma
    {
        /// <summary>
        /// Table hint that reads without locks: " WITH (NOLOCK) " on SQL Server, a blank elsewhere.
        /// </summary>
        public static string NoLockUse
        {
            get
            {
                return GetPlatformaString() == "SqlClient" ? " WITH (NOLOCK) " : " ";
            }
        }

        /// <summary>
        /// Last part of the provider's namespace: System.Data.SqlClient gives "SqlClient",
        /// System.Data.Odbc "Odbc", IBM.Data.Informix "Informix".
        /// </summary>
        public static string GetPlatformaString()
        {
            string ns = Globals.Db.DbProviderFactory.GetType().Namespace;
            return ns.Substring(ns.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Server behind an ODBC connection, from appSettings OdbcDbPlatforma.
        /// </summary>
        public static ODBC_PLATFORMA GetPlatformaODBC()
        {
            string platforma = (ConfigurationManager.AppSettings["OdbcDbPlatforma"] ?? string.Empty).Trim().ToUpper();
            switch (platforma)
            {
                case "POSTGRESQL":
                    return ODBC_PLATFORMA.POSTGRESQL;
                case "INFORMIX":
                    return ODBC_PLATFORMA.INFORMIX;
                default:
                    return ODBC_PLATFORMA.NEURCENA_PLATFORMA;
            }
        }

        /// <summary>
        /// The connection string without password; an empty one stands for the current database's.
        /// </summary>
        public static string GetConnectionStringWithoutPassword(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = Globals.Db.ConnectionString;
            }

            var builder = new DbConnectionStringBuilder(connectionString.IndexOf("Driver=", StringComparison.OrdinalIgnoreCase) >= 0);
            builder.ConnectionString = connectionString;
            builder.Remove("password");
            builder.Remove("pwd");
            return builder.ConnectionString;
        }

        /// <summary>
        /// Most parameters one command may carry on this platform (SQL Server refuses 2100 and more);
        /// null where there is no limit to keep to.
        /// </summary>
        public static int? ParametryMaxLimitPocet()
        {
            return GetPlatformaString() == "SqlClient" ? 2000 : (int?)null;
        }

        /// <summary>
        /// A user name that rights can be looked up for: not blank and without surrounding spaces.
        /// </summary>
        public static bool IsDbUserOk(string uzivatel)
        {
            return !string.IsNullOrWhiteSpace(uzivatel) && uzivatel.Trim().Length == uzivatel.Length;
        }
    }
}
