using System;
using Obtanix.LicenseAuthorization;

namespace Obtanix.ToolKit.Licensing
{
    /// <summary>
    /// The application's licence, kept by the licence authority: the developer and advanced
    /// features are open only while the authority has authorized a licence for this machine.
    /// Without one the ToolKit runs as the unlicensed service tool.
    /// </summary>
    public class WgcLicense : ILicenseProvider
    {
        public const string UnlicensedName = "Unlicensed";

        private readonly LicenseAuthority _licenseAuthority;
        private bool _isAuthorized;

        public WgcLicense()
        {
            _licenseAuthority = new LicenseAuthority();
            _isAuthorized = _licenseAuthority.Verify();
            AuthorizationResultMessage = string.Empty;
        }

        public event Action LicenseAuthorizationChanged;

        public bool IsDeveloperLicenseAuthorized => _isAuthorized;

        public bool IsAdvancedLicenseAuthorized => _isAuthorized;

        /// <summary>
        /// Why the last verification failed; empty when it did not.
        /// </summary>
        public string AuthorizationResultMessage { get; private set; }

        public string LicenseName => _isAuthorized ? "Licensed" : UnlicensedName;

        public bool IsExpiredLicense => false;

        public SiteCode GetSiteCode(HardwareIdentifier hardwareIdentifier, bool isTrialLicense)
        {
            return new SiteCode(hardwareIdentifier, isTrialLicense);
        }

        /// <summary>
        /// Asks the licence authority to authorize the key for the site; throws when it refuses.
        /// </summary>
        public void AuthorizeLicense(string licenseKeyString, SiteCode siteCode, bool isTrialLicense)
        {
            _licenseAuthority.Authorize(licenseKeyString, siteCode);
            SetAuthorized(true);
        }

        public bool VerifyLicense()
        {
            bool isAuthorized = _licenseAuthority.Verify();
            AuthorizationResultMessage = isAuthorized ? string.Empty : "No license is authorized on this computer.";
            SetAuthorized(isAuthorized);
            return isAuthorized;
        }

        public void TransferLicIn(string directoryName)
        {
            _licenseAuthority.Transfer(directoryName);
            VerifyLicense();
        }

        public void TransferLicOut(string directoryName)
        {
            _licenseAuthority.Transfer(directoryName);
            VerifyLicense();
        }

        public void RegisterLicTransfer(string directoryName)
        {
            _licenseAuthority.Transfer(directoryName);
        }

        private void SetAuthorized(bool isAuthorized)
        {
            if (_isAuthorized == isAuthorized)
            {
                return;
            }

            _isAuthorized = isAuthorized;
            LicenseAuthorizationChanged?.Invoke();
        }
    }
}
