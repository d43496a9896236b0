using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Handed to the user interface when programming needs a login: it takes the seed-key library
    /// the user chooses (and a password when that library needs one) and builds the login that
    /// unlocks the programming resource.
    /// </summary>
    public class ProgrammingSecurityLoginOperationFactory : IProgrammingSecurityLoginOperationFactory, IDisposable
    {
        private readonly Session _session;
        private string _securityDllPath;
        private ExternalSeedKeyLibrary _library;

        /// <param name="session">An XCP session.</param>
        public ProgrammingSecurityLoginOperationFactory(ISession session)
        {
            _session = (Session)session;
        }

        public ISession Session => _session;

        public string SecurityDllPath
        {
            get { return _securityDllPath; }
            set
            {
                if (value == _securityDllPath)
                {
                    return;
                }
                Dispose();
                _securityDllPath = value;
            }
        }

        /// <summary>True when the chosen library computes the key from a password as well.</summary>
        /// <exception cref="DllNotFoundException">The library cannot be loaded.</exception>
        public bool RequiresPassword => Library.SupportsXcpGetKeyWithPassword;

        public string Password { get; set; }

        /// <exception cref="DllNotFoundException">The library cannot be loaded.</exception>
        public ISecurityLoginOperation SecurityLoginOperation
        {
            get
            {
                SecurityLoginOperationBase operation = RequiresPassword
                    ? new PasswordSecurityLoginOperation(Resource.Pgm, _session, Password)
                    : (SecurityLoginOperationBase)new XcpSecurityLoginOperation(Resource.Pgm, _session);
                operation.SeedKeyLibrary = Library;
                return operation;
            }
        }

        public void Dispose()
        {
            _library?.Dispose();
            _library = null;
        }

        private ExternalSeedKeyLibrary Library => _library ?? (_library = new ExternalSeedKeyLibrary(_securityDllPath));
    }
}
