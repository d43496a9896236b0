/*
 * Asks for account credentials for a device before connecting. PromptForCredentials creates the
 * login view model, subscribes to Next, Cancel and CredentialsChanging, and shows the login panel.
 * Next is enabled only while the view model reports credentials as available. Next passes the
 * credentials to the callback and Cancel passes null; both then call Dispose.
 */
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKitWpf.Security;
using System;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class PreconnectionSecurityLogin : IDisposable
    {
        private AccountSecurityLoginViewModel _securityLoginViewModel;
        private IWizardUI _wizardForm;
        private Action<AccountBasedSecurityCredentials> _credentialsSupplied;

        public PreconnectionSecurityLogin(string deviceId, IWizardUI wizardForm, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            DeviceId = deviceId;
            _wizardForm = wizardForm;
            _credentialsSupplied = credentialsSupplied;
        }

        /// <summary>
        /// The null checks and field resets make a repeated Dispose do nothing, which matters
        /// because the button handlers already dispose.
        /// </summary>
        public void Dispose()
        {
            if (null != _wizardForm)
            {
                _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
                _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
                _wizardForm = null;
            }
            if (null != _securityLoginViewModel)
            {
                _securityLoginViewModel.CredentialsChanging -= CredentialsChanging;
                _securityLoginViewModel.Dispose();
                _securityLoginViewModel = null;
            }
        }

        public string DeviceId { get; private set; }

        public void PromptForCredentials()
        {
            _securityLoginViewModel = new AccountSecurityLoginViewModel(DeviceId, true);
            _wizardForm.CancelButtonClicked += _wizardForm_CancelButtonClicked;
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
            // Next stays disabled until CredentialsChanging reports that credentials are
            // available.
            _wizardForm.NextButtonEnabled = false; 
            _securityLoginViewModel.CredentialsChanging += CredentialsChanging;
            _wizardForm.SwitchPanel(new AccountSecurityLoginView() { DataContext = _securityLoginViewModel }, "Security Login", "Security login requested.");
        }

        /// <summary>
        /// The callback receives null here, which is how the caller tells a cancel apart from a
        /// login.
        /// </summary>
        private void _wizardForm_CancelButtonClicked()
        {
            _credentialsSupplied(null);
            Dispose();
        }

        private void CredentialsChanging(bool credentialsAvailable)
        {
            _wizardForm.NextButtonEnabled = credentialsAvailable;
        }

        private void _wizardForm_NextButtonClicked()
        {
            _wizardForm.NextButtonEnabled = false;
            _credentialsSupplied(_securityLoginViewModel.Credentials);
            Dispose();
        }


    }
}
