// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider (the licence registration of Syncfusion's paid
// library, which no registry serves free). The stand-in PDF library (stubs/Syncfusion.Pdf) is not Syncfusion's
// and needs no key, so registering a key has nothing to do: it makes, keeps and checks no key.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
