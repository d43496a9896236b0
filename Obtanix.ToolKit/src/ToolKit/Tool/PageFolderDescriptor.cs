/*
 * Defines a named, Guid-identified folder node in a view's page tree that can hold pages, further
 * folders and their visibility configurations. It serializes through both Json.NET opt-in fields
 * and ISerializable, and routes name edits through the node's change signalling so they can be
 * undone.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A named folder of pages and further folders in a view's page list. Its visibility can be
    /// driven by a parameter like a page's; hiding it hides everything inside.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PageFolderDescriptor : Node, IPageContainer
    {
        [JsonProperty("Name")]
        private LocalizedString _name;

        /// <summary>
        /// Each new folder gets a fresh Guid; deserialization replaces it with the stored one.
        /// </summary>
        [JsonProperty("Guid")]
        private Guid _guid = Guid.NewGuid();

        /// <summary>
        /// Not serialized; the getter below rebuilds it lazily after loading.
        /// </summary>
        [NonSerialized]
        private PageContainerCollection _pageContainers;

        [JsonConstructor]
        protected PageFolderDescriptor()
        {
        }

        public PageFolderDescriptor(string name)
        {
            _name = new LocalizedString(name);
        }

        protected PageFolderDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Keys must match those written by GetObjectData.
            _name = info.Get<LocalizedString>("_name");
            _guid = info.Get<Guid>("_guid");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_guid", _guid);
        }

        public Guid Guid => _guid;

        public LocalizedString Name
        {
            get { return _name; }
            set
            {
                // The operation captures the old name before it is overwritten.
                var operation = new EditOperation<LocalizedString>(this, nameof(Name), _name, value);
                _name = value;
                SignalPropertyChanged(operation);
            }
        }

        public string DisplayName => _name == null ? string.Empty : _name.ToString();

        public PageContainerCollection PageContainers => _pageContainers ?? (_pageContainers = new PageContainerCollection(this));

        /// <summary>
        /// A folder holds pages, folders and the visibility configurations of what it holds.
        /// </summary>
        public override bool CanParent(IToolGraphNode child)
        {
            // Both the type rule here and the base class rule must allow the child.
            return (child is IPageContainer || child is PageContainersVisibilityConfiguration) && base.CanParent(child);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Sends name, Guid and sharing flag to the renderer.
            formatter.RenderPageFolder(Name, Guid, IsShared);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
