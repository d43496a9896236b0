/*
 * A named node that parents only control descriptors, saved by its name through JSON or the
 * SerializationInfo pair, with name edits recorded as edit operations.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One of the panels of a switchable panel view: a named set of controls, shown while the
    /// view's parameter has a value mapped to it.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SwitchablePanel : Node
    {
        [JsonProperty("Name")]
        private string _name;

        [JsonConstructor]
        public SwitchablePanel()
        {
        }

        public SwitchablePanel(string name)
        {
            _name = name;
        }

        protected SwitchablePanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key "_name" must match the one GetObjectData writes.
            _name = info.GetString("_name");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                var operation = new EditOperation<string>(this, nameof(Name), _name, value);
                _name = value;
                SignalPropertyChanged(operation);
                // DisplayName is derived from the name, so it is signalled as well.
                SignalPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// A null name shows as an empty string, which ToString also returns.
        /// </summary>
        public string DisplayName => _name ?? string.Empty;

        /// <summary>
        /// A panel holds controls only.
        /// </summary>
        public override bool CanParent(IToolGraphNode child)
        {
            // Both conditions must hold: the child is a control, and the base rules also accept
            // it.
            return child is IControlDescriptor && base.CanParent(child);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderSwitchablePanel(_name);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
