using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading;
using Obtanix.Tcp;
using static Obtanix.Tcp.NetworkProperties;

namespace Obtanix.Xcp.Tcp
{
  [JsonObject(MemberSerialization.OptIn)]
  public class ApplicationProtocolFactory : ITcpApplicationProtocolFactory
  {
    SynchronizationContext _synchronizingObject = DataAccess.SynchronizationContextProvider.Singleton.Context;
    

    ParameterBuilder _parameterBuilder = new ParameterBuilder();


    const int DefaultPortNumber = 13400;
    Action<Exception, string> _connectFailed;


    bool _isDisposed;


    public ApplicationProtocolFactory()
    { }


    #region IDisposable Members
    public void Dispose()
    {
      _isDisposed = true;
    }
    #endregion



    #region IApplicationProtocolFactory Members
    public DataAccess.IParameterBuilder ParameterBuilder
    {
      get { return _parameterBuilder; }
    }


    /// <summary>
    /// Should be false when there is no scan mechanism for finding devices on network.
    /// </summary>
    public bool CanScanForDevices
    {
      get { return false; }
    }


    public IDisposable CreateSaveValuesOperation(
      DataAccess.IParameterDocument paramDocument,
      uint[]                        groupIds,
      Action                        saveFinishedDelegate,
      DataAccess.SaveFailedDelegate saveFailedDelegate,
      DataAccess.ISession           session,
      SynchronizationContext        synchronizeObject)
    {
      return DataAccess.NullSaveValuesOperation.CreateSaveValuesOperation(
        paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session);
    }

    public DataAccess.IUpdateGroup CreateUpdateGroup(
      DataAccess.ISession session, 
      int                 priority, 
      Action<DataAccess.IUpdateGroup> updated)
    {
      return new DataAccess.UpdateGroup(priority, updated);
    }

    /// <summary>
    /// Means that TcpServices config tool can find the port itself.  
    /// Meaning doesn't require hard coded 13400 for Obtanix devices.
    /// </summary>
    public int? DefaultPort
    {
      get { return DefaultPortNumber; }
    }

    public bool IsPortConfigurable
    {
      get { return true; }
    }

    public DataAccess.IParameterPollingGroup CreatePollingGroup()
    {
      // Ideally we don't have to specialize this for each protocol.
      // Just create an object that doesn't produce errors / exceptions.
      return new DataAccess.ParameterPollingGroup();
    }

    #endregion


    public void BuildSessions(
      DeviceIdentifier[]  deviceIds,
      bool                interfaceDescriptoinRequired,
      Action<Exception, string> connectFailed,
      Action<DataAccess.ISession> sessionCreated,
      ContainsSessionDelegate containsSession)
    {
      _connectFailed = connectFailed;

      foreach (var deviceId in deviceIds)
      {
        if (!containsSession(deviceId.Host))
        {
          try
          {
            var transportChannelBuilder = new TransportChannelBuilder(deviceId, _synchronizingObject);
            var session = new Session(transportChannelBuilder, interfaceDescriptoinRequired);

            sessionCreated(session);            
          }
          catch (Exception e)
          {
            string message = "Unable to connect to: " + ToString() + "\n";
            _synchronizingObject.Post(
              delegate (object state) { ConnectRequestFailed(e, deviceId.ToString()); },
              null);
#if DEBUG
#if !WINCE
            Trace.WriteLine(message + e);
#else
            Trace.WriteLine(message);
#endif
#endif
          }
        }
      }
    }



    public DeviceIdentifier CreateDeviceIdentifier(string host, int port)
    {
      return new DeviceIdentifier(host, port);
    }


    void ConnectRequestFailed(Exception e, string sessionId)
    {
      if (_isDisposed)
      {
        return;
      }

      _connectFailed(e, sessionId);
    }

    public override string ToString()
    {
      return "XCP";
    }
  }
}
