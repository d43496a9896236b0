/*
 * Supplies a custom type descriptor for DeviceApplications instances, built from the OnlineView
 * and service provider given at construction, while every other object gets the base provider's
 * descriptor.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class DeviceApplicationsTypeDescriptorProvider
        : TypeDescriptionProvider
    {
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        public DeviceApplicationsTypeDescriptorProvider(
            OnlineView onlineView,
            IServiceProvider serviceProvider)
        {
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // The match is on the instance rather than objectType, so a call with a null instance
            // falls through to the base descriptor.
            if (instance is DataAccess.DeviceApplications deviceApplications)
            {
                return new DeviceApplicationsTypeDescriptor(deviceApplications, _onlineView, _serviceProvider);
            }

            return base.GetTypeDescriptor(objectType, instance);
        }
    }
}
