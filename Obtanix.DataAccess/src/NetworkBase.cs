/*
 * Keeps the sessions a network's protocol factory creates, in the order they arrive, each paired
 * with a Device built over the shared parameter document cache. AddSession registers a session,
 * subscribes to its disposal and raises the creation and status events; RemoveSession undoes this
 * and disposes the device, whether reached from Disconnect or from a session disposing itself. A
 * suspension flag is kept so polling is suspended for every current session and for any added
 * while it is set. Dispose disconnects every session once and then raises Disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// What networks share: the sessions their protocol factory builds (AddSession, handed to the
    /// factory together with ContainsSession), a Device per session with its parameter document,
    /// disconnecting, and suspending polling while a procedure uses the link.
    /// </summary>
    public abstract partial class NetworkBase : INetwork
    {
        /// <summary>
        /// Keeps add order, which Sessions, Devices and GetSession follow; the dictionary beside it
        /// maps each listed session to its Device.
        /// </summary>
        private readonly List<ISession> _sessions = new List<ISession>();
        private readonly Dictionary<ISession, Device> _devices = new Dictionary<ISession, Device>();
        /// <summary>
        /// Read by AddSession so a session joining while communications are suspended starts
        /// suspended too.
        /// </summary>
        private bool _isCommunicationSuspended;

        protected NetworkBase(IParameterDocumentBuilder parameterDocumentBuilder, INetworkPropertiesStore networkPropertiesStore)
        {
            ParameterDocumentCache = new ParameterDocumentCache(parameterDocumentBuilder);
            NetworkPropertiesStore = networkPropertiesStore;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<ISession> SessionCreated;

        public event Action<Device> DeviceCreated;

        public event Action<INetwork> Disconnected;

        public event Action<INetwork> Disposed;

        public event Action<INetwork> StatusChanged;

        protected INetworkPropertiesStore NetworkPropertiesStore { get; }

        protected ParameterDocumentCache ParameterDocumentCache { get; }

        public bool IsDisposed { get; private set; }

        public abstract INetworkProperties Properties { get; }

        public abstract IApplicationProtocolFactory ApplicationProtocolFactory { get; }

        public ISession[] Sessions => _sessions.ToArray();

        /// <summary>
        /// Follows the session order and skips any session without a device entry.
        /// </summary>
        public Device[] Devices => _sessions.Where(_devices.ContainsKey).Select(s => _devices[s]).ToArray();

        /// <summary>
        /// Counts sessions reporting IsConnected, whether or not they have a device.
        /// </summary>
        public int ConnectedDeviceCount => _sessions.Count(s => s.IsConnected);

        public virtual bool CanConnect => true;

        public virtual bool IsSingleDeviceNetwork => true;

        public bool IsCommunicationSuspended => _isCommunicationSuspended;

        public virtual string TelemetryName => ToString();

        public abstract void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed);

        public virtual void Disconnect()
        {
            Disconnect(Sessions);
        }

        /// <summary>Disposes the sessions; Disconnected is raised once none is left.</summary>
        public virtual void Disconnect(ISession[] sessions)
        {
            // If disposing raises the session's Disposed event, OnSessionDisposed removes it first
            // and the RemoveSession after it finds nothing left to do.
            foreach (var session in sessions.ToArray())
            {
                session.Dispose();
                RemoveSession(session);
            }
            // StatusChanged is raised even when no session was given, and Disconnected whenever
            // the list ends up empty, including when it was empty already.
            SignalStatusChanged();
            if (_sessions.Count == 0)
            {
                SignalDisconnected();
            }
        }

        public virtual void Dispose()
        {
            // A second call returns here, so Disposed is raised once.
            if (IsDisposed)
            {
                return;
            }
            // Sessions are disconnected before IsDisposed is set; once it is set, AddSession
            // refuses new sessions.
            Disconnect();
            IsDisposed = true;
            Disposed?.Invoke(this);
        }

        public Device GetDevice(ISession session)
        {
            Device device;
            return session != null && _devices.TryGetValue(session, out device) ? device : null;
        }

        /// <summary>The session with the device id, or with any session when the id is empty.</summary>
        public ISession GetSession(string deviceId)
        {
            // A null or empty id takes the first session in add order, or null when there are
            // none.
            if (string.IsNullOrEmpty(deviceId))
            {
                return _sessions.FirstOrDefault();
            }
            // A session matches on any of its three identifiers; the first added match wins.
            return _sessions.FirstOrDefault(s => s.DeviceId == deviceId || s.DeviceNetworkId == deviceId || s.Identifier == deviceId);
        }

        public bool OwnsSession(ISession session)
        {
            return session != null && _sessions.Contains(session);
        }

        public void SuspendCommunications()
        {
            // The flag is set before the loop so a later AddSession sees it; PropertyChanged is
            // raised even when the flag already held that value.
            _isCommunicationSuspended = true;
            foreach (var session in _sessions)
            {
                ParameterPollingGroup.Suspend(session);
            }
            SignalPropertyChanged(nameof(IsCommunicationSuspended));
        }

        public void RestoreCommunications()
        {
            _isCommunicationSuspended = false;
            foreach (var session in _sessions)
            {
                ParameterPollingGroup.Restore(session);
            }
            SignalPropertyChanged(nameof(IsCommunicationSuspended));
        }

        public virtual IParameterPollingGroup CreatePollingGroup()
        {
            return new ParameterPollingGroup();
        }

        public virtual IParameterPollingGroupProvider CreatePollingGroupProvider()
        {
            return new ParameterPollingGroupProvider();
        }

        public IParameterDocument[] GetParameterDocumentsWithUnsavedChanges()
        {
            // Devices whose document is null are skipped.
            return Devices.Select(d => d.ParameterDocument).Where(doc => doc != null && doc.HasChanged).ToArray();
        }

        /// <summary>Takes a session the protocol factory built; handed to the factory as its sessionCreated callback.</summary>
        protected void AddSession(ISession session)
        {
            // A duplicate, or a session offered after Dispose, is ignored and raises no events.
            if (IsDisposed || _sessions.Contains(session))
            {
                return;
            }
            _sessions.Add(session);
            session.Disposed += OnSessionDisposed;
            if (_isCommunicationSuspended)
            {
                ParameterPollingGroup.Suspend(session);
            }
            // The device shares the network's document cache; the events follow in the order
            // session, device, then status.
            var device = new Device(session, ParameterDocumentCache);
            _devices.Add(session, device);
            SessionCreated?.Invoke(session);
            DeviceCreated?.Invoke(device);
            SignalStatusChanged();
        }

        /// <summary>Whether a session for the device identifier exists; handed to the protocol factory.</summary>
        protected bool ContainsSession(string deviceIdentifier)
        {
            // Matches on Identifier only, unlike GetSession.
            return _sessions.Any(s => s.Identifier == deviceIdentifier);
        }

        /// <summary>Called after a session of this network was disposed and removed.</summary>
        protected virtual void SessionDisposed(ISession session)
        {
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SignalStatusChanged()
        {
            StatusChanged?.Invoke(this);
        }

        protected void SignalDisconnected()
        {
            Disconnected?.Invoke(this);
        }

        private void OnSessionDisposed(ISession session)
        {
            // A session no longer listed is ignored and raises no status change.
            if (!_sessions.Contains(session))
            {
                return;
            }
            RemoveSession(session);
            SignalStatusChanged();
            // The hook runs after the session and its device are gone.
            SessionDisposed(session);
        }

        private void RemoveSession(ISession session)
        {
            // Only a listed session is unhooked, restored and has its device disposed; a second
            // removal does nothing.
            if (!_sessions.Remove(session))
            {
                return;
            }
            session.Disposed -= OnSessionDisposed;
            // Polling is restored for the leaving session, undoing any Suspend this network called
            // for it.
            ParameterPollingGroup.Restore(session);
            Device device;
            if (_devices.TryGetValue(session, out device))
            {
                _devices.Remove(session);
                device.Dispose();
            }
        }
    }
}
