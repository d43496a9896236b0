/*
 * Reads an event status descriptor and two localization index strings from serialized data. It
 * then exposes them as a map from each command descriptor to its localized name. Its only
 * constructor is the deserialization one, and GetObjectData writes nothing back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Serialization
{
    [Serializable]
    internal class Version47FormatClassConverter : ISerializable
    {
        private EventStatusDescriptor _descriptor;
        private String _commandLocIndex;
        private String _commandAllLocIndex;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        // The special constructor is used to deserialize values.
        protected Version47FormatClassConverter(SerializationInfo info, StreamingContext context)
        {
            _commandLocIndex = info.GetString("_commandLocIndex");
            _commandAllLocIndex = info.GetString("_commandAllLocIndex");
            _descriptor = info.Get<EventStatusDescriptor>("_descriptor");
        }

        /// <summary>
        /// Builds a new dictionary on each read. A null Commands list yields an empty dictionary,
        /// and a command descriptor that appears twice makes Add throw.
        /// </summary>
        public Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> Commands
        {
            get
            {
                Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> commands =
                    new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();

                if (_descriptor.Commands != null)
                {
                    foreach (EventStatusDescriptor.CommandDescriptor descriptor in _descriptor.Commands)
                    {
                        // Commands flagged IsCommandAll use the _commandAllLocIndex index and all
                        // others use _commandLocIndex, each paired with the command's Name.
                        if (descriptor.IsCommandAll)
                        {
                            commands.Add(descriptor, new LocalizedString(descriptor.Name, _commandAllLocIndex));
                        }
                        else
                        {
                            commands.Add(descriptor, new LocalizedString(descriptor.Name, _commandLocIndex));
                        }
                    }
                }

                return commands;
            }
        }
    }
}
