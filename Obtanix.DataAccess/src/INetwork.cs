using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A network (a CAN adapter, a serial port, TCP/IP) and the sessions to the devices on it.
    /// Each session gets a Device, whose parameter document becomes available once the session
    /// has connected.
    /// </summary>
    public partial interface INetwork : INotifyPropertyChanged, IDisposable
    {
        event Action<ISession> SessionCreated;

        event Action<Device> DeviceCreated;

        event Action<INetwork> Disconnected;

        event Action<INetwork> Disposed;

        event Action<INetwork> StatusChanged;

        INetworkProperties Properties { get; }

        IApplicationProtocolFactory ApplicationProtocolFactory { get; }

        ISession[] Sessions { get; }

        Device[] Devices { get; }

        int ConnectedDeviceCount { get; }

        bool CanConnect { get; }

        bool IsSingleDeviceNetwork { get; }

        bool IsCommunicationSuspended { get; }

        string TelemetryName { get; }

        /// <summary>Starts connecting; connectFailed gets the device that could not be reached.</summary>
        void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed);

        void Disconnect();

        void Disconnect(ISession[] sessions);

        Device GetDevice(ISession session);

        ISession GetSession(string deviceId);

        bool OwnsSession(ISession session);

        /// <summary>Stops polling on this network's sessions (while a procedure uses the link); RestoreCommunications resumes it.</summary>
        void SuspendCommunications();

        void RestoreCommunications();

        IParameterPollingGroup CreatePollingGroup();

        IParameterPollingGroupProvider CreatePollingGroupProvider();

        IParameterDocument[] GetParameterDocumentsWithUnsavedChanges();
    }
}
