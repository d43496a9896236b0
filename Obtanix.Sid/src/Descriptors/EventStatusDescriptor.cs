using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    public interface IEventAttributeDescriptor
    {
        string Name { get; }

        IDataTypeDescriptor DataTypeDescriptor { get; }
    }

    /// <summary>
    /// An event list of the device: the events it can report, their attributes (constants known
    /// from the SID, variables read from the device) and the commands that act on them.
    /// </summary>
    [Serializable]
    public class EventStatusDescriptor : IParameterDescriptor
    {
        [Serializable]
        public class AttributeDescriptor : IEventAttributeDescriptor
        {
            public AttributeDescriptor(string name, bool isConstant, IDataTypeDescriptor dataTypeDescriptor, string description)
            {
                Name = name;
                IsConstant = isConstant;
                DataTypeDescriptor = dataTypeDescriptor;
                Description = description;
            }

            public string Name { get; }

            public bool IsConstant { get; }

            public IDataTypeDescriptor DataTypeDescriptor { get; }

            public string Description { get; }

            public override string ToString() => Name;
        }

        [Serializable]
        public class EventDescriptor
        {
            public EventDescriptor(int identifier, IList<TextValue> constants, string description)
            {
                Identifier = identifier;
                Constants = constants ?? new List<TextValue>();
                Description = description;
            }

            public int Identifier { get; }

            /// <summary>One value for each constant attribute, in attribute order.</summary>
            public IList<TextValue> Constants { get; }

            public string Description { get; }
        }

        [Serializable]
        public class CommandDescriptor
        {
            public CommandDescriptor(string name, bool isCommandAll, TextValue invokeValue, IDataTypeDescriptor dataTypeDescriptor)
            {
                Name = name;
                IsCommandAll = isCommandAll;
                InvokeValue = invokeValue;
                DataTypeDescriptor = dataTypeDescriptor;
            }

            public string Name { get; }

            /// <summary>True when the command acts on all events; false when it acts on the selected event.</summary>
            public bool IsCommandAll { get; }

            public TextValue InvokeValue { get; }

            public IDataTypeDescriptor DataTypeDescriptor { get; }

            public override string ToString() => Name;
        }

        public EventStatusDescriptor(ParameterName name, IList<AttributeDescriptor> attributes, IList<EventDescriptor> events, IList<CommandDescriptor> commands)
        {
            Name = name;
            Attributes = attributes ?? new List<AttributeDescriptor>();
            Events = events ?? new List<EventDescriptor>();
            Commands = commands ?? new List<CommandDescriptor>();
        }

        public ParameterName Name { get; }

        public IList<AttributeDescriptor> Attributes { get; }

        public IList<EventDescriptor> Events { get; }

        public IList<CommandDescriptor> Commands { get; }

        /// <summary>Where the list of active events is read.</summary>
        public CommunicationProperties CommunicationProperties { get; set; }

        public CommunicationProperties CommandCommunicationProperties { get; set; }

        public CommunicationProperties StateCommunicationProperties { get; set; }

        public CommunicationProperties SelectorCommunicationProperties { get; set; }

        /// <summary>True when a command can act on one event, selected by writing its identifier to the selector.</summary>
        public bool IsSelectionSupported => SelectorCommunicationProperties != null;

        public int ReadSecurityLevel { get; set; }

        public int WriteSecurityLevel { get; set; }

        public bool IsHidden => false;

        public bool SupportsTextSearch => false;

        public IEnumerable<AttributeDescriptor> ConstantAttributes => Attributes.Where(a => a.IsConstant);

        public IEnumerable<AttributeDescriptor> VariableAttributes => Attributes.Where(a => !a.IsConstant);

        /// <summary>The value of a constant attribute for an event; null when the event or attribute is unknown.</summary>
        public TextValue ConstantAttributeValue(int eventIdentifier, AttributeDescriptor attribute)
        {
            var ev = Events.FirstOrDefault(e => e.Identifier == eventIdentifier);
            int index = ConstantAttributes.ToList().IndexOf(attribute);
            if (ev == null || index < 0 || index >= ev.Constants.Count) return null;
            return ev.Constants[index];
        }

        public override string ToString() => Name.DisplayName;
    }
}
