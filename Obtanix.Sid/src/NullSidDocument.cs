/*
 * Stands in for a SID that describes nothing. Every collection is empty, every optional descriptor
 * is null, and the settings policies are the strictest ones (no partial settings, strict
 * conversion, no group combinations). Only the identifier carries information about the device.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// The SID of a device whose SID file is not available: it has the device's identifier and
    /// describes nothing, so a session can connect without parameters.
    /// </summary>
    public class NullSidDocument : ISidDocument
    {
        public NullSidDocument(ApplicationIdentifier identifier)
        {
            // A null identifier becomes a default ApplicationIdentifier, so Identifier is never
            // null.
            Identifier = identifier ?? new ApplicationIdentifier();
        }

        public string Specification => string.Empty;
        public ApplicationIdentifier Identifier { get; }
        public uint? IdentifierAddress => null;
        public string ApplicationDescription => string.Empty;
        /// <summary>
        /// No seed-and-key library path is ever set on this configuration.
        /// </summary>
        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration { get; } = new XcpApplicationProtocolConfiguration();
        public bool StrictSpecificationCompatibility => false;
        public bool AllowSettingsGroupCombinations => false;
        public bool EnforceStrictSettingsConversion => true;
        public PartialSettingsAllowed AllowPartialSettingsCreation => PartialSettingsAllowed.NotAllowed;
        public bool AllowSettingsCreationFromDefaultValues => false;
        public NonVolatileProtocolType NonVolatileProtocol => NonVolatileProtocolType.None;
        /// <summary>
        /// Each dictionary is created once per instance, so every read returns the same instance
        /// and anything a caller adds stays visible.
        /// </summary>
        public IDictionary ParameterDescriptors { get; } = new Hashtable();
        public IDictionary LookupTableDescriptors { get; } = new Hashtable();
        public IDictionary ArrayDescriptors { get; } = new Hashtable();
        public IEnumerable<IParameterDescriptor> Settings => Enumerable.Empty<IParameterDescriptor>();
        /// <summary>
        /// A new descriptor on every read, with no authentication and a null level table.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor => new SecurityDescriptor(SecurityDescriptor.AuthenticationTypes.None, null);
        public bool SupportsServlinkSecurity => false;
        public bool SupportsXcpSecurity => false;
        public IDictionary GroupDescriptors { get; } = new Hashtable();
        public bool SupportsGroups => false;
        public IDictionary FunctionDescriptors { get; } = new Hashtable();
        public IDictionary EventStatusDescriptors { get; } = new Hashtable();
        public IDictionary BitVectorEventDescriptors { get; } = new Hashtable();
        public IDictionary LogicManagerDescriptors { get; } = new Hashtable();
        public IDictionary EnumerationDescriptors { get; } = new Hashtable();
        public IFunctionDescriptor NonVolatileGroupSaveFunction => null;
        public FunctionDescriptor NonVolatileGroupPrepareFunction => null;
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; } = new Dictionary<ParameterName, StructureParameterDescriptor>();
        /// <summary>
        /// A new empty array on every read.
        /// </summary>
        public uint[] NonVolatileGroupIds => new uint[0];
        /// <summary>
        /// Big-endian, as SidDocument also reports.
        /// </summary>
        public bool IsMostSignificantByteFirst => true;
        public FunctionCommandDescriptor LockIOCommand => null;
        public FunctionCommandDescriptor SaveValuesCommand => null;

        public void Dispose()
        {
        }
    }
}
