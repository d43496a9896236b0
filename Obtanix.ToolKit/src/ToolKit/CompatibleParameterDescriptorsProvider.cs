/*
 * Builds predicates over parameter descriptors and uses them to pick out a device's compatible
 * visible parameters. FilterOnDataTypeDescriptor tests the runtime type of a ParameterDescriptor's
 * data type descriptor, while the other two filters compare the descriptor's own exact type. The
 * first GetCompatibleParameterDescriptors overload gets its parameters from an
 * IDeviceParametersProvider service and filters them with the provider's own predicate. The second
 * overload reads the tool device's default map directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit
{
    public static class CompatibleParameterDescriptorsProvider
    {
        public static Func<IParameterDescriptor, bool> FilterOnDataTypeDescriptor(params Type[] acceptedDataTypes)
        {
            // Entries that are not a ParameterDescriptor are rejected before the cast.
            // IsAssignableFrom lets an accepted base type admit derived descriptor types as well.
            // With no accepted types, nothing passes.
            return descriptor => (descriptor is ParameterDescriptor) && acceptedDataTypes.Any(dataType =>
            {
                var acceptedDataTypeDescriptor = ((ParameterDescriptor)descriptor).DataTypeDescriptor.GetType();
                return dataType == acceptedDataTypeDescriptor || dataType.IsAssignableFrom(acceptedDataTypeDescriptor);
            });
        }

        public static Func<IParameterDescriptor, bool> FilterOnLookupTableType(Func<IParameterDescriptor, bool> isCompatible)
        {
            // The type match is exact, so subclasses of LookupTableDescriptor are rejected, and
            // isCompatible is only called for lookup tables.
            return parameterDescriptor => typeof(LookupTableDescriptor).Equals(parameterDescriptor.GetType()) && isCompatible(parameterDescriptor);
        }

        public static Func<IParameterDescriptor, bool> FilterOnDataType(Type acceptedDataType)
        {
            // Compares the descriptor's own type exactly, so derived types do not match.
            return parameterDescriptor => acceptedDataType.Equals(parameterDescriptor.GetType());
        }

        public static IEnumerable<IParameterDescriptor> GetCompatibleParameterDescriptors(ICompatibleTypesFilterProvider typesFilterProvider, IServiceProvider serviceProvider)
        {
            return GetAllDeviceParameters(typesFilterProvider, serviceProvider)
                .Where(typesFilterProvider.CompatibleDescriptorFilter);
        }

        public static IEnumerable<IParameterDescriptor> GetCompatibleParameterDescriptors(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap, params Type[] acceptedDataTypes)
        {
            var parameters = toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap.VisibleParameters;
            return parameters.Where(FilterOnDataTypeDescriptor(acceptedDataTypes));
        }

        private static IEnumerable<IParameterDescriptor> GetAllDeviceParameters(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            // A null map yields an empty list.
            return toolDeviceToSpecificationsMap == null ? new List<IParameterDescriptor>() : toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap.VisibleParameters;
        }

        private static IEnumerable<IParameterDescriptor> GetAllDeviceParameters(ICompatibleTypesFilterProvider typesFilterProvider, IServiceProvider serviceProvider)
        {
            // Without a filter provider or a device name the result is empty and the service is
            // never asked.
            return typesFilterProvider != null && typesFilterProvider.DeviceName != null ? ((IDeviceParametersProvider)serviceProvider.GetService(typeof(IDeviceParametersProvider))).GetAllDeviceParametersForSelection(typesFilterProvider) : new List<IParameterDescriptor>();
        }
    }
}
