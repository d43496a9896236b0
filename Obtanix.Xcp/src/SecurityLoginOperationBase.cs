/*
 * Runs the seed and key exchange for one resource and reports through the callbacks given to
 * UnlockResource. GET_SEED goes out through the session connection, and each reply appends its
 * part to the collected seed. While the remaining length exceeds the part just received, another
 * GET_SEED with the continuation flag follows. The full seed goes to the subclass's GetKey
 * together with the chosen library. The resulting key is then sent in an UnlockResource operation,
 * whose reply must show the resource unlocked. Subclasses pick the resource in Login and supply
 * the key computation and the error texts.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess.Security;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Unlocks a resource by seed and key: GET_SEED (in parts when the seed is longer than one
    /// reply), the key from the seed-key library, then UNLOCK. A seed of length zero means the
    /// resource is not protected, and the login succeeds at once.
    /// </summary>
    public abstract class SecurityLoginOperationBase : ISecurityLoginOperation
    {
        private Resource _unlockingResource;
        /// <summary>
        /// Collects the seed across GET_SEED replies; it is cleared on every UnlockResource, so a
        /// repeated login never appends to an old seed.
        /// </summary>
        private readonly List<byte> _seed = new List<byte>();
        private Action _succeeded;
        private Action<string> _failed;

        internal SecurityLoginOperationBase(Session session)
        {
            Session = session;
            SeedKeyLibrary = session.SeedKeyLibrary;
        }

        internal Session Session { get; }

        /// <summary>The library the key comes from; the session's unless another is given.</summary>
        internal ExternalSeedKeyLibrary SeedKeyLibrary { get; set; }

        public abstract void Login(Action succeeded, Action<string> failed);

        protected abstract byte[] GetKey(ExternalSeedKeyLibrary seedKeyLib, byte resource, byte[] seed);

        protected abstract string GetErrorOnGetKeyFailure(Resource _unlockingResource);

        protected abstract string GetErrorOnUnlockResourceFailure(Resource _unlockingResource);

        protected void UnlockResource(Resource resource, Action succeeded, Action<string> failed)
        {
            _unlockingResource = resource;
            _succeeded = succeeded;
            _failed = failed;
            _seed.Clear();
            SendGetSeed(false);
        }

        private void SendGetSeed(bool isContinuation)
        {
            var getSeed = new GetSeed(isContinuation, _unlockingResource, Session.SidDocument.XcpApplicationProtocolConfiguration);
            Session.Connection.Execute(new SingleCommandOperation(getSeed, operation => SeedReceived(operation, getSeed)));
        }

        private void SeedReceived(XcpOperation operation, GetSeed getSeed)
        {
            if (!operation.DidSucceed)
            {
                _failed("The device did not give a seed for " + _unlockingResource + ".");
                return;
            }
            _seed.AddRange(getSeed.SeedPart);
            // Example: with 10 bytes remaining and 6 received, a continuation follows; the next
            // reply reports 4 remaining and 4 received, so the 10-byte seed is complete.
            if (getSeed.RemainingLength > getSeed.SeedPart.Length)
            {
                SendGetSeed(true);
                return;
            }
            // An empty seed skips the library and the unlock and succeeds at once.
            if (_seed.Count == 0)
            {
                _succeeded();
                return;
            }

            byte[] key;
            try
            {
                key = GetKey(SeedKeyLibrary, (byte)_unlockingResource, _seed.ToArray());
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message, "XCP");
                _failed(GetErrorOnGetKeyFailure(_unlockingResource));
                return;
            }
            Session.Connection.Execute(new UnlockResource(key, UnlockFinished));
        }

        private void UnlockFinished(XcpOperation operation)
        {
            var unlock = (UnlockResource)operation;
            // Success needs both a successful operation and ResourceUnlocked true for this
            // resource, whose value is cast to the protection flags.
            if (unlock.DidSucceed && unlock.ResourceUnlocked((CurrentResourceProtection)_unlockingResource))
            {
                _succeeded();
                return;
            }
            _failed(GetErrorOnUnlockResourceFailure(_unlockingResource));
        }
    }
}
