using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Utility;
using System;
using System.Threading;

namespace Obtanix.CanOpen
{
    /// <summary>
    /// Used with SessionSupervisor to create and manage CanOpen sessions.
    /// </summary>
    public class ApplicationProtocolFactory :
        ICanApplicationProtocolFactory
    {
        private ICanChannel _canChannel;
        private bool _interfaceDescriptoinRequired;
        private Action<Exception> _connectFailed;
        private Action<ISession> _sessionCreated;
        private ContainsSessionDelegate _containsSession;
        private bool _isDisposed;
        private CanOpenProtocolProperties _protocolProperties;
        private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();


        /// <summary>
        /// Initializes a new instance of the <see cref="Obtanix.CanOpen.ApplicationProtocolFactory"/> class.
        /// </summary>
        public ApplicationProtocolFactory()
        {
        }

        /// <summary>
        /// Releases all resource used by the <see cref="Obtanix.CanOpen.ApplicationProtocolFactory"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using the 
        /// <see cref="Obtanix.CanOpen.ApplicationProtocolFactory"/>. The <see cref="Dispose"/> method 
        /// leaves the <see cref="Obtanix.CanOpen.ApplicationProtocolFactory"/> in an unusable state. After
        /// calling <see cref="Dispose"/>, you must release all references to the
        /// <see cref="Obtanix.CanOpen.ApplicationProtocolFactory"/> so the garbage collector can reclaim the memory that the
        /// <see cref="Obtanix.CanOpen.ApplicationProtocolFactory"/> was occupying.</remarks>
        public void Dispose()
        {
            // The flag is set first so heartbeat callbacks already posted to the synchronization
            // context see it and create no session.
            _isDisposed = true;
            AbortBuildingSessions();
        }

        /// <summary>
        /// Causes the factory to begin listening to the specified communication channel and build any sessions needed to manage
        /// the protocol's devices.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="protocolProperties">The protocol properties.</param>
        /// <param name="connectFailed">Called if the building sessions fail to complete (usually due to communication failure).</param>
        /// <param name="sessionCreated">Called when the factory has generated a session that should be managed.</param>
        /// <param name="containsSession">Delegate used by building session to determine whether a session is already being managed.</param>
        public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties,
                                    bool interfaceDescriptoinRequired, Action<Exception> connectFailed,
                                    Action<ISession> sessionCreated,
                                    ContainsSessionDelegate containsSession)
        {
            _canChannel = channel;
            _protocolProperties = (CanOpenProtocolProperties)protocolProperties;
            _interfaceDescriptoinRequired = interfaceDescriptoinRequired;
            _connectFailed = connectFailed;
            _sessionCreated = sessionCreated;
            _containsSession = containsSession;
            // The handler stays attached until AbortBuildingSessions or Dispose removes it.
            // Sessions are created only from heartbeats that arrive after this point.
            _canChannel.MessageReceived += MessageReceived;
        }


        /// <summary>
        /// Instructs the factory to stop everything and release all resources.
        /// </summary>
        public void AbortBuildingSessions()
        {
            // The null check lets this run more than once, or before BuildSessions, without error.
            if (_canChannel != null)
            {
                _canChannel.MessageReceived -= MessageReceived;
                _canChannel = null;
            }

            // Callbacks already posted test _canChannel for null before calling these delegates,
            // so none is called after an abort.
            _connectFailed = null;
            _sessionCreated = null;
            _containsSession = null;
        }

        /// <summary>
        /// Returns an <see cref="IParameterBuilder"/> for the factory.
        /// </summary>
        public IParameterBuilder ParameterBuilder
        {
            get { return _parameterBuilder; }
        }

        /// <summary>
        /// Determines whether the specified protocol properties are compatible.
        /// </summary>
        public bool IsCompatible(
            IProtocolProperties protocolProperties)
        {
            return protocolProperties is CanOpenProtocolProperties;
        }


        /// <summary>
        /// Creates the save values operation returning null if save values is not supported.
        /// </summary>
        /// <param name="paramDocument">The document containing the session/parameter values.</param>
        /// <param name="groupIds">Table entry to performing the save (or null if table access isn't allowed).</param>
        /// <param name="saveFinishedDelegate">Called when saving completes successfully.</param>
        /// <param name="saveFailedDelegate">Called when saving fails.</param>
        /// <param name="session">The session to perform the save on.</param>
        public IDisposable CreateSaveValuesOperation(
            IParameterDocument paramDocument,
            uint[] groupIds,
            Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate,
            ISession session,
            SynchronizationContext synchronizeObject)
        {
            // Every request goes to NullSaveValuesOperation, whatever session or document is
            // passed.
            return NullSaveValuesOperation.CreateSaveValuesOperation(
                paramDocument,
                groupIds,
                saveFinishedDelegate,
                saveFailedDelegate,
                session);
        }

        /// <summary>
        /// Creates the update group.
        /// </summary>
        /// <param name="session">The session the update group is associated with.</param>
        /// <param name="priority">The priority of the parameters in the group.</param>
        /// <param name="updated">The method to call when the value has been updated.</param>
        public IUpdateGroup CreateUpdateGroup(
            ISession session,
            int priority,
            Action<IUpdateGroup> updated)
        {

            // The session argument is not used. The group depends only on priority and callback.
            return new UpdateGroup(priority, updated);
        }

        /// <summary>
        /// Configures the message filter for incoming CAN messages. 
        /// </summary>
        /// <param name="canChannel">The CAN channel</param>
        public void ConfigureMessageFilter(ICanChannel canChannel)
        {
            // The mask 0xF80 compares only the bits above the low seven, so each call admits a
            // block of 128 identifiers. For example, 0x700 through 0x77F.
            canChannel.ReceiveFilterAllow(0x700, 0xF80, false); // Allow Heartbeat/NMT Error Control
            canChannel.ReceiveFilterAllow(0x600, 0xF80, false); // Allow SDO Request
            canChannel.ReceiveFilterAllow(0x580, 0xF80, false); // Allow SDO Response

        }

        /// <summary>
        /// Handler for any messages received on CAN channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="canFrameInfo">The CAN frame containing the message.</param>
        private void MessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo)
        {
            // Only heartbeats are handled here. SDO responses are read by each session's
            // Connection from its own subscription to the channel.
            ReceiveHeartbeat(canFrameInfo);
        }



        /// <summary>
        /// Listens for heatbeat messages.
        /// </summary>
        /// <param name="canFrameInfo">The special CAN frame to be examined for heartbeat.</param>
        private void ReceiveHeartbeat(ReceivedFrameInfo canFrameInfo)
        {
            // 0x701 to 0x77F covers node IDs 1 to 127. Identifier 0x700 (node 0) is ignored.
            if (canFrameInfo.Identifier.Value < 0x701 || canFrameInfo.Identifier.Value > 0x77F)
                return;

            // Empty frames and unknown state bytes are dropped, so only the four states listed in
            // NodeStatus reach HeartbeatReceived.
            if ((canFrameInfo.Data.Length < 1) || !Enum.IsDefined(typeof(NodeStatus), canFrameInfo.Data[0]))
            {
                Trace.WriteLine("Ignoring malformed Heartbeat/NMT error control message");
                return;
            }
            // Same as Identifier - 0x700. For example, identifier 0x705 gives node 5.
            uint nodeId = canFrameInfo.Identifier.Value - 0x701 + 1;

            HeartbeatReceived(nodeId, (NodeStatus)canFrameInfo.Data[0]);
        }

        private void HeartbeatReceived(uint nodeId, NodeStatus status)
        {
            // Session checks and creation run on the shared synchronization context, not on the
            // receive thread. The state is read again inside because Dispose or
            // AbortBuildingSessions may run in between.
            SynchronizationContextProvider.Singleton.Context.Post(state =>
                {
                    // Only Operational nodes get a session. Repeated heartbeats from a node
                    // already managed are dropped by _containsSession, keyed by the node ID in
                    // decimal text.
                    if (_isDisposed ||
                        _canChannel == null ||
                        status != NodeStatus.Operational ||
                        _containsSession(nodeId.ToString()))
                    {
                        return;
                    }

                    _sessionCreated(new Session(nodeId, _canChannel, _interfaceDescriptoinRequired,
                                                _protocolProperties.Timeout));
                }, null);

        }


        /// <summary>
        /// Values are the state byte carried in the first data byte of a heartbeat frame.
        /// </summary>
        private enum NodeStatus : byte
        {
            Bootup = 0x00,
            Stopped = 0x04,
            Operational = 0x05,
            PreOperational = 0x7F
        }


        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Before BuildSessions runs there are no protocol properties, so the base text is
            // used.
            return _protocolProperties != null ? _protocolProperties.ToString() : base.ToString();
        }

    }
}
