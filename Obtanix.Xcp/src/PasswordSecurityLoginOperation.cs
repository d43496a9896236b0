/*
 * Unlocks one chosen resource by seed and key. The key comes from the seed-key library's password
 * variant, fed with the stored password, the resource number and the seed. The base class sends
 * GET_SEED, calls GetKey and sends the unlock. This class only supplies the key and the two error
 * texts, which are identical for a key failure and a refused unlock.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp
{
    /// <summary>Unlocks one resource with a key that the seed-key library computes from the seed and a password.</summary>
    internal class PasswordSecurityLoginOperation : SecurityLoginOperationBase
    {
        private readonly Resource _resource;
        private readonly string _password;

        public PasswordSecurityLoginOperation(Resource resource, Session session, string password)
            : base(session)
        {
            _resource = resource;
            _password = password;
        }

        public override void Login(Action succeeded, Action<string> failed)
        {
            UnlockResource(_resource, succeeded, failed);
        }

        protected override byte[] GetKey(ExternalSeedKeyLibrary seedKeyLib, byte resource, byte[] seed)
        {
            return seedKeyLib.GetKeyWithPassword(_password, resource, seed);
        }

        protected override string GetErrorOnGetKeyFailure(Resource _unlockingResource)
        {
            return "Error unlocking XCP resource " + _unlockingResource + ".  Please verify the password and the security library.";
        }

        protected override string GetErrorOnUnlockResourceFailure(Resource _unlockingResource)
        {
            return "Error unlocking XCP resource " + _unlockingResource + ".  Please verify the password and the security library.";
        }
    }
}
