using System;
using System.Data.Odbc;
using System.Reflection;
using AlriDor;
using ASServer;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Backend.Tests.ASServerTasks
{
    /// <summary>A fresh database for the application server's tasks, opened as the server opens it, and reads of what they wrote.</summary>
    internal static class TasksDatabase
    {
        internal const string Name = "mzdy_t006tasks";

        internal static string Fresh()
        {
            string cs = TestDatabase.Fresh(Name);
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            // The tasks log the server's version, read from the entry assembly (ASServer.exe in the service); the test host has none.
            typeof(AlriDor.AS.ASClasses.ASInfo).GetField("_version", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, typeof(Notification).Assembly.GetName().Version.ToString());
            return cs;
        }

        internal static void Execute(string sql)
        {
            TestDatabase.Execute(Name, sql);
        }

        internal static object Scalar(string cs, string sql)
        {
            using (var connection = new OdbcConnection(cs))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>The task class of a code, made the way the server makes it (by reflection over its assembly).</summary>
        internal static Notification Task(string className)
        {
            return (Notification)Activator.CreateInstance(typeof(Notification).Assembly.GetType("ASServer." + className, true));
        }
    }
}
