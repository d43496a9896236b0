/*
 * Describes a license source: read-only flags and messages report the current authorization, an
 * event signals when it changes, and methods verify, authorize or transfer licenses through a
 * directory.
 */
using System;
using Obtanix.LicenseAuthorization;

namespace Obtanix.ToolKit.Licensing
{
    public interface ILicenseProvider
    {
        event Action LicenseAuthorizationChanged;

        bool IsDeveloperLicenseAuthorized { get; }

        bool IsAdvancedLicenseAuthorized { get; }

        string AuthorizationResultMessage { get; }

        string LicenseName { get; }

        bool IsExpiredLicense { get; }

        /// <summary>
        /// Yields a SiteCode of the type AuthorizeLicense expects as its second argument.
        /// </summary>
        SiteCode GetSiteCode(HardwareIdentifier hardwareIdentifier, bool isTrialLicense);

        void AuthorizeLicense(string licenseKeyString, SiteCode siteCode, bool isTrialLicense);

        bool VerifyLicense();

        void TransferLicIn(string directoryName);

        void TransferLicOut(string directoryName);

        void RegisterLicTransfer(string directoryName);
    }
}
