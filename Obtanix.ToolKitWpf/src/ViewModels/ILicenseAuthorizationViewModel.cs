/*
 * Shaped like a command: an availability check plus an action taking a parameter object.
 */
namespace Obtanix.ToolKitWpf.ViewModels
{
    public interface ILicenseAuthorizationViewModel
    {
        bool CanShowLicenseAuthorization();

        void AuthorizeLicense(object parameter);
    }
}
