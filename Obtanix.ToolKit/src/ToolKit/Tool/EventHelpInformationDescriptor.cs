using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Descriptor for information about a component that is displayed in a popup tooltip.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class EventHelpInformationDescriptor : SidHelpInformationDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventHelpInformationDescriptor"/> class.
        /// </summary>
        /// <param name="eventId">The event idetifier.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parameterName"/> is <c>null</c>.</exception>
        public EventHelpInformationDescriptor(int eventId, ToolParameterName parameterName)
            : base(parameterName)
        {
            // The base constructor checks parameterName; eventId is stored without checks.
            EventId = eventId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHelpInformationDescriptor"/> class.
        /// This constructor is used to copy <paramref name="other"/>.
        /// </summary>
        /// <param name="other">Source of properties.</param>
        /// <param name="toolParameterName">The tool parameter name.</param>
        public EventHelpInformationDescriptor(EventHelpInformationDescriptor other, ToolParameterName toolParameterName) :
            base(other, toolParameterName)
        {
            EventId = other.EventId;
        }

        /// <inheritdoc />
        protected EventHelpInformationDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            EventId = info.GetInt32(nameof(EventId));
        }

        /// <inheritdoc />
        [JsonConstructor]
        public EventHelpInformationDescriptor()
        {
            // Required by Newtonsoft.Json.
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(EventId), EventId);
        }

        /// <summary>
        /// Gets the event id.
        /// </summary>
        [JsonProperty(PropertyName = "EventId")]
        public int EventId { get; private set; }

        /// <inheritdoc />
        protected override string GetDefaultSidDescription()
        {
            // Returns null when no SID maps service is present or no event status matches the
            // parameter. The first event with a matching identifier wins.
            var sid = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            if(sid is null)
            {
                return null;
            }

            var eventStatus = sid.EventStatusDescriptor(ToolParameterName);
            if(eventStatus is null)
            {
                return null;
            }

            var eventDescriptor = eventStatus.Events.FirstOrDefault(e => e.Identifier == EventId);
            return eventDescriptor?.Description;
        }

        /// <inheritdoc />
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderEventHelpInformationDescriptor(this);
        }
    }
}
