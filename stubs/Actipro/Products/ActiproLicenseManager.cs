// Stand-in for ActiproSoftware.Products.ActiproLicenseManager (not served): 009 App.RegisterThirdPartyLicenses
// registers its licensee and key here. The stand-in keeps no key and unlocks nothing.
namespace ActiproSoftware.Products
{
    public static class ActiproLicenseManager
    {
        public static void RegisterLicense(string licensee, string licenseKey)
        {
        }
    }
}
