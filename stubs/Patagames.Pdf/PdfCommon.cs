// Stand-in for Patagames.Pdf.Net.PdfCommon (library not served): 009 App.RegisterThirdPartyLicenses
// calls Initialize with its licence key. The stand-in keeps no key, unlocks nothing and renders no PDF.
namespace Patagames.Pdf.Net
{
    public static class PdfCommon
    {
        public static void Initialize(string licenseKey)
        {
        }
    }
}
