using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>A device's list of events (alarms); each event is one IStructure.</summary>
    public partial interface IEventStatusParameter
    {
        EventStatusDescriptor Descriptor { get; }

        ISession Session { get; }

        /// <summary>Raised with all events after a read that found the list changed, and after the first read for a new listener.</summary>
        event Action<IStructure[]> StatusChanged;

        IStructure[] Events { get; }

        DateTime ValueUpdatedTime { get; }

        void UpdateValue();

        /// <summary>Sends a command (acknowledge, clear, ...) for one event, or for all when the command is a command-all.</summary>
        void ExecuteCommand(EventStatusDescriptor.CommandDescriptor command, int eventId);

        /// <summary>The value of one attribute of an event; constant attributes are taken from the descriptor.</summary>
        TextValue ExtractAttributeValue(IStructure eventData, IEventAttributeDescriptor attribute);
    }
}
