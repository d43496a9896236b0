/*
 * Declares what every SID source gives a session. That is the application's identity and
 * description, its settings, security and non-volatile policies, and untyped dictionaries of its
 * parameters, arrays, lookup tables, groups, functions, event lists, logic managers and
 * enumerations. SidDocument fills these from a SID file, and NullSidDocument leaves every one
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A Service Interface Definition: what a device application offers (parameters, types,
    /// groups, functions, event lists, tables) and how to reach it. The dictionaries are keyed by
    /// <see cref="ParameterName"/> (groups by name).
    /// </summary>
    public interface ISidDocument : IDisposable
    {
        string Specification { get; }

        ApplicationIdentifier Identifier { get; }

        /// <summary>
        /// Null in both SidDocument and NullSidDocument.
        /// </summary>
        uint? IdentifierAddress { get; }

        string ApplicationDescription { get; }

        XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration { get; }

        bool StrictSpecificationCompatibility { get; }

        bool AllowSettingsGroupCombinations { get; }

        bool EnforceStrictSettingsConversion { get; }

        PartialSettingsAllowed AllowPartialSettingsCreation { get; }

        bool AllowSettingsCreationFromDefaultValues { get; }

        NonVolatileProtocolType NonVolatileProtocol { get; }

        /// <summary>
        /// SidDocument stores ParameterDescriptor values keyed by ParameterName here, and keeps
        /// array data items apart in ArrayDescriptors.
        /// </summary>
        IDictionary ParameterDescriptors { get; }

        IDictionary LookupTableDescriptors { get; }

        IDictionary ArrayDescriptors { get; }

        /// <summary>
        /// SidDocument recomputes this from its other collections on every read.
        /// </summary>
        IEnumerable<IParameterDescriptor> Settings { get; }

        SecurityDescriptor SecurityDescriptor { get; }

        bool SupportsServlinkSecurity { get; }

        bool SupportsXcpSecurity { get; }

        IDictionary GroupDescriptors { get; }

        bool SupportsGroups { get; }

        IDictionary FunctionDescriptors { get; }

        IDictionary EventStatusDescriptors { get; }

        IDictionary BitVectorEventDescriptors { get; }

        IDictionary LogicManagerDescriptors { get; }

        IDictionary EnumerationDescriptors { get; }

        IFunctionDescriptor NonVolatileGroupSaveFunction { get; }

        FunctionDescriptor NonVolatileGroupPrepareFunction { get; }

        Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; }

        /// <summary>
        /// In SidDocument the group ids are distinct and ascending; in NullSidDocument the array is
        /// empty.
        /// </summary>
        uint[] NonVolatileGroupIds { get; }

        bool IsMostSignificantByteFirst { get; }

        FunctionCommandDescriptor LockIOCommand { get; }

        FunctionCommandDescriptor SaveValuesCommand { get; }
    }
}
