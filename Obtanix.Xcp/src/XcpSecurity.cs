/*
 * Runs the security setup used when the seed-key library offers only the standard XCP GetKey. It
 * queries the device status, unlocks the calibration resource if that resource is protected, and
 * then reports success through a callback. Both the constructor and ReInitialize start the same
 * status query.
 */
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp
{
  class XcpSecurity : SecurityBase
  {
    #region Constructor
    public XcpSecurity(
      Session   session,
      Action<DataAccess.Security.ISecurity> initialized,
      Action<string> initializationFailure)
      :
      base(session)
    {
      this._session = session;
      this._initialized = initialized;
      this._initializationFailed = initializationFailure;

      // The query reads the callback fields, so they must be assigned before this call.
      this.SendGetStatus(_initializationFailed);
    }
    #endregion



    internal override void ReInitialize(Action<DataAccess.Security.ISecurity> initialized)
    {
      // Only the success callback is replaced here. The failure callback set at construction is
      // kept across reconnects.
      this._initialized = initialized;
      this.SendGetStatus(_initializationFailed);
    }



    #region Abstracts


    protected override void GetStatusSucceeded()
    {
      if (this.CalibrationProtected)
      {
        (new XcpSecurityLoginOperation(Resource.CalPag, _session)).Login(SignalInitialized, _initializationFailed);
      }
      else
      {
        SignalInitialized();
      }
    }


    void SignalInitialized()
    {
      // This is set before the callback, which lets the session signal that it is connected.
      this.IsInitialized = true;
      _initialized(this);
    }


    #endregion 

    readonly Action<string>            _initializationFailed;
    Action<DataAccess.Security.ISecurity> _initialized;
    private readonly Session           _session;

  }
}
