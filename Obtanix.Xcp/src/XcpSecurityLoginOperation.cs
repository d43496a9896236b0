/*
 * Unlocks one XCP resource through the seed-key exchange in the base class. The key is computed
 * with the external library's standard GetKey. Login forwards the resource chosen at construction,
 * together with the caller's success and failure callbacks.
 */
using System;
using Obtanix.Xcp.Command;


namespace Obtanix.Xcp
{
  public class XcpSecurityLoginOperation : SecurityLoginOperationBase
  {
    readonly Resource _resource;

    internal XcpSecurityLoginOperation(Resource resource, Session session)
      :
      base(session)
    {
      this._resource = resource;
    }





    public override void Login(
      Action   succeeded,
      Action<string> failed)
    {
      UnlockResource(_resource, succeeded, failed);
    }

    protected override byte[] GetKey(
      ExternalSeedKeyLibrary   seedKeyLib,
      byte                     resource,
      byte[]                   seed)
    {
      // Throws instead of calling an entry point the library does not provide.
      if (!seedKeyLib.SupportsStandardXcpGetKey)
      {
        throw new System.InvalidOperationException("Seed-Key library does not implement the correct interface.");
      }

      return seedKeyLib.GetKey(resource, seed);
    }

    protected override string GetErrorOnGetKeyFailure(
      Resource _unlockingResource)
    {
      // This text is the same as the unlock-failure message below, so the message alone can't tell
      // a failed key computation from a rejected unlock.
      return "Error unlocking XCP resource " + _unlockingResource.ToString() + ".  Please verify that you are using the correct security library.";
    }

    protected override string GetErrorOnUnlockResourceFailure(Resource _unlockingResource)
    {
      return "Error unlocking XCP resource " + _unlockingResource.ToString() + ".  Please verify that you are using the correct security library.";
    }
  }
}
