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
    /// A page of a view: a named surface holding control descriptors. Every page keeps the undo
    /// and redo history of the changes made to it and below it.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Page : Node, IPageContainer, IDisposable
    {
        [JsonProperty("Name")]
        private LocalizedString _name;

        [JsonProperty("Guid")]
        private Guid _guid = Guid.NewGuid();

        [NonSerialized]
        private ChangeHistory _changeHistory = new ChangeHistory();

        [JsonConstructor]
        protected Page()
        {
        }

        public Page(string name)
        {
            _name = new LocalizedString(name);
        }

        protected Page(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _name = info.Get<LocalizedString>("_name");
            _guid = info.Get<Guid>("_guid");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_guid", _guid);
        }

        [OnDeserialized]
        private void PageDeserialized(StreamingContext context)
        {
            if (_changeHistory == null)
            {
                _changeHistory = new ChangeHistory();
            }
        }

        /// <summary>
        /// Raised with the page whose name changed.
        /// </summary>
        [field: NonSerialized]
        public event Action<Page> NameChanged;

        public Guid Guid => _guid;

        public LocalizedString Name
        {
            get { return _name; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(Name), _name, value);
                _name = value;
                SignalPropertyChanged(operation);
                NameChanged?.Invoke(this);
            }
        }

        public string DisplayName => _name == null ? string.Empty : _name.ToString();

        public ChangeHistory ChangeHistory => _changeHistory;

        protected override ChangeHistory OwnChangeHistory => _changeHistory;

        /// <summary>
        /// Whether this page may be put in more than one view.
        /// </summary>
        public virtual bool CanShare => true;

        /// <summary>
        /// Whether a page may be inserted before this one.
        /// </summary>
        public virtual bool CanInsertBefore => true;

        public bool AllowShare(IToolGraphNode newParent)
        {
            return CanShare && newParent != null && !Parents.Contains(newParent);
        }

        public override bool CanParent(IToolGraphNode child)
        {
            return !(child is IPageContainer) && base.CanParent(child);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
