/*
 * Creates the matching comparison entry from either a descriptor plus a raw value or an existing
 * parameter, choosing the subclass by runtime type. Both overloads cover the same four kinds and
 * throw for anything else.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class NameDifferenceFactory
    {
        /// <summary>
        /// Builds an entry from a descriptor and an untyped value; the value is cast to the type
        /// that descriptor kind expects.
        /// </summary>
        public static BaseNameDifference BuildNameDifference(IParameterDescriptor descriptor, object value, string otherFileName)
        {
            if (descriptor is ParameterDescriptor basicDescriptor)
            {
                // The "as" cast gives null when the value has another type, and the entry's CanMap
                // then refuses it as a source.
                return new BasicParameterNameDifference(basicDescriptor, value as TextValue, otherFileName);
            }
            else if (descriptor is LookupTableDescriptor lookupTableDescriptor)
            {
                return new LookupTableParameterNameDifference(lookupTableDescriptor, value as LookupTableValue, otherFileName);
            }
            else if (descriptor is LogicManagerDescriptor logicManagerDescriptor)
            {
                return new LogicManagerParameterNameDifference(logicManagerDescriptor, value as LogicManagerValue, otherFileName);
            }
            else if (descriptor is StructureParameterDescriptor structureDescriptor)
            {
                return new StructureParameterNameDifference(structureDescriptor, value as TextValue, otherFileName);
            }
            else
            {
                // An unrecognised descriptor type throws, with its type name in the message.
                throw new System.Exception("Parameter type not supported: " + descriptor.GetType()?.ToString());
            }
        }
        /// <summary>
        /// Builds an entry from an existing parameter; each entry reads its descriptor and value
        /// from that parameter.
        /// </summary>
        public static BaseNameDifference BuildNameDifference(IParameter parameter, string otherFileName)
        {
            if (parameter is IBasicOrArrayParameter basic)
            {
                return new BasicParameterNameDifference(basic, otherFileName);
            }
            else if (parameter is LookupTableParameter lookupTable)
            {
                return new LookupTableParameterNameDifference(lookupTable, otherFileName);
            }
            else if (parameter is LogicManagerParameter logicManager)
            {
                return new LogicManagerParameterNameDifference(logicManager, otherFileName);
            }
            else if (parameter is StructureParameter structure)
            {
                return new StructureParameterNameDifference(structure, otherFileName);
            }
            else
            {
                // An unrecognised parameter type throws, with its type name in the message.
                throw new System.Exception("Parameter type not supported: " + parameter.GetType()?.ToString());
            }
        }
    }
}
