using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Login to a device with user accounts: an account name and its password. Without a device
    /// (before the connection) it only gathers the credentials (Credentials).
    /// </summary>
    public class AccountSecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private string _name = string.Empty;
        private string _password = string.Empty;

        public AccountSecurityLoginViewModel(string deviceId, bool showAppropriateUseMessage)
            : base(deviceId)
        {
            ShowAppropriateUseMessage = showAppropriateUseMessage;
        }

        public AccountSecurityLoginViewModel(Device device, bool showAppropriateUseMessage)
            : base(device)
        {
            ShowAppropriateUseMessage = showAppropriateUseMessage;
            Update();
        }

        /// <summary>The notice that the device is for authorized use only is shown with the login.</summary>
        public bool ShowAppropriateUseMessage { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value ?? string.Empty;
                SignalPropertyChanged(nameof(Name));
                SignalCredentialsChanging();
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value ?? string.Empty;
                SignalPropertyChanged(nameof(Password));
                SignalCredentialsChanging();
            }
        }

        public AccountBasedSecurityCredentials Credentials => new AccountBasedSecurityCredentials(_name, _password);

        public override bool CanLogin => _name.Length > 0;

        public override void LogIn()
        {
            if (Device == null || !CanLogin)
            {
                return;
            }
            base.LogIn();
            Device.Security.LogIn(new AccountBasedSecurityLoginOperation(Session, Credentials), LoginSucceeded, LoginFailed);
        }
    }
}
