/*
 * Lets a ToolDeviceToSidSpecificationsMaps collection appear as a set of named properties. The
 * provider returns a custom type descriptor only for instances of that collection. That descriptor
 * creates one property descriptor per contained map, and each property descriptor is named after
 * the map's Name. Its value is the map's default specification text, prefixed with "(Not Found) "
 * when no SidDocument is attached. The OnlineView and service provider are passed from the
 * provider to the type descriptor and on to each property descriptor, where they are exposed to
 * callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Utility;

namespace Obtanix.ToolKitWpf.Tool
{
    public class ToolDeviceToSidSpecificationsMapsPropertyDescriptor
        : PropertyDescriptor
    {
        #region Fields

        private readonly ToolDeviceToSidSpecificationsMap _toolDeviceToSidSpecificationsMaps;
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// The base call reads Name.ToString() before the body runs, so a null map throws here.
        /// </summary>
        public ToolDeviceToSidSpecificationsMapsPropertyDescriptor(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMaps, OnlineView onlineView, IServiceProvider serviceProvider)
            : base(toolDeviceToSidSpecificationsMaps.Name.ToString(), null)
        {
            _toolDeviceToSidSpecificationsMaps = toolDeviceToSidSpecificationsMaps;
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        #endregion

        #region Properties

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMaps
        {
            get { return _toolDeviceToSidSpecificationsMaps; }
        }

        /// <summary>
        /// Carried through from the type descriptor provider, so code that holds this descriptor
        /// can reach the view and its services.
        /// </summary>
        public OnlineView OnlineView { get { return _onlineView; } }

        public IServiceProvider ServiceProvider { get { return _serviceProvider; } }

        public override string DisplayName
        {
            get { return _toolDeviceToSidSpecificationsMaps.Name.ToString(); }
        }

        public override string Description
        {
            // For example, a map named A whose default specification is B is described as "A - B".
            get { return _toolDeviceToSidSpecificationsMaps.Name.ToString() + " - " + _toolDeviceToSidSpecificationsMaps.DefaultSidDescriptionToSidDocumentMap.Specification; }
        }

        public override Type ComponentType
        {
            // Reports the collection type as the component, while PropertyType gives the runtime
            // type of the single map this descriptor wraps.
            get { return typeof(ToolDeviceToSidSpecificationsMaps); }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return _toolDeviceToSidSpecificationsMaps.GetType(); }
        }

        #endregion

        #region Overridden Methods

        public override bool CanResetValue(object component)
        {
            //Property can always have its value reset
            return true;
        }

        /// <summary>
        /// The component argument is ignored; the value always comes from the map captured in the
        /// constructor.
        /// </summary>
        public override object GetValue(object component)
        {
            // When SidDocument is null, the same specification text is returned with a prefix, so
            // "S" becomes "(Not Found) S".
            if (_toolDeviceToSidSpecificationsMaps.DefaultSidDescriptionToSidDocumentMap.SidDocument != null)
            {
                return _toolDeviceToSidSpecificationsMaps.DefaultSidDescriptionToSidDocumentMap.Specification;
            }

            return "(Not Found) " + _toolDeviceToSidSpecificationsMaps.DefaultSidDescriptionToSidDocumentMap.Specification;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        /// <summary>
        /// Returning true marks the value as differing from its default for serializers and
        /// property grids.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        #endregion
    }

    internal class ToolDeviceToSidSpecificationsMapsTypeDescriptor
        : CustomTypeDescriptor
    {
        #region Fields

        /// <summary>
        /// Holds the collection whose maps become this descriptor's properties.
        /// </summary>
        private readonly ToolDeviceToSidSpecificationsMaps _toolDeviceToSidSpecificationsMaps;
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructors

        public ToolDeviceToSidSpecificationsMapsTypeDescriptor(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, OnlineView onlineView, IServiceProvider serviceProvider)
        {
            _toolDeviceToSidSpecificationsMaps = toolDeviceToSidSpecificationsMaps;
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        #endregion

        #region Methods

        public override PropertyDescriptorCollection GetProperties()
        {
            List<PropertyDescriptor> properties = new List<PropertyDescriptor>();

            // Builds new descriptors on every call, in enumeration order, all sharing the same
            // OnlineView and service provider.
            foreach (ToolDeviceToSidSpecificationsMap item in _toolDeviceToSidSpecificationsMaps)
            {
                properties.Add(new ToolDeviceToSidSpecificationsMapsPropertyDescriptor(item, _onlineView, _serviceProvider));
            }

            return new PropertyDescriptorCollection(properties.ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Attribute filters are ignored, so the full list is returned.
            return GetProperties();
        }

        #endregion
    }

    internal class ToolDeviceToSidSpecificationsMapsTypeDescriptorProvider
        : TypeDescriptionProvider
    {
        #region Fields

        /// <summary>
        /// Kept so that every type descriptor this provider creates receives the same OnlineView
        /// and service provider.
        /// </summary>
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructors

        public ToolDeviceToSidSpecificationsMapsTypeDescriptorProvider(OnlineView onlineView, IServiceProvider serviceProvider)
        {
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        #endregion

        #region Methods


        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // Only ToolDeviceToSidSpecificationsMaps instances get the custom descriptor; any
            // other instance, including null, falls back to the base provider.
            if (instance is ToolDeviceToSidSpecificationsMaps)
            {
                return new ToolDeviceToSidSpecificationsMapsTypeDescriptor((ToolDeviceToSidSpecificationsMaps)instance, _onlineView, _serviceProvider);
            }

            return base.GetTypeDescriptor(objectType, instance);
        }

        #endregion
    }
}
