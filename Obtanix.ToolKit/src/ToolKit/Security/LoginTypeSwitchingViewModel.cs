/*
 * Chooses which security login view model a login panel shows. The choice comes from a device id,
 * from a device's authentication type, or from the kind of programming login factory supplied. The
 * chosen view model is held in SecurityLoginPanelViewModel and is owned by this object: Dispose
 * disposes it and clears the property. An unsupported authentication type or factory kind throws
 * ArgumentException from the constructor, so no instance is created in that case.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using Obtanix.Xcp;

namespace Obtanix.ToolKit.Security
{
    public class LoginTypeSwitchingViewModel : IDisposable
    {
        private readonly bool _showAppropriateUseMessage;
        public LoginTypeSwitchingViewModel(string deviceId, bool showAppropriateUseMessage)
        {
            SecurityLoginPanelViewModel = new AccountSecurityLoginViewModel(deviceId, showAppropriateUseMessage);
            _showAppropriateUseMessage = showAppropriateUseMessage;
        }

        public LoginTypeSwitchingViewModel(Device device)
        {
            SecurityLoginPanelViewModel = BuildViewModel(device);
        }

        public LoginTypeSwitchingViewModel(IProgrammingSecurityLoginOperationFactory securityLoginOperationProvider, string lastUsedXcpSecurityDll, IUserInteraction userInteraction)
        {

            // Servlink factories are checked first and get the seed-and-key login. An Xcp factory
            // gets the Xcp programming view model. Any other type, including null, reaches the
            // throw.
            if (securityLoginOperationProvider is Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory)
            {
                SecurityLoginPanelViewModel = new SeedKeySecurityLoginViewModel((Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory)securityLoginOperationProvider);
            }
            else if (securityLoginOperationProvider is Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory)
            {
                Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory xcpSecurityLoginOperationProvider = securityLoginOperationProvider as Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory;
                // The DLL path is set on the factory before the view model receives it, so the
                // factory already holds the last used path when the view model is constructed.
                xcpSecurityLoginOperationProvider.SecurityDllPath = lastUsedXcpSecurityDll;
                SecurityLoginPanelViewModel = new XcpProgrammingSecurityLoginViewModel(xcpSecurityLoginOperationProvider, userInteraction);
            }
            else
            {
                throw new ArgumentException("Security descriptor type is not supported");
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            if (SecurityLoginPanelViewModel != null)
            {
                SecurityLoginPanelViewModel.Dispose();
                // Clearing the property makes a second Dispose call do nothing.
                SecurityLoginPanelViewModel = null;
            }
        }

        #endregion

        #region Properties

        public ISecurityLoginViewModel SecurityLoginPanelViewModel { get; private set; }
        #endregion Properties

        #region Methods

        private ISecurityLoginViewModel BuildViewModel(Device device)
        {
            // Password, Account and DigitalAuthentication each map to their own view model, and
            // any other value throws.
            switch (device.Session.Security.AuthenticationType)
            {
                case Obtanix.Sid.SecurityDescriptor.AuthenticationTypes.Password:
                    return new PasswordSecurityLoginViewModel(device);

                case Obtanix.Sid.SecurityDescriptor.AuthenticationTypes.Account:
                    return new AccountSecurityLoginViewModel(device, _showAppropriateUseMessage);

                case Obtanix.Sid.SecurityDescriptor.AuthenticationTypes.DigitalAuthentication:
                    return new DASecurityLoginViewModel(device);

                default:
                    throw new ArgumentException("Security authentication type is not supported");
            }
        }

        #endregion Methods
    }
}
