/*
 * Walks the wizard through one security login. Each constructor stores a factory for the login
 * view model: one builds it from the device, the other from the programming login factory and the
 * XCP security DLL that was last saved. BeginLogIn builds the view model, picks a matching view
 * and hooks Next and the view model's events. Next switches the wizard to busy and calls LogIn,
 * and LogInAttemptCompleted either shows the refusal or ends the step. Dispose unhooks everything
 * and nulls _wizardUI, so the handlers ignore any events that arrive late.
 */
using System;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKitWpf.Security;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// A wizard step that logs in to a device (or to its programming) with the login panel its
    /// security needs. Next logs in; a refused login is shown and may be tried again; a login that
    /// succeeds calls the finished action once. Cancel stays with the wizard that owns the step.
    /// </summary>
    public class SecurityLogin : IDisposable
    {
        private readonly Func<LoginTypeSwitchingViewModel> _createViewModel;
        private readonly Action _loginFinished;
        private IWizardUI _wizardUI;
        private LoginTypeSwitchingViewModel _loginTypeSwitchingViewModel;
        private SecurityLoginViewModelBase _loginViewModel;

        public SecurityLogin(Device device, IWizardUI wizardUI, Action loginFinished)
        {
            // Only a factory is kept here; the view model itself is built in BeginLogIn, so each
            // call there creates a new one.
            _createViewModel = () => new LoginTypeSwitchingViewModel(device);
            _wizardUI = wizardUI;
            _loginFinished = loginFinished;
        }

        public SecurityLogin(IProgrammingSecurityLoginOperationFactory securityLoginOperationFactory, IWizardUI wizardUI, Action loginFinished)
        {
            // The DLL path is read from the application properties that a successful XCP login
            // writes back at the end of LogInAttemptCompleted.
            _createViewModel = () => new LoginTypeSwitchingViewModel(securityLoginOperationFactory,
                WpfApplicationProperties.Singleton.LastUsedXcpSecurityDll, wizardUI.UserInteraction);
            _wizardUI = wizardUI;
            _loginFinished = loginFinished;
        }

        public void BeginLogIn()
        {
            _loginTypeSwitchingViewModel = _createViewModel();
            // The panel view model must derive from SecurityLoginViewModelBase; any other type
            // makes this cast throw.
            _loginViewModel = (SecurityLoginViewModelBase)_loginTypeSwitchingViewModel.SecurityLoginPanelViewModel;
            _loginViewModel.LogInAttemptCompleted += LogInAttemptCompleted;
            _wizardUI.NextButtonClicked += NextButtonClicked;
            // Next follows whether the credentials entered are enough to log in.
            _loginViewModel.CredentialsChanging += CredentialsChanging;
            _wizardUI.SwitchPanel(CreateView(_loginViewModel), "Security Login", _loginViewModel.Header);
            _wizardUI.ShowReadyState();
        }

        public void Dispose()
        {
            if (_wizardUI != null)
            {
                _wizardUI.NextButtonClicked -= NextButtonClicked;
                _wizardUI = null;
            }
            if (_loginViewModel != null)
            {
                _loginViewModel.LogInAttemptCompleted -= LogInAttemptCompleted;
                _loginViewModel.CredentialsChanging -= CredentialsChanging;
                _loginViewModel = null;
            }
            _loginTypeSwitchingViewModel?.Dispose();
            _loginTypeSwitchingViewModel = null;
        }

        private static UserControl CreateView(SecurityLoginViewModelBase viewModel)
        {
            UserControl view;
            // Each login view model type gets its own view, and any other type falls back to the
            // seed-and-key view.
            if (viewModel is AccountSecurityLoginViewModel)
                view = new AccountSecurityLoginView();
            else if (viewModel is PasswordSecurityLoginViewModel)
                view = new PasswordSecurityLoginView();
            else if (viewModel is DASecurityLoginViewModel)
                view = new DASecurityLoginView();
            else if (viewModel is XcpProgrammingSecurityLoginViewModel)
                view = new XcpProgrammingSecurityLoginView();
            else
                view = new SeedKeySecurityLoginView();
            view.DataContext = viewModel;
            return view;
        }

        private void CredentialsChanging(bool canLogIn)
        {
            // The handler does nothing after Dispose has set _wizardUI to null.
            if (_wizardUI != null)
            {
                _wizardUI.NextButtonEnabled = canLogIn;
            }
        }

        private void NextButtonClicked()
        {
            // Next is switched off before the attempt so it isn't clicked again while the login
            // runs.
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.ShowBusyState();
            _loginViewModel.LogIn();
        }

        private void LogInAttemptCompleted(bool succeeded)
        {
            // A completion that arrives after Dispose is dropped.
            if (_wizardUI == null)
            {
                return;
            }
            _wizardUI.ShowReadyState();
            if (!succeeded)
            {
                _wizardUI.ShowError("The login was refused. Check the credentials and try again.");
                // Next is enabled again from CanLogin, so the same credentials can be tried again
                // without editing them.
                _wizardUI.NextButtonEnabled = _loginViewModel.CanLogin;
                return;
            }
            if (_loginTypeSwitchingViewModel.SecurityLoginPanelViewModel is XcpProgrammingSecurityLoginViewModel xcpLogin)
            {
                // The DLL path is stored for the next programming login that this class creates.
                WpfApplicationProperties.Singleton.LastUsedXcpSecurityDll = xcpLogin.SecurityDllPath;
            }
            // The step is over: Next goes back to the wizard that owns it.
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            _loginFinished();
        }
    }
}
