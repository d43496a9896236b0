using System;
using System.ComponentModel;
using Obtanix.DataAccess.Security;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// The dialog that asks for the account a device's connection logs in with, before the
    /// connection is made: Credentials once the user accepts (LogIn), null when cancelled.
    /// </summary>
    public class PreconnectionSecurityViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool? _dialogResult;

        public PreconnectionSecurityViewModel(string sessionIdentifier, IUserInteraction userInteraction)
        {
            LoginPanel = new AccountSecurityLoginViewModel(sessionIdentifier, true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AccountSecurityLoginViewModel LoginPanel { get; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                _dialogResult = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DialogResult)));
            }
        }

        /// <summary>The account entered; null until the user accepted it.</summary>
        public AccountBasedSecurityCredentials Credentials => _dialogResult == true ? LoginPanel.Credentials : null;

        public void LogIn()
        {
            if (LoginPanel.CanLogin)
            {
                DialogResult = true;
            }
        }

        public void Dispose()
        {
            LoginPanel.Dispose();
        }
    }
}
