/*
 * Reads the ftpSettings collection of a custom configuration section and looks up one element by
 * task code. GetSetting fetches the section registered as taskSettings through
 * ConfigurationManager, scans its elements in configuration order and returns the first whose
 * TaskCode equals the argument, or null when none matches.
 */
using System.Configuration;

namespace ASServer.Configuration
{
    public class FtpConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("ftpSettings")]
        [ConfigurationCollection(typeof(FtpSettingConfigurationElementCollection), AddItemName = "add")]
        public FtpSettingConfigurationElementCollection FtpSettings
        {
            get
            {
                return this["ftpSettings"] as FtpSettingConfigurationElementCollection;
            }
            set
            {
                this["ftpSettings"] = value;
            }
        }

        public static FtpSettingElement GetSetting(int aTaskCode)
        {
            FtpSettingElement result = null;
            FtpConfigurationSection section;

            section = ConfigurationManager.GetSection("taskSettings") as FtpConfigurationSection;
            // The section must be registered under that exact name, because its collection is read
            // here without a null check.
            foreach (var setting in section.FtpSettings)
            {
                if ((setting as FtpSettingElement).TaskCode == aTaskCode)
                {
                    return (setting as FtpSettingElement);
                }
            }
            return result;
        }
    }
}
