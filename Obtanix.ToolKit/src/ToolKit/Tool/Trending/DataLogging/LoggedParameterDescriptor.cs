using System;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LoggedParameterDescriptor : IDataLogParameterDescriptor
    {
        [JsonConstructor]
        private LoggedParameterDescriptor()
        {
        }

        public LoggedParameterDescriptor(ToolParameterName name, ParameterDescriptor descriptor)
        {
            Name = name;
            Descriptor = descriptor;
        }

        #region Equality

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object other)
        {
            // The data types are compared only when both sides have a descriptor; otherwise the
            // name alone decides equality.
            var otherDescriptor = other as LoggedParameterDescriptor;
            if (otherDescriptor != null)
            {
                if (Descriptor != null && otherDescriptor.Descriptor != null)
                    return Name.Equals(otherDescriptor.Name) &&
                           Descriptor.DataTypeDescriptor.Equals(otherDescriptor.Descriptor.DataTypeDescriptor);
                return Name.Equals(otherDescriptor.Name);
            }
            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashed by name only, so equal descriptors always share a hash even when their data
            // types are also compared.
            return Name?.GetHashCode() ?? 0;
        }

        #endregion

        [JsonProperty(PropertyName = "Name")]
        public ToolParameterName Name { get; private set; }
        [JsonProperty(PropertyName = "Descriptor")]
        public ParameterDescriptor Descriptor { get; private set; }

        public string Label => ApplicationProperties.Singleton.DefaultParameterIdentifier(Name).ToString();

        /// <summary>
        /// Null when there is no descriptor.
        /// </summary>
        public string Units => Descriptor?.Units;
    }
}
