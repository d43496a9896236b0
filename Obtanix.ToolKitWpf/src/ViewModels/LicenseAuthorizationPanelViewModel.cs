/*
 * View model for a license authorization panel. It lists the system drive and any USB drives as
 * hardware choices, derives a site code from the selected drive and the trial flag, and submits a
 * license key to an ILicenseProvider. Changing the selected drive or the trial flag recomputes
 * SiteCode through SetSiteCode, and that raises change notifications for both SiteCode and
 * SiteCodeString. Authorize subscribes to the provider's LicenseAuthorizationChanged before
 * calling AuthorizeLicense. The handler then unsubscribes itself, and it reports success and
 * closes the panel only when a developer or advanced license has become authorized. Exceptions
 * from the authorization call become LicensingError text instead of propagating.
 */
using Obtanix.LicenseAuthorization;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class LicenseAuthorizationPanelViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Drive enumeration runs here during construction. No argument is null-checked, and only
        /// CanAuthorizeTrialLicense tolerates a null provider, because SetSiteCode and Authorize
        /// dereference it directly.
        /// </summary>
        public LicenseAuthorizationPanelViewModel(ILicenseProvider licenseProvider, Action cancelOrCloseAuthorization, IUserInteraction userInteraction)
        {
            _licenseProvider = licenseProvider;
            _cancelrCloseAuthorization = cancelOrCloseAuthorization;
            _userInteraction = userInteraction;

            HardwareDrives = new ObservableCollection<HardwareDriveItemViewModel>();
            PopulateHardwareDrives();
        }

        public bool AuthorizeTrialLicense
        {
            get { return _authorizeTrialLicense; }
            // The site code is recomputed before the notification is raised, because the code
            // returned by GetSiteCode depends on the trial flag as well as on the drive.
            set
            { 
                _authorizeTrialLicense = value;
                SetSiteCode();
                SignalPropertyChanged("AuthorizeTrialLicense");
            }
        }

        public ObservableCollection<HardwareDriveItemViewModel> HardwareDrives { get; }

        public HardwareDriveItemViewModel SelectedHardwareDrive
        {
            get {return _selectedHardwaredDrive; }
            set
            { 
                _selectedHardwaredDrive = value;
                SetSiteCode();
                SignalPropertyChanged("SelectedHardwareDrive");
            }
        }

        public SiteCode SiteCode
        {
            get { return _siteCode; }
            set
            { 
                _siteCode = value;
                SignalPropertyChanged("SiteCode");
                SignalPropertyChanged("SiteCodeString");
            }
        }

        /// <summary>
        /// The getter yields null while no site code exists. Its change notification comes from the
        /// SiteCode setter, so assigning here has no effect.
        /// </summary>
        public string SiteCodeString
        {
            get
            {
                return _siteCode?.ToString();
            }
            set
            {
                // Ignore this
            }
        }

        public string LicenseKeyString
        {
            get { return _licenseKeyString; }
            set
            { 
                _licenseKeyString = value;
                SignalPropertyChanged("LicenseKeyString");
                // The user-interaction layer is asked to refresh after every key change, including
                // the reset to null in CancelOrCloseAuthorization.
                _userInteraction.RequestUIUpdate();
            }
        }

        public bool HasLicensingError { get { return !String.IsNullOrEmpty(_licensingError); } }
        public string LicensingError
        {
            get { return _licensingError; }
            set
            {
                _licensingError = value;
                SignalPropertyChanged("LicensingError");
                SignalPropertyChanged("HasLicensingError");
            }
        }

        public bool CanAuthorizeTrialLicense
        {
            get
            {
                // This is false when there is no provider or when the provider reports an expired
                // license.
                return _licenseProvider != null && !_licenseProvider.IsExpiredLicense; 
            }
        }

        /// <summary>
        /// The error and key are reset through their setters, so they raise notifications. The
        /// drive and site code are cleared through their fields, which raises no notification for
        /// them and skips SetSiteCode. The close callback runs last.
        /// </summary>
        public void CancelOrCloseAuthorization()
        {
            LicensingError = String.Empty;
            LicenseKeyString = null;
            _selectedHardwaredDrive = null;
            _siteCode = null;
            _cancelrCloseAuthorization();
        }

        /// <summary>
        /// Only null or empty counts as missing, so a key made only of spaces passes.
        /// </summary>
        public bool CanAuthorize()
        {
            return !String.IsNullOrEmpty(LicenseKeyString);
        }

        public void Authorize()
        {
            try
            {
                _userInteraction.Wait();

                // The handler is attached before AuthorizeLicense, so a change event raised during
                // that call is still observed. The error is cleared first so that stale text does
                // not remain after a retry.
                _licenseProvider.LicenseAuthorizationChanged += LicenseProvider_LicenseAuthorizationChanged;
                LicensingError = String.Empty;
                _licenseProvider.AuthorizeLicense(_licenseKeyString, _siteCode, _authorizeTrialLicense);
            }
            catch(IOException)
            {
                // This catch must stay above the general Exception catch, which would otherwise
                // take IOException and report it as a wrong key.
                LicensingError = "Unable to authorize the license. Writing the license file failed.";
            }
            catch (Exception)
            {
                LicensingError = "Unable to authorize the license. Make sure the license key is correct and try again.";
            }
            finally
            {
                // StopWaiting always pairs with the Wait above, whether authorization succeeds or
                // throws.
                _userInteraction.StopWaiting();
            }
        }

        private void SetSiteCode()
        {
            // No selection, or a drive with None support, gives a null site code. For example, the
            // unavailable system-drive placeholder has a null HardwareIdentifier and None support,
            // so it is never passed to GetSiteCode.
            if(_selectedHardwaredDrive == null || _selectedHardwaredDrive.LicenseSupport == HardwareDriveItemViewModel.LicenseSupportLevel.None)
            {
                SiteCode = null;
            }
            else
            {
                SiteCode = _licenseProvider.GetSiteCode(_selectedHardwaredDrive.HardwareIdentifier, _authorizeTrialLicense);
            }
        }

        /// <summary>
        /// The drive's Validity selects the label suffix and the support level. For example, a
        /// Valid drive with DisplayName "Data" and DriveLetter "E:" becomes "Data (E:)" with Full
        /// support. Any other Validity value yields null.
        /// </summary>
        private HardwareDriveItemViewModel CreateHardDriveItemViewModel(HardwareIdentifier driveId, string imageKey)
        {
            switch(driveId.Validity)
            {
                case HardwareIdentifier.Validity_.Valid:
                    return new HardwareDriveItemViewModel(driveId.DisplayName + " (" + driveId.DriveLetter + ")", imageKey, driveId, HardwareDriveItemViewModel.LicenseSupportLevel.Full);
                case HardwareIdentifier.Validity_.WarnLicensing:
                    return new HardwareDriveItemViewModel(driveId.DisplayName + " (" + driveId.DriveLetter + ") (Not recommended for licensing)", imageKey, driveId, HardwareDriveItemViewModel.LicenseSupportLevel.NotRecommended);
                case HardwareIdentifier.Validity_.Invalid:
                    return new HardwareDriveItemViewModel(driveId.DisplayName + " (" + driveId.DriveLetter + ") (Not suitable for licensing)", imageKey, driveId, HardwareDriveItemViewModel.LicenseSupportLevel.None);
                default:
                    return null;
            }
        }

        public void PopulateHardwareDrives()
        {
            // Clearing first lets repeated calls rebuild the list instead of appending duplicates.
            HardwareDrives.Clear();

            // First populate hard drive
            var driveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)).TrimEnd('\\');

            // The system drive is the root of the CommonApplicationData folder with its trailing
            // backslash removed, so "C:\" becomes "C:". If an identifier cannot be created, a
            // placeholder marked Unavailable is added with no identifier and None support.
            try
            {
                var driveId = HardwareIdentifier.CreateHardDriveIdentifier(driveRoot);
                HardwareDrives.Add(CreateHardDriveItemViewModel(driveId, "HardDriveXAML"));
            }
            catch
            {
                HardwareDrives.Add(new HardwareDriveItemViewModel(HardwareIdentifier.GetVolumeName(driveRoot) + " (" + driveRoot + ") (Unavailable)", "HardDriveXAML", null, HardwareDriveItemViewModel.LicenseSupportLevel.None));
            }

            // Now populate all usb drives
            foreach (var driveId in HardwareIdentifier.CreateUsbHardwareIds())
            {
                // Each USB drive is wrapped in its own try block, so a failing entry is skipped
                // while the rest are still added. Exceptions thrown by CreateUsbHardwareIds itself
                // are not caught here.
                try
                {
                    HardwareDrives.Add(CreateHardDriveItemViewModel(driveId, "MemoryStickXAML"));
                }
                catch { }
            }
        }

        /// <summary>
        /// The handler detaches first, so it runs at most once per subscription. If neither license
        /// type is authorized, the panel stays open and no error is set.
        /// </summary>
        private void LicenseProvider_LicenseAuthorizationChanged()
        {
            _licenseProvider.LicenseAuthorizationChanged -= LicenseProvider_LicenseAuthorizationChanged;

            if (_licenseProvider.IsDeveloperLicenseAuthorized || _licenseProvider.IsAdvancedLicenseAuthorized)
            {
                _userInteraction.InformUser(null, "License successfully authorized.");
                CancelOrCloseAuthorization();
            }
        }

        private IUserInteraction _userInteraction;
        private ILicenseProvider _licenseProvider;
        private Action _cancelrCloseAuthorization;
        /// <summary>
        /// Starting with an empty string makes HasLicensingError false initially.
        /// </summary>
        private string _licensingError = string.Empty;

        private bool _authorizeTrialLicense;
        private HardwareDriveItemViewModel _selectedHardwaredDrive;
        private SiteCode _siteCode;
        private string _licenseKeyString;

        /// <summary>
        /// This is an immutable list entry. SupportedImageResourceKey is null for Full support,
        /// "WarningXAML" for NotRecommended, and "ErrorXAML" for None.
        /// </summary>
        public class HardwareDriveItemViewModel
        {
            public HardwareDriveItemViewModel(string identifier, string imageResourceKey, HardwareIdentifier hardwareIdentifier, LicenseSupportLevel licenseSupport)
            {
                Identifier = identifier;
                ImageResourceKey = imageResourceKey;
                HardwareIdentifier = hardwareIdentifier;
                LicenseSupport = licenseSupport;

                switch(LicenseSupport)
                {
                    case LicenseSupportLevel.Full:
                        SupportedImageResourceKey = null;
                        break;
                    case LicenseSupportLevel.NotRecommended:
                        SupportedImageResourceKey = "WarningXAML";
                        break;
                    case LicenseSupportLevel.None:
                        SupportedImageResourceKey = "ErrorXAML";
                        break;
                }
            }

            /// <summary>
            /// Only None is tested elsewhere, by SetSiteCode, to block site-code generation.
            /// </summary>
            public enum LicenseSupportLevel
            {
                None,
                NotRecommended,
                Full
            }

            public string Identifier { get; }
            public string ImageResourceKey { get; }
            public string SupportedImageResourceKey { get; }
            public HardwareIdentifier HardwareIdentifier { get; }
            public LicenseSupportLevel LicenseSupport { get; }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
