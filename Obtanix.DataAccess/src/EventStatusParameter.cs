using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Base of the protocols' event lists. A read first reads the list's state word
    /// (BeginReadEventsState); only on the first read for a listener, or when the state changed,
    /// does the protocol read the events into Values. It ends a read with SignalUpdated.
    /// Commands (acknowledge, clear, ...) go through Command, which the protocol implements.
    /// </summary>
    public abstract partial class EventStatusParameter : IEventStatusParameter
    {
        private readonly List<IStructure> _values = new List<IStructure>();
        private Action<IStructure[]> _statusChanged;

        protected EventStatusParameter(ISession session, EventStatusDescriptor descriptor)
        {
            Session = session;
            Descriptor = descriptor;
            IsInitialRead = true;
            if (session != null)
            {
                session.Reconnecting += SessionReconnecting;
            }
        }

        /// <summary>A new listener makes the next read report the whole list.</summary>
        public event Action<IStructure[]> StatusChanged
        {
            add
            {
                _statusChanged += value;
                IsInitialRead = true;
            }
            remove { _statusChanged -= value; }
        }

        /// <summary>Raised after every read, changed or not.</summary>
        public event Action<IEventStatusParameter> ValueUpdated;

        public EventStatusDescriptor Descriptor { get; }

        public ISession Session { get; }

        public DateTime ValueUpdatedTime { get; private set; }

        public IStructure[] Events => _values.ToArray();

        /// <summary>The events the protocol read, one structure per event.</summary>
        protected List<IStructure> Values => _values;

        protected bool IsInitialRead { get; set; }

        protected bool HasStatusChangedListeners => _statusChanged != null;

        protected abstract bool IsUpdating { get; }

        public bool IsReadRestricted => Session != null && !Session.AuthorizedAt(Descriptor.ReadSecurityLevel);

        public bool IsWriteRestricted => Session != null && !Session.AuthorizedAt(Descriptor.WriteSecurityLevel);

        /// <summary>Starts a read unless one is running or the session is not connected.</summary>
        public void UpdateValue()
        {
            if (IsUpdating || Session == null || !Session.IsConnected)
            {
                return;
            }
            BeginReadEventsState();
        }

        public void ExecuteCommand(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            if (Session == null || !Session.IsConnected)
            {
                throw new InvalidOperationException("The device is not connected.");
            }
            Command(command, eventId);
        }

        public TextValue ExtractAttributeValue(IStructure eventData, IEventAttributeDescriptor attribute)
        {
            var attributeDescriptor = attribute as EventStatusDescriptor.AttributeDescriptor;
            if (attributeDescriptor != null && attributeDescriptor.IsConstant)
            {
                var identifier = IdentifierOf(eventData);
                return identifier.HasValue ? Descriptor.ConstantAttributeValue(identifier.Value, attributeDescriptor) : null;
            }
            int index = Descriptor.Attributes.Where(a => !a.IsConstant).ToList().FindIndex(a => ReferenceEquals(a, attribute) || a.Name == attribute.Name);
            return index >= 0 && index < eventData.Value.Length ? eventData.Value[index] : null;
        }

        protected abstract void AbortReadRequest();

        /// <summary>Sends the command for one event, or for all with a command-all.</summary>
        protected abstract void Command(EventStatusDescriptor.CommandDescriptor command, int eventId);

        protected abstract void BeginCommand(EventStatusDescriptor.CommandDescriptor command);

        protected abstract void BeginReadEventsState();

        /// <summary>Ends a read; listeners of StatusChanged get the events when the list changed.</summary>
        protected void SignalUpdated(bool changed)
        {
            ValueUpdatedTime = DateTime.Now;
            if (changed)
            {
                _statusChanged?.Invoke(_values.ToArray());
            }
            ValueUpdated?.Invoke(this);
        }

        /// <summary>The event identifier: the first variable attribute, as the event lists carry it.</summary>
        private int? IdentifierOf(IStructure eventData)
        {
            if (eventData.Value.Length == 0)
            {
                return null;
            }
            int identifier;
            return int.TryParse(eventData.Value[0].AsString(), out identifier) ? identifier : (int?)null;
        }

        private void SessionReconnecting(ISession session)
        {
            AbortReadRequest();
            IsInitialRead = true;
        }
    }
}
