/*
 * Builds a TCP transport channel for one device, starts its connect-and-retry loop, and hands the
 * channel to the caller once it is connected. Abort drops a pending channel and its callback, so a
 * connect that finishes late is ignored.
 */
using System;
using System.Threading;
using static Obtanix.Tcp.NetworkProperties;

namespace Obtanix.Xcp.Tcp
{
  class TransportChannelBuilder : ITransportChannelBuilder
  {
    readonly DeviceIdentifier      _deviceId;
    readonly SynchronizationContext   _synchronizingObject;
    TransportChannel      _transportChannel;
    Action<ITransportChannel> _channelCreated;


    public TransportChannelBuilder(
      DeviceIdentifier  deviceId,
      SynchronizationContext synchronizingObject)
    {
      _deviceId  = deviceId;
      _synchronizingObject = synchronizingObject;
    }



    public void CreateChannel(Action<ITransportChannel> finished)
    {
      _channelCreated = finished;
      _transportChannel = new TransportChannel(_deviceId, _synchronizingObject);
      _transportChannel.Connect(ChannelConnected);
    }


    public void Abort()
    {
      _channelCreated = null;
      if (_transportChannel != null)
      {
        _transportChannel.Dispose();
        _transportChannel = null;
      }
    }


    public string Identifer
    {
      get { return _deviceId.ToString(); }
    }


    void ChannelConnected()
    {
      if (_channelCreated == null)
      {
        return;
      }

      // This runs from the socket's connect callback. Clearing the field hands the channel to the
      // receiver, so a later Abort won't dispose a channel the session is already using.
      _channelCreated(_transportChannel);
      _transportChannel = null;
    }
  }
}
