using System;
using System.Reflection;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class AboutViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Variables

        private ILicenseProvider _licenseProvider;
        private IUserInteraction _userInteraction;
        #endregion

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public AboutViewModel(IServiceProvider serviceProvider)
        {
            AssemblyProductAttribute assemblyProduct = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>();
            Title = "About Obtanix " + assemblyProduct?.Product;
            string[] split = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
            Version = "Obtanix " + assemblyProduct?.Product + " " + split[0] + "." + split[1];
            Build = split[2];
            Revision = split[3];
            // Chosen by the bitness of the running process, not of the operating system.
            PartNumber = Environment.Is64BitProcess ? "9927-2691" : "9927-1226";
            Copyright = "Copyright " + Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
            _licenseProvider = (ILicenseProvider)serviceProvider.GetService(typeof(ILicenseProvider));

            SetLicenseInfoText();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the current date is past the preliminary expiration date
        /// </summary>
        public static bool IsPreliminaryExpired
        {
            // Compares local time and is true only strictly after ExpirationDate, which is set to
            // the last second of its day.
            get { return DateTime.Now.CompareTo(ExpirationDate) > 0; }
        }

        /// <summary>
        /// Gets the title property of the window
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// Gets the Version number of the program
        /// </summary>
        public string Version { get; private set; }
        /// <summary>
        /// Gets the build number of the program
        /// </summary>
        public string Build { get; private set; }
        /// <summary>
        /// Gets the revision number of the program
        /// </summary>
        public string Revision { get; private set; }
        /// <summary>
        /// Gets the copyright information
        /// </summary>
        public string Copyright { get;  private set; }
        /// <summary>
        /// Gets the Part Number
        /// </summary>
        public string PartNumber { get; private set; }
        /// <summary>
        /// Gets the license information
        /// </summary>
        public string LicenseInformation { get; private set; }

        #endregion

        #region Methods

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        /// <summary>
        /// Verification is offered only when a provider exists and no developer license is
        /// authorized.
        /// </summary>
        public bool CanVerifyLicense()
        {
            return _licenseProvider != null && !_licenseProvider.IsDeveloperLicenseAuthorized;
        }

        /// <summary>
        /// Set the license Info text in the about dialog
        /// </summary>
        private void SetLicenseInfoText()
        {
            LicenseInformation = _licenseProvider.LicenseName;

            // During construction nothing is subscribed yet, so only the value is set; the
            // notification matters when a license change triggers this.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(LicenseInformation)));
            }
        }

        public void VerifyLicense(object parameter)
        {
            // SetUserInteraction must be called before this method.
            _userInteraction.Wait();
            try
            {
                // Subscribed only while verifying, so a license change during this call refreshes
                // LicenseInformation and notifies the view.
                _licenseProvider.LicenseAuthorizationChanged += SetLicenseInfoText;

                if (!_licenseProvider.VerifyLicense())
                {
                    _userInteraction.InformUser("License Verification Error", "Unable to verify the license." + "\n\n" + _licenseProvider.AuthorizationResultMessage);
                }

                _licenseProvider.LicenseAuthorizationChanged -= SetLicenseInfoText;
            }
            finally
            {
                // Runs even if verification throws, so the wait indicator is always cleared.
                _userInteraction.StopWaiting();
            }
        }

        #endregion

        #region Version Expiration Dates
        /// <summary>
        /// EXPIRATION DATE:  6/5/2027
        /// </summary>
        private static readonly DateTime ExpirationDate = new DateTime(2027, 6, 5, 23, 59, 59);
        #endregion
    }
}
