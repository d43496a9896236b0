using System;
using System.ComponentModel;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for the device applications of an online view: one entry per device,
    /// named by the device, showing the specification of the SID its application uses; the entry's
    /// editor lets the designer pick another specification for that device.
    /// </summary>
    internal class DeviceApplicationsTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        private const string DeviceApplicationsCategoryName = "Device Applications";

        public DeviceApplicationsTypeDescriptor(DeviceApplications deviceApplications, OnlineView onlineView, IServiceProvider serviceProvider)
            : base(deviceApplications)
        {
            InitializePropertyDescriptors(new PropertyDescriptorCollection(deviceApplications
                .OfType<DesignedDeviceApplication>()
                .Where(application => application.Name?.DefaultName != null)
                .Select(application => (PropertyDescriptor)new DeviceApplicationPropertyDescriptor(application.Name.DefaultName,
                    new Attribute[]
                    {
                        new CategoryAttribute(DeviceApplicationsCategoryName),
                        new DisplayNameAttribute(application.Name.DefaultName),
                        new DescriptionAttribute("The SID specification of the application of device " + application.Name.DefaultName + "."),
                        new EditorAttribute(typeof(DeviceApplicationSpecificationEditor), typeof(PropertyEditor))
                    }))
                .ToArray()));
        }

        /// <summary>
        /// The specification of one device's application, read from the collection at each get, so
        /// it follows the application the editor assigns.
        /// </summary>
        private sealed class DeviceApplicationPropertyDescriptor : PropertyDescriptor
        {
            public DeviceApplicationPropertyDescriptor(string deviceName, Attribute[] attributes)
                : base(deviceName, attributes)
            {
            }

            public override Type ComponentType => typeof(DeviceApplications);

            public override Type PropertyType => typeof(string);

            /// <summary>
            /// The specification is changed by the editor, which replaces the SID of the device.
            /// </summary>
            public override bool IsReadOnly => true;

            public override object GetValue(object component)
            {
                return (component as DeviceApplications)?[Name]?.SidDocument?.Specification ?? string.Empty;
            }

            public override void SetValue(object component, object value)
            {
                throw new NotSupportedException("The specification of a device application is set by its editor.");
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
