/*
 * Turns one raw event-log structure into a map from attribute name to primitive value, using the
 * event parameter's attribute descriptors. Values are then served by name or as one line of text.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using System.Text;
using System;

namespace Obtanix.Automation
{
    /// <summary>
    /// This class represents properties of individual event from event log.
    /// </summary>
    public class Event
    {
        private readonly IDictionary<string, IConvertible> _eventAttribValues = new Dictionary<string, IConvertible>();

        /// <summary>
        /// Initializes new members
        /// </summary>
        internal Event(IEventStatusParameter eventParameter, IStructure eventData)
        {
            foreach (Sid.Descriptors.IEventAttributeDescriptor attriDescriptor in eventParameter.Descriptor.Attributes)
            {
                TextValue textValue = eventParameter.ExtractAttributeValue(eventData, attriDescriptor);
                // Each attribute's text is converted by its basic data type descriptor. A
                // descriptor of another type throws InvalidCastException, and two attributes with
                // the same name make Add throw ArgumentException.
                _eventAttribValues.Add(attriDescriptor.Name, (IConvertible)((Sid.Descriptors.IBasicDataTypeDescriptor)attriDescriptor.DataTypeDescriptor).ConvertToPrimitive(textValue));
            }
        }

        /// <summary>
        /// Gets the value of a given attribute
        /// </summary>
        public IConvertible GetAttributeValue(string attributeName)
        {
            // Names must match exactly under the dictionary's default, case-sensitive comparer.
            if (!_eventAttribValues.ContainsKey(attributeName))
            {
                throw new ArgumentException("Specified attribute name not found: " + attributeName);
            }
            return _eventAttribValues[attributeName];
        }

        /// <summary>
        /// Overrides to string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder eventText = new StringBuilder();
            foreach (KeyValuePair<string, IConvertible> entry in _eventAttribValues)
            {
                eventText.Append(entry.Key + " - " + entry.Value + ", ");
            }
            // Drops the trailing ", " after the last pair; for example, attributes Code = 5 and
            // Text = Low give "Code - 5, Text - Low".
            return eventText.ToString(0, eventText.Length - 2);
        }
    }
}
