/*
 * Builds a password login from the security levels named in the device's SID. The constructor
 * lists the levels by ascending number and preselects the highest one. The properties track the
 * user's chosen level and password. LogIn sends them through the session's level-operation factory
 * when the session's security offers one, and otherwise as plain level-and-password credentials.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Login to one of the security levels the device's SID names, with that level's password.
    /// </summary>
    public class PasswordSecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private KeyValuePair<int, string>? _selectedLevel;
        private string _password = string.Empty;

        public PasswordSecurityLoginViewModel(Device device)
            : base(device)
        {
            var levels = device.SidDocument?.SecurityDescriptor?.SecurityLevels;
            // With no SID, no descriptor or no levels, the list is empty, so no level is selected
            // and CanLogin stays false.
            Levels = levels == null ? new List<KeyValuePair<int, string>>() : levels.OrderBy(level => level.Key).ToList();
            if (Levels.Count > 0)
            {
                // After sorting, the last entry has the highest number; for example, keys 3, 1, 2
                // sort to 1, 2, 3 and level 3 is selected.
                _selectedLevel = Levels[Levels.Count - 1];
            }
            Update();
        }

        /// <summary>The levels by number, with their names.</summary>
        public IList<KeyValuePair<int, string>> Levels { get; }

        public KeyValuePair<int, string>? SelectedLevel
        {
            get { return _selectedLevel; }
            set
            {
                _selectedLevel = value;
                SignalPropertyChanged(nameof(SelectedLevel));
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

        /// <summary>
        /// An empty password still passes; only a selected level is required.
        /// </summary>
        public override bool CanLogin => _selectedLevel.HasValue;

        public override void LogIn()
        {
            if (!CanLogin)
            {
                return;
            }
            base.LogIn();
            if (Session.Security is IPasswordLevelSecurityLoginOperationFactory factory)
            {
                var operation = factory.CreateLoginOperation();
                operation.Level = _selectedLevel;
                operation.Password = _password;
                Device.Security.LogIn(operation, LoginSucceeded, LoginFailed);
                return;
            }
            // CanLogin already required a selected level, so Value is present here.
            Session.Security.LogIn(new SecurityCredentials(_selectedLevel.Value.Key, _password), LoginSucceeded, LoginFailed);
        }
    }
}
