using System;
using System.ComponentModel;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Utility;


namespace Obtanix.Xcp
{
  partial class Session : ISession, IDisposable, INotifyPropertyChanged
  {


    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion


    // Arbitrarily chosen seconds for the ID check timer interval. Too fast and there
    // is more bandwidth needed for the check.  Too slow and the check will be useless.
    // Set to 2 seconds so when communication is lost, we
    // have quick reconnect.
    const int IdentityCheckInterval = 2000;


    readonly Obtanix.Utility.Timer _identityCheckTimer;
    readonly ITransportChannelBuilder _transportChannelBuilder;
    ITransportChannel _transportChannel;
    string _identificaton;
    ISidDocument _sidDocument;

    Connection _connection;
    SessionConnectedDelegate _connected;
    ConnectionBuilder _connectionBuilder;
    byte[] _expectedConnectReply;
    int _communicationErrorCount;
    SecurityBase _security;
    Action<SessionRequestResult> _resetFinished;

    ExternalSeedKeyLibrary _securityDll;


    bool _isInitialConnect = true;
    bool _isInterfaceDescriptionRequired = true;

    static readonly ApplicationIdentifier InitialAppId = new ApplicationIdentifier();

    // NOTE: LibraryApplicationId is not ApplicationId.  Instead ApplicationId shall be retrieved from the GetId command.
    ApplicationIdentifier _applicationId = InitialAppId;

    System.Threading.SynchronizationContext _synchronizationContext = DataAccess.SynchronizationContextProvider.Singleton.Context;

    Status _status = new Status(Status.SessionStatus.Initial);



    /// <summary>
    /// Channel creation starts at once, and the rest of the connect sequence continues from
    /// TransportChannelCreated.
    /// </summary>
    public Session(ITransportChannelBuilder transportChannelBuilder, bool isInterfaceDescriptionRequired)
    {
      // save the builder
      _transportChannelBuilder = transportChannelBuilder;

      // set interface description require flag
      _isInterfaceDescriptionRequired = isInterfaceDescriptionRequired;

      // create the timer
      _identityCheckTimer = new Obtanix.Utility.Timer(
        IdentityCheckTimerElapsed, 
        IdentityCheckTimerException, 
        _synchronizationContext);
      // The identity check runs every 2000 ms. It is restarted after each check, so checks never
      // overlap.
      _identityCheckTimer.Interval = IdentityCheckInterval;

      // build the channel
      _transportChannelBuilder.CreateChannel(TransportChannelCreated);
    }



    #region Dispose Members

    public void Dispose()
    {
      // Abort and CommunicationFailed can both end here. The Disposed status makes any second call
      // a no-op.
      if (IsDisposed)
      {
        return;
      }

      // Disconnect stops the timer and unhooks the connection before the status changes, so late
      // failures see IsDisposed and return.
      Disconnect();
      SetStatus(Status.SessionStatus.Disposed);

      if (this._sidDocument != null)
      {
        _sidDocument.Dispose();
      }

      // Disposed is raised before ClearAllDelegates drops the handlers, so subscribers still
      // receive it.
      if (Disposed != null)
      {
        Disposed(this);
      }

      _identityCheckTimer.Dispose();
      ClearAllDelegates();

      // The seed-key library is released last, after the connection that used it is gone.
      if (_securityDll != null)
      {
        _securityDll.Dispose();
      }
    }

    #endregion

    #region ToString
    public override string ToString()
    {
      return DeviceNetworkId;
    }
    #endregion
  }
}
