using System;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;


namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// View model that provides logic to support license authorization properties.
    /// </summary>
    public class LicenseViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept because the licence provider is looked up on every access.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseViewModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // The handler is virtual, so licence changes reach the derived class override.
            LicenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;
        }

        /// <summary>
        /// True signals this instance is authorized to use a Developer license.
        /// </summary>
        public bool DeveloperLicenseAuthorized
        {
            get
            {
                return LicenseProvider.IsDeveloperLicenseAuthorized;
            }
        }

        /// <summary>
        /// True signals this instance is authorized to use an Advanced license.
        /// </summary>
        public bool AdvancedLicenseAuthorized
        {
            get
            {
                return LicenseProvider.IsAdvancedLicenseAuthorized;
            }
        }

        /// <summary>
        /// License Provider for this class.
        /// </summary>
        private ILicenseProvider LicenseProvider
        {
            get
            {
                // Resolved on each read rather than cached, so the flags come from whatever
                // provider is registered at that moment.
                return (ILicenseProvider)_serviceProvider.GetService(typeof(ILicenseProvider));
            }
        }

        /// <summary>
        /// Derived classes can override this method to respond when license
        /// authorization changes. This class will signal that any dependent
        /// properties have changed.
        /// </summary>
        protected virtual void LicenseAuthorizationChanged()
        {
            // Both tiers are signalled whichever one changed.
            SignalPropertyChanged(nameof(DeveloperLicenseAuthorized));
            SignalPropertyChanged(nameof(AdvancedLicenseAuthorized));
        }
    }
}
