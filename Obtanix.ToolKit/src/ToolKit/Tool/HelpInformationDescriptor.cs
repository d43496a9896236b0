using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Descriptor for information about a component that is displayed in a popup tooltip.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class HelpInformationDescriptor : Node, ILocalizable, IConditionalSerializable
    {
        [JsonProperty(PropertyName = "Description")]
        private LocalizedString _description;

        [JsonProperty(PropertyName = "HelpLink")]
        private string _helpLink;

        [JsonProperty(PropertyName = "HelpLinkType")]
        [JsonConverter(typeof(StringEnumConverter))]
        private HelpLinkType _helpLinkType;

        /// <inheritdoc />
        [JsonConstructor]
        public HelpInformationDescriptor()
        {
            // Starts with an empty description, so Description and IncludeInSerialization never
            // dereference null on a new instance.
            _description = new LocalizedString(string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpInformationDescriptor"/> class.
        /// This constructor is used to create a copy of <paramref name="other"/>.
        /// </summary>
        /// <param name="other">Source of coping.</param>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
        public HelpInformationDescriptor(HelpInformationDescriptor other)
        {
            // The description, link and link type are copied.
            _description = new LocalizedString(other._description);
            _helpLink = other._helpLink;
            _helpLinkType = other._helpLinkType;
        }

        /// <inheritdoc />
        protected HelpInformationDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _description = info.Get<LocalizedString>(nameof(_description));
            // A null link round-trips as null.
            _helpLink = info.GetString(nameof(_helpLink));
            _helpLinkType = info.Get<HelpLinkType>(nameof(_helpLinkType));
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(_description), _description);
            info.AddValue(nameof(_helpLink), _helpLink);
            info.AddValue(nameof(_helpLinkType), _helpLinkType);
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public LocalizedString Description
        {
            get { return _description; }
            set
            {
                // Setting an equal value neither records an undo operation nor raises a change.
                if(_description.Equals(value))
                {
                    return;
                }

                // The operation captures the old value before assignment so undo can restore it.
                var operation = new EditOperation<LocalizedString>(this, nameof(Description), _description, value);
                _description = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Gets or sets the help link.
        /// </summary>
        public string HelpLink
        {
            get { return _helpLink; }
            set
            {
                if(_helpLink == value)
                {
                    return;
                }

                var operation = new EditOperation<string>(this, nameof(HelpLink), _helpLink, value);
                _helpLink = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating what type of help link <see cref="HelpLink"/> represents.
        /// </summary>
        public HelpLinkType LinkType
        {
            get { return _helpLinkType; }
            set
            {
                if(_helpLinkType.Equals(value))
                {
                    return;
                }

                var operation = new EditOperation<HelpLinkType>(this, nameof(LinkType), _helpLinkType, value);
                _helpLinkType = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <inheritdoc/>
        public virtual bool IncludeInSerialization =>
            !string.IsNullOrEmpty(_helpLink) || _helpLinkType != HelpLinkType.None || !string.IsNullOrEmpty(_description.DefaultText);

        /// <summary>
        /// Clears the <see cref="HelpLink"/> and sets the link type to <see cref="HelpLinkType.None"/>.
        /// </summary>
        public void ClearHelpLink()
        {
            // Two setters run, so this produces two separate undo operations.
            HelpLink = null;
            LinkType = HelpLinkType.None;
        }

        /// <inheritdoc />
        public virtual void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Description.LocalizationIndex);
        }

        /// <inheritdoc />
        public virtual void AssignLocalizationIndices()
        {
            // Goes through the Description setter, so a changed index is recorded for undo.
            Description = new LocalizedString(Description.DefaultText,
                LocalizationProvider.GetLocalizationIndex(null, Description.DefaultText));
        }

        /// <inheritdoc />
        public virtual void ClearLocalizationIndices()
        {
            Description = new LocalizedString(Description.DefaultText);
        }

        /// <inheritdoc />
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderHelpInformationDescriptor(this);
        }
    }
}
