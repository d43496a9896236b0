/*
 * Holds a reference line's label and colour on top of a double value source. Each label or colour
 * edit is recorded as an edit operation, signalled, and then announced through
 * ReferenceLineChanged. State is saved either by binary serialization, where GetObjectData and the
 * serialization constructor use the same keys, or by Json through the fields marked JsonProperty.
 * Search, rendering and localization all read the label and the parameter name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    /// <summary>
    /// A line marking a value on a gauge or chart, in its own colour; the value is a value
    /// source, a constant or a device parameter.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ReferenceLine : DoubleValueSourceDescriptor, ILocalizable
    {
        /// <summary>
        /// Where the line's value comes from.
        /// </summary>
        public enum ReferenceLineType
        {
            Constant,
            Parameter
        }

        [JsonProperty("Label")]
        private LocalizedString _label = new LocalizedString(string.Empty);

        [JsonProperty("ReferenceLineColor")]
        private SerializableColor _referenceLineColor = new SerializableColor(SerializableColor.KnownColor.Red);

        /// <summary>
        /// Raised with the line when its value, label or colour changed.
        /// </summary>
        [field: NonSerialized]
        public event Action<ReferenceLine> ReferenceLineChanged;

        /// <summary>
        /// Json uses this constructor, so a loaded line starts as the constant 0.0 before its saved
        /// fields are filled in.
        /// </summary>
        [JsonConstructor]
        public ReferenceLine()
            : base(0.0)
        {
        }

        public ReferenceLine(double constantValue)
            : base(constantValue)
        {
        }

        public ReferenceLine(ToolParameterName toolParameterName)
            : base(toolParameterName)
        {
        }

        public ReferenceLine(ReferenceLine other)
            : base(other)
        {
            // The copy gets its own label and colour objects, built from the other line's.
            _label = new LocalizedString(other._label);
            _referenceLineColor = new SerializableColor(other._referenceLineColor);
        }

        protected ReferenceLine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match the ones GetObjectData writes.
            _label = info.Get<LocalizedString>("_label");
            _referenceLineColor = info.Get<SerializableColor>("_referenceLineColor");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_label", _label);
            info.AddValue("_referenceLineColor", _referenceLineColor);
        }

        /// <summary>
        /// Any source other than a parameter counts as Constant.
        /// </summary>
        public ReferenceLineType Type => Source == ValueSource.Parameter ? ReferenceLineType.Parameter : ReferenceLineType.Constant;

        public LocalizedString Label
        {
            get { return _label; }
            set
            {
                // The operation takes the old and new label before the field changes.
                // SignalPropertyChanged runs before ReferenceLineChanged, so event listeners find
                // the change already signalled.
                var operation = new EditOperation<LocalizedString>(this, nameof(Label), _label, value);
                _label = value;
                SignalPropertyChanged(operation);
                ReferenceLineChanged?.Invoke(this);
            }
        }

        public SerializableColor ReferenceLineColor
        {
            get { return _referenceLineColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, nameof(ReferenceLineColor), _referenceLineColor, value);
                _referenceLineColor = value;
                SignalPropertyChanged(operation);
                ReferenceLineChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// True when the line follows a parameter that the tool's specifications do not hold.
        /// </summary>
        public bool ParameterDoesNotExist
        {
            get
            {
                // A constant line, or a parameter line with no name yet, is never reported as
                // missing.
                if (Source != ValueSource.Parameter || ToolParameterName == null)
                {
                    return false;
                }
                // Without the specifications service the answer is false. So a line is flagged
                // only when the maps exist and have no descriptor for its name.
                var maps = GetService(typeof(ToolDeviceToSidSpecificationsMaps)) as ToolDeviceToSidSpecificationsMaps;
                return maps != null && maps.Descriptor(ToolParameterName) == null;
            }
        }

        public new ReferenceLine DeepCopy()
        {
            // Using new hides the base DeepCopy, so callers get a ReferenceLine without a cast.
            return DeepCopy<ReferenceLine>();
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Each entry has a getter and a setter, so a replace made through search writes
            // through the Label and ParameterName properties.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Label), () => Label, value => Label = value, "RoundGaugeTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, "RoundGaugeTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
            };
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // A constant is written in the invariant culture, so 1.5 stays "1.5" in every locale.
            // A parameter line gives the parameter name, or null when none is set.
            string value = Source == ValueSource.Constant ? ConstantValue.ToString(CultureInfo.InvariantCulture) : ParameterName?.ToString();
            // UpdateContinuously is passed only for a parameter line; a constant line passes null.
            formatter.RenderReferenceLine(value, Label, ReferenceLineColor, Source == ValueSource.Parameter ? UpdateContinuously : (bool?)null, UpdatePriority);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(_label.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The index is built from the parameter name and the label's default text. Going
            // through the Label setter records the edit and raises ReferenceLineChanged.
            Label = new LocalizedString(_label.DefaultText, LocalizationProvider.GetLocalizationIndex(ParameterName?.AsArray, _label.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the index, again through the setter.
            Label = new LocalizedString(_label.DefaultText);
        }

        #endregion
    }
}
