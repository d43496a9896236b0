using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Login to a device with digital authentication: the password the device checks. A device
    /// that takes its login at the device itself refuses it and says so.
    /// </summary>
    public class DASecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private string _password = string.Empty;

        public DASecurityLoginViewModel(Device device)
            : base(device)
        {
            Update();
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

        public override bool CanLogin => _password.Length > 0;

        public override void LogIn()
        {
            if (!CanLogin)
            {
                return;
            }
            base.LogIn();
            Session.Security.LogIn(_password, LoginSucceeded, LoginFailed);
        }
    }
}
