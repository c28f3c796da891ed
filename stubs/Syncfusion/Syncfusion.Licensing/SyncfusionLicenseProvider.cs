// Stands in for Syncfusion.Licensing's SyncfusionLicenseProvider: the stand-in controls need no key,
// so registering one is accepted and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
