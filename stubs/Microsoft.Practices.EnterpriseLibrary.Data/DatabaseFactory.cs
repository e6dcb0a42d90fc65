// Stand-in for the customised Enterprise Library Data "DatabaseFactory": creates a Database from a
// named connection string of the configuration file, or from a given connection string and
// provider name, over ADO.NET DbProviderFactories. Only the overloads the parts call.
using System.Configuration;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>The database of the connection string of that name in the configuration file.</summary>
        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("The connection string \"" + name + "\" is not in the configuration file.");
            }
            return CreateDatabase(name, settings.ConnectionString, settings.ProviderName);
        }

        public static Database CreateDatabase(string connectionString, string providerName)
        {
            return CreateDatabase(string.Empty, connectionString, providerName);
        }

        public static Database CreateDatabase(string name, string connectionString, string providerName)
        {
            return new Database(name, connectionString, DbProviderFactories.GetFactory(providerName));
        }
    }
}
