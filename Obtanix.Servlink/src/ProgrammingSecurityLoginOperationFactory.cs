/*
 * Holds the seed a device gave and the key a caller sets, and hands out login operations that send
 * that key in a ProgrammingLogIn request on the session's connection. Success or a reason for
 * failure comes back through callbacks. Each read of SecurityLoginOperation makes a new operation,
 * and that operation reads Key only when Login runs, so a key set after the operation was taken is
 * still the one sent.
 */
using System;
using System.Linq;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink
{
    /// <summary>
    /// The seed/key login a Servlink device asks for before it is programmed: the user (or an
    /// automation's password provider) computes Key from Seed, and SecurityLoginOperation sends it
    /// (ProgrammingLogIn).
    /// </summary>
    public class ProgrammingSecurityLoginOperationFactory : IProgrammingSecurityLoginOperationFactory
    {
        private readonly ISession _session;

        public ProgrammingSecurityLoginOperationFactory(ISession session, byte[] seed)
        {
            _session = session;
            // A null seed becomes an empty array, so SeedString can cast and enumerate it without
            // a null check; seed bytes 0x0A and 0xFF give "0AFF".
            Seed = seed ?? new byte[0];
            Key = string.Empty;
        }

        public DataAccess.ISession Session => _session;

        public object Seed { get; }

        /// <summary>The seed as hexadecimal digits, two per byte.</summary>
        public string SeedString => string.Concat(((byte[])Seed).Select(b => b.ToString("X2")));

        public string Key { get; set; }

        public ISecurityLoginOperation SecurityLoginOperation => new KeyLoginOperation(this);

        private sealed class KeyLoginOperation : ISecurityLoginOperation
        {
            private readonly ProgrammingSecurityLoginOperationFactory _factory;

            public KeyLoginOperation(ProgrammingSecurityLoginOperationFactory factory)
            {
                _factory = factory;
            }

            public void Login(Action succeeded, Action<string> failed)
            {
                // The connection is read when Login runs, not when the operation is made; without
                // one the failure is reported at once and nothing is sent.
                var connection = _factory._session.Connection;
                if (connection == null)
                {
                    failed?.Invoke("The device is not connected.");
                    return;
                }
                connection.Send(new ProgrammingLogIn(_factory.Key ?? string.Empty, request =>
                {
                    if (request.DidSucceed)
                    {
                        succeeded?.Invoke();
                    }
                    else
                    {
                        // A refused request whose IsSupported is false is reported as an
                        // unsupported login rather than as a wrong key.
                        failed?.Invoke(request.IsSupported ? "The key was not accepted." : "The device does not support a programming login.");
                    }
                }));
            }
        }
    }
}
