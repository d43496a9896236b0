using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// The login dialog of a connected device: the login panel its security needs
    /// (LoginTypeSwitchingViewModel). The dialog closes as accepted (DialogResult) once a login
    /// succeeds; a refused one leaves the panel showing it, to try again.
    /// </summary>
    public class SecurityLoginViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly LoginTypeSwitchingViewModel _loginTypeSwitchingViewModel;
        private bool? _dialogResult;

        public SecurityLoginViewModel(Device device, IUserInteraction userInteraction)
        {
            _loginTypeSwitchingViewModel = new LoginTypeSwitchingViewModel(device);
            LoginPanel = (SecurityLoginViewModelBase)_loginTypeSwitchingViewModel.SecurityLoginPanelViewModel;
            LoginPanel.LogInAttemptCompleted += LogInAttemptCompleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SecurityLoginViewModelBase LoginPanel { get; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                _dialogResult = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DialogResult)));
            }
        }

        public void LogIn()
        {
            LoginPanel.LogIn();
        }

        public void Dispose()
        {
            LoginPanel.LogInAttemptCompleted -= LogInAttemptCompleted;
            _loginTypeSwitchingViewModel.Dispose();
        }

        private void LogInAttemptCompleted(bool succeeded)
        {
            if (succeeded)
            {
                DialogResult = true;
            }
        }
    }
}
