using System.Configuration;

namespace ASServer
{
    /// <summary>
    /// Registers the customer's Syncfusion licence key (appSetting SyncfusionLicenseKey) before
    /// the tasks that write Excel or PDF documents start. Without a key nothing is registered.
    /// </summary>
    public static class SyncfusionLicence
    {
        public static void Registrace()
        {
            string key = ConfigurationManager.AppSettings["SyncfusionLicenseKey"];
            if (!string.IsNullOrWhiteSpace(key))
            {
                Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(key.Trim());
            }
        }
    }
}
