using System;
using Obtanix.DataAccess.Security;

namespace Obtanix.Xcp
{
    /// <summary>
    /// The security of a session opened for programming (without interface description): it
    /// reads the protection status and is initialized. The programming login itself goes through
    /// a ProgrammingSecurityLoginOperationFactory, with a library the user chooses.
    /// </summary>
    internal class ProgrammingSecurity : SecurityBase
    {
        private readonly Action<string> _initializationFailed;
        private Action<ISecurity> _initialized;

        public ProgrammingSecurity(Session session, Action<ISecurity> initialized, Action<string> initializationFailed)
            : base(session)
        {
            _initialized = initialized;
            _initializationFailed = initializationFailed;
            SendGetStatus(_initializationFailed);
        }

        internal override void ReInitialize(Action<ISecurity> initialized)
        {
            _initialized = initialized;
            SendGetStatus(_initializationFailed);
        }

        protected override void GetStatusSucceeded()
        {
            IsInitialized = true;
            _initialized(this);
        }
    }
}
