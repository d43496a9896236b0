/*
 * Keeps a view's localized name and its device-to-SID maps, and saves both through two
 * serializers: Json.NET, which writes only the fields marked JsonProperty, and the ISerializable
 * pair of the deserializing constructor and GetObjectData. The page collections are not
 * serialized; each is built on first access. Nodes below the view reach the maps and the view
 * itself through GetService. A name change is recorded as an edit operation so it can be undone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A view of a tool: its pages, and the devices it shows with the SID specifications each
    /// device may have. Nodes below a view get the device-to-SID maps from it as a service.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class BaseView : Node, IPageContainerProvider
    {
        [JsonProperty("Name")]
        private LocalizedString _name;

        [JsonProperty("ToolDeviceToSidSpecificationsMaps")]
        private ToolDeviceToSidSpecificationsMaps _toolDeviceToSidSpecificationsMaps = new ToolDeviceToSidSpecificationsMaps();

        /// <summary>
        /// Not serialized; Pages rebuilds it on first access after loading.
        /// </summary>
        [NonSerialized]
        private PageCollection _pages;

        /// <summary>
        /// Not serialized; PageContainers rebuilds it on first access.
        /// </summary>
        [NonSerialized]
        private PageContainerCollection _pageContainers;

        protected BaseView()
        {
        }

        protected BaseView(LocalizedString name, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
        {
            _name = name;
            _toolDeviceToSidSpecificationsMaps = toolDeviceToSidSpecificationsMaps;
        }

        /// <summary>
        /// Reads the keys that GetObjectData writes, so the two must keep the same key strings.
        /// </summary>
        protected BaseView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _name = info.Get<LocalizedString>("_name");
            _toolDeviceToSidSpecificationsMaps = info.Get<ToolDeviceToSidSpecificationsMaps>("_toolDeviceToSidSpecificationsMaps");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_toolDeviceToSidSpecificationsMaps", _toolDeviceToSidSpecificationsMaps);
        }

        public LocalizedString Name
        {
            get { return _name; }
            set
            {
                // Built before the assignment so it holds both the old and the new name; the
                // change is signalled only after the field holds the new value.
                var operation = new Obtanix.ToolKit.Tool.UndoRedo.EditOperation<LocalizedString>(this, nameof(Name), _name, value);
                _name = value;
                SignalPropertyChanged(operation);
            }
        }

        public ToolDeviceToSidSpecificationsMaps ToolDeviceToSidSpecificationsMaps => _toolDeviceToSidSpecificationsMaps;

        public ToolDeviceToSidSpecificationsMap GetToolDeviceToSidSpecificationsMap(DeviceName deviceName)
        {
            return _toolDeviceToSidSpecificationsMaps[deviceName];
        }

        /// <summary>
        /// Created on first access and kept; both collections are built on this view.
        /// </summary>
        public PageCollection Pages => _pages ?? (_pages = new PageCollection(this));

        /// <summary>
        /// The pages and page folders directly in the view, in order.
        /// </summary>
        public PageContainerCollection PageContainers => _pageContainers ?? (_pageContainers = new PageContainerCollection(this));

        /// <summary>
        /// The page or folder with that guid at any depth of the view; null when there is none.
        /// </summary>
        public IPageContainer GetPageContainer(Guid guid)
        {
            IPageContainer found = null;
            // The callback answers true while nothing matches and false from the first match on,
            // so it tells the walk whether to keep looking.
            ForEachNodeInGraph<IPageContainer>(container =>
            {
                if (container.Guid == guid)
                {
                    found = container;
                }
                return found == null;
            });
            return found;
        }

        public override object GetService(Type serviceType)
        {
            // Types are compared exactly, so a request for a base type or interface of the maps
            // falls through to the base class.
            if (serviceType == typeof(ToolDeviceToSidSpecificationsMaps))
            {
                return _toolDeviceToSidSpecificationsMaps;
            }
            // Comparing with GetType() also answers requests for the concrete view type; any other
            // type goes to the base class.
            if (serviceType == typeof(BaseView) || serviceType == typeof(IPageContainerProvider) || serviceType == GetType())
            {
                return this;
            }
            return base.GetService(serviceType);
        }

        public override bool CanParent(IToolGraphNode child)
        {
            // Only pages and page folders may sit directly below a view, and the base class's
            // rules must allow the child too.
            return child is IPageContainer && base.CanParent(child);
        }

        public override string ToString()
        {
            // A view with no name prints as an empty string.
            return _name == null ? string.Empty : _name.ToString();
        }
    }
}
