/*
 * Drives the programming login of an XCP session through a factory that holds the seed-and-key
 * library path, the password and the login operation. This view model forwards edits to the
 * factory and signals the changes. RequiresPassword and CanLogin probe the library each time they
 * are read. LogIn runs the factory's operation and reports a library that cannot be loaded as a
 * failed login.
 */
using System;
using System.IO;
using Obtanix.Xcp;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// The programming login of an XCP device: the seed-and-key library that computes the key
    /// (chosen by the user) and, where the library asks for one, a password.
    /// </summary>
    public class XcpProgrammingSecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private readonly ProgrammingSecurityLoginOperationFactory _securityLoginOperationFactory;
        private readonly IUserInteraction _userInteraction;

        public XcpProgrammingSecurityLoginViewModel(ProgrammingSecurityLoginOperationFactory securityLoginOperationFactory, IUserInteraction userInteraction)
            : base(securityLoginOperationFactory.Session)
        {
            _securityLoginOperationFactory = securityLoginOperationFactory;
            _userInteraction = userInteraction;
        }

        public string SecurityDllPath
        {
            get { return _securityLoginOperationFactory.SecurityDllPath; }
            set
            {
                _securityLoginOperationFactory.SecurityDllPath = value;
                SignalPropertyChanged(nameof(SecurityDllPath));
                // Choosing another library can change whether a password is needed, so
                // RequiresPassword is signalled together with the path.
                SignalPropertyChanged(nameof(RequiresPassword));
                SignalCredentialsChanging();
            }
        }

        /// <summary>The chosen library computes the key from a password too; false while no library can be loaded.</summary>
        public bool RequiresPassword
        {
            get
            {
                // A missing file answers false before the factory is asked, and a library that
                // fails to load also answers false rather than throwing to the caller.
                if (!File.Exists(SecurityDllPath))
                {
                    return false;
                }
                try
                {
                    return _securityLoginOperationFactory.RequiresPassword;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
            }
        }

        public string Password
        {
            get { return _securityLoginOperationFactory.Password; }
            set
            {
                _securityLoginOperationFactory.Password = value;
                SignalPropertyChanged(nameof(Password));
                SignalCredentialsChanging();
            }
        }

        /// <summary>
        /// Login needs an existing library file, plus a nonempty password only when that library
        /// asks for one; with a library that needs no password, an empty Password still allows
        /// login.
        /// </summary>
        public override bool CanLogin => File.Exists(SecurityDllPath) && (!RequiresPassword || !string.IsNullOrEmpty(Password));

        /// <summary>Lets the user pick the seed-and-key library.</summary>
        public void BrowseForSecurityDll()
        {
            // The prompt opens in the current library's folder, or with an empty directory when no
            // file exists at the path.
            var directory = File.Exists(SecurityDllPath) ? Path.GetDirectoryName(SecurityDllPath) : string.Empty;
            if (_userInteraction.PromptForFileName(out string[] fileNames, directory, "Seed and key libraries (*.dll)|*.dll", "Seed and Key Library"))
            {
                SecurityDllPath = fileNames[0];
            }
        }

        public override void LogIn()
        {
            if (!CanLogin)
            {
                return;
            }
            base.LogIn();
            try
            {
                _securityLoginOperationFactory.SecurityLoginOperation.Login(LoginSucceeded, LoginFailed);
            }
            catch (DllNotFoundException exception)
            {
                // A library that cannot be loaded reaches the same LoginFailed path as a refused
                // login.
                LoginFailed(exception.Message);
            }
        }
    }
}
