// Stand-in for Enterprise Library Data's "dataConfiguration" section (DatabaseSettings): the
// defaultDatabase attribute. Only the members the parts call.
using System.Configuration;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
    public class DatabaseSettings : ConfigurationSection
    {
        public const string SectionName = "dataConfiguration";

        /// <summary>The name of the connection string used when none is named.</summary>
        [ConfigurationProperty("defaultDatabase", IsRequired = false)]
        public string DefaultDatabase
        {
            get { return (string)this["defaultDatabase"]; }
            set { this["defaultDatabase"] = value; }
        }

        /// <summary>The section of the source, or null when the source has none.</summary>
        public static DatabaseSettings GetDatabaseSettings(IConfigurationSource configurationSource)
        {
            return configurationSource.GetSection(SectionName) as DatabaseSettings;
        }

        // Provider mappings and other children of the full section are not used here.
        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            reader.Skip();
            return true;
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }
    }
}
