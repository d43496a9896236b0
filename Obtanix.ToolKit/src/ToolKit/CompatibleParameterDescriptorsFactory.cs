/*
 * Supplies the parameter descriptors of the current device that pass a type filter, and caches the
 * result per device name. Each constructor stores the device-name delegate and the service
 * provider, and builds one filter. The CompatibleParameterDescriptors getter asks the delegate for
 * the device and reloads the filtered list when the device name has changed. It gets the device's
 * visible parameters through the DeviceApplications service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit {public class CompatibleParameterDescriptorsFactory

{

    private IEnumerable<IParameterDescriptor> _compatibleParameterDescriptors;

    private DeviceName _deviceName;

    private readonly Func<DeviceName> _deviceNameDelegate;

    private readonly IServiceProvider _serviceProvider;

    private readonly Func<IParameterDescriptor, bool> _filter;

    public CompatibleParameterDescriptorsFactory(IEnumerable<Type> acceptedDataTypes, Func<DeviceName> deviceNameDelegate, IServiceProvider serviceProvider)
    {
        _deviceNameDelegate = deviceNameDelegate;

        _serviceProvider = serviceProvider;

        // Matches on the parameter's data-type descriptor, not on the descriptor itself.
        // IsAssignableFrom lets an accepted base type admit subclasses, so accepting
        // IntegerDescriptor also admits any type derived from it. A descriptor that is not a
        // ParameterDescriptor is always rejected.
        _filter = delegate(IParameterDescriptor descriptor)
        {
            if (!(descriptor is ParameterDescriptor))
            {
                return false;
            }

            return acceptedDataTypes.Any(
                delegate(Type dataType)
                {
                    var parameterType =
                        ((ParameterDescriptor)descriptor).DataTypeDescriptor.GetType();
                    return dataType == parameterType
                           || dataType.IsAssignableFrom(parameterType);
                });
        };
    }

    public CompatibleParameterDescriptorsFactory(Type acceptedDataType, Func<DeviceName> deviceNameDelegate, IServiceProvider serviceProvider, Func<IParameterDescriptor, bool> isCompatible)
    {
        _deviceNameDelegate = deviceNameDelegate;

        _serviceProvider = serviceProvider;

        // Here the descriptor's own runtime type must equal acceptedDataType exactly. A derived
        // descriptor type fails before isCompatible is ever called.
        _filter = delegate(IParameterDescriptor descriptor)
        {
            return acceptedDataType.Equals(descriptor.GetType()) && isCompatible(descriptor);
        };
    }

    public CompatibleParameterDescriptorsFactory(Type acceptedDataType, Func<DeviceName> deviceNameDelegate, IServiceProvider serviceProvider)
    {
        _deviceNameDelegate = deviceNameDelegate;

        _serviceProvider = serviceProvider;

        _filter = delegate(IParameterDescriptor descriptor)
        {
            return acceptedDataType.Equals(descriptor.GetType());
        };
    }

    public IEnumerable<IParameterDescriptor> CompatibleParameterDescriptors
    {
        get
        {
            // Reloads when nothing is cached yet, when a device has appeared where there was none,
            // or when the cached name no longer equals the delegate's result.
            if (_compatibleParameterDescriptors == null || (_deviceName == null && _deviceNameDelegate() != null) || (_deviceName != null && !_deviceName.Equals(_deviceNameDelegate())))
            {
                _deviceName = _deviceNameDelegate();

                var allParameterDescriptors = GetAllDeviceParameters(_deviceName, _serviceProvider);
                // The cached value is a deferred LINQ query, so the filter runs again each time
                // the property's result is enumerated.
                _compatibleParameterDescriptors = allParameterDescriptors.Where(_filter);
            }
            return _compatibleParameterDescriptors;
        }
    }

    private static IEnumerable<IParameterDescriptor> GetAllDeviceParameters(DeviceName deviceName, IServiceProvider serviceProvider)
    {
        var deviceApplications = (DeviceApplications)serviceProvider.GetService(typeof(DeviceApplications));
        // With no device the result is an empty list; the service lookup above still happens
        // first.
        if (deviceName == null)
        {
            return new List<IParameterDescriptor>();
        }

        // DeviceApplications is indexed by name; what happens for an unknown name depends on that
        // indexer.
        var deviceApplication = deviceApplications[deviceName];
        return deviceApplication.VisibleParameters;
    }
} }
