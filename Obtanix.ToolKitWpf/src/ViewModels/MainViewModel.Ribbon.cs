using Obtanix.ToolKit;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.ViewModels.Ribbon;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// What the ribbon and the bar below it show besides the pages: their view models, the
    /// settings association panel and the licence authorization panel the ribbon opens.
    /// </summary>
    public partial class MainViewModel
    {
        private SettingsAssociationViewModel _settingsAssociationViewModel;
        private LicenseAuthorizationPanelViewModel _licenseAuthorizationPanelViewModel;

        /// <summary>
        /// The ribbon: tool files and their recently used lists, settings, trending, help.
        /// </summary>
        public MainWindowRibbonViewModel RibbonViewModel { get; }

        /// <summary>
        /// The bar below the ribbon: page history and navigation, connecting, design mode.
        /// </summary>
        public MainWindowToolBarViewModel ToolBarViewModel { get; }

        /// <summary>
        /// The saved trend chart configurations offered while a tool is open.
        /// </summary>
        public TrendingViewModel TrendingViewModel { get; }

        /// <summary>
        /// The help file of the open tool.
        /// </summary>
        public ToolHelpProvider ToolHelpProvider { get; }

        /// <summary>
        /// The panel that associates a settings file with the SID of a device; null while it is
        /// not shown.
        /// </summary>
        public SettingsAssociationViewModel SettingsAssociationViewModel
        {
            get { return _settingsAssociationViewModel; }
            private set
            {
                _settingsAssociationViewModel = value;
                SignalPropertyChanged(nameof(SettingsAssociationViewModel));
                SignalPropertyChanged(nameof(AssociatingSettings));
            }
        }

        public bool AssociatingSettings => SettingsAssociationViewModel != null;

        /// <summary>
        /// The licence authorization panel; null while it is not shown.
        /// </summary>
        public LicenseAuthorizationPanelViewModel LicenseAuthorizationPanelViewModel
        {
            get { return _licenseAuthorizationPanelViewModel; }
            private set
            {
                _licenseAuthorizationPanelViewModel = value;
                SignalPropertyChanged(nameof(LicenseAuthorizationPanelViewModel));
                SignalPropertyChanged(nameof(AuthorizingLicense));
            }
        }

        public bool AuthorizingLicense => LicenseAuthorizationPanelViewModel != null;

        /// <summary>
        /// Texts are replaced in a tool being designed, and in a quick tool, whose pages are edited
        /// in run mode.
        /// </summary>
        public bool CanReplace()
        {
            return ToolOpen && (Designing || IsQuickToolOpen);
        }

        /// <summary>
        /// Opens the settings association panel over the pages.
        /// </summary>
        public void AssociateSettings()
        {
            if (SettingsAssociationViewModel != null)
            {
                return;
            }

            SettingsAssociationViewModel = new SettingsAssociationViewModel(CloseSettingsAssociation, StatusBarViewModel, this, _userInteraction);
        }

        private void CloseSettingsAssociation()
        {
            SettingsAssociationViewModel?.Dispose();
            SettingsAssociationViewModel = null;
        }

        #region ILicenseAuthorizationViewModel

        public bool CanShowLicenseAuthorization()
        {
            return LicenseAuthorizationPanelViewModel == null;
        }

        /// <summary>
        /// Shows the licence authorization panel; it closes itself once a licence is authorized
        /// or the user cancels.
        /// </summary>
        public void AuthorizeLicense(object parameter)
        {
            if (!CanShowLicenseAuthorization())
            {
                return;
            }

            LicenseAuthorizationPanelViewModel = new LicenseAuthorizationPanelViewModel((ILicenseProvider)GetService(typeof(ILicenseProvider)),
                CloseLicenseAuthorization, _userInteraction);
        }

        private void CloseLicenseAuthorization()
        {
            LicenseAuthorizationPanelViewModel = null;
        }

        #endregion

        private void DisposeRibbon()
        {
            CloseSettingsAssociation();
            ToolHelpProvider.Dispose();
            _serviceContainer.RemoveService(typeof(ToolKit.Interfaces.IToolHelpProvider));
        }
    }
}
