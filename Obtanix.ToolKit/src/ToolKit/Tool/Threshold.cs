using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A level on a bar chart: a bar that reaches it takes the threshold's above colour. The level
    /// is a value source, a constant or a device parameter.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class Threshold : DoubleValueSourceDescriptor, ILocalizable
    {
        /// <summary>
        /// The colour of the threshold's line: its own above colour, or the colour below it (that
        /// of the next lower threshold, or the bar colour).
        /// </summary>
        public enum ThresholdLineColor
        {
            AboveColor,
            BelowColor
        }

        /// <summary>
        /// How the thresholds of a chart are shown: as lines across the chart or as data points.
        /// </summary>
        public enum ThresholdDisplayType
        {
            ThresholdLine,
            DataPoint
        }

        [JsonProperty("Label")]
        private LocalizedString _label = new LocalizedString(string.Empty);

        [JsonProperty("LineColor")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ThresholdLineColor _lineColor = ThresholdLineColor.AboveColor;

        [JsonProperty("AboveColor")]
        private SerializableColor _aboveColor = new SerializableColor(SerializableColor.KnownColor.Red);

        [NonSerialized]
        private ThresholdDisplayType _displayType;

        [field: NonSerialized]
        public event Action<Threshold> ThresholdChanged;

        [JsonConstructor]
        public Threshold()
            : base(0.0)
        {
        }

        public Threshold(string label, ThresholdDisplayType displayType)
            : base(0.0)
        {
            _label = new LocalizedString(label);
            _displayType = displayType;
        }

        public Threshold(Threshold other)
            : base(other)
        {
            _label = new LocalizedString(other._label);
            _lineColor = other._lineColor;
            _aboveColor = new SerializableColor(other._aboveColor);
            _displayType = other._displayType;
        }

        protected Threshold(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _label = info.Get<LocalizedString>("_label");
            _lineColor = info.Get<ThresholdLineColor>("_lineColor");
            _aboveColor = info.Get<SerializableColor>("_aboveColor");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_label", _label);
            info.AddValue("_lineColor", _lineColor);
            info.AddValue("_aboveColor", _aboveColor);
        }

        public LocalizedString Label
        {
            get { return _label; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(Label), _label, value);
                _label = value;
                SignalPropertyChanged(operation);
                ThresholdChanged?.Invoke(this);
            }
        }

        public ThresholdLineColor LineColor
        {
            get { return _lineColor; }
            set
            {
                var operation = new EditOperation<ThresholdLineColor>(this, nameof(LineColor), _lineColor, value);
                _lineColor = value;
                SignalPropertyChanged(operation);
                ThresholdChanged?.Invoke(this);
            }
        }

        public SerializableColor AboveColor
        {
            get { return _aboveColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, nameof(AboveColor), _aboveColor, value);
                _aboveColor = value;
                SignalPropertyChanged(operation);
                ThresholdChanged?.Invoke(this);
            }
        }

        public ThresholdDisplayType DisplayType => _displayType;

        /// <summary>
        /// True when the threshold follows a parameter that the tool's specifications do not hold.
        /// </summary>
        public bool ParameterDoesNotExist
        {
            get
            {
                if (Source != ValueSource.Parameter || ToolParameterName == null)
                {
                    return false;
                }
                var maps = GetService(typeof(ToolDeviceToSidSpecificationsMaps)) as ToolDeviceToSidSpecificationsMaps;
                return maps != null && maps.Descriptor(ToolParameterName) == null;
            }
        }

        /// <summary>
        /// The colour of a bar showing value, walking the thresholds in turn: this threshold's
        /// colour wins when the value reaches it and it lies above the highest threshold met so
        /// far (previousThresholdValue, which it then becomes); otherwise the colour so far stays.
        /// </summary>
        public SerializableColor CheckThresholdColor(double value, double thresholdValue, ref double previousThresholdValue, SerializableColor previousThresholdColor)
        {
            if (value >= thresholdValue && thresholdValue >= previousThresholdValue)
            {
                previousThresholdValue = thresholdValue;
                return _aboveColor;
            }
            return previousThresholdColor;
        }

        /// <summary>
        /// The colour below a threshold line at value: that of the highest threshold strictly
        /// below it, so a line never takes its own colour.
        /// </summary>
        public SerializableColor CheckThresholdLineColor(double value, double thresholdValue, ref double previousThresholdValue, SerializableColor previousThresholdColor)
        {
            if (thresholdValue < value && thresholdValue >= previousThresholdValue)
            {
                previousThresholdValue = thresholdValue;
                return _aboveColor;
            }
            return previousThresholdColor;
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Label), () => Label, value => Label = value, "BarChartTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, value => ParameterName = value, "BarChartTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
            };
        }

        public override void Specify(IGraphRenderer formatter)
        {
            string value = Source == ValueSource.Constant ? ConstantValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : ParameterName?.ToString();
            formatter.RenderThreshold(value, Label, LineColor, AboveColor, Source == ValueSource.Parameter ? UpdateContinuously : (bool?)null, UpdatePriority);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(_label.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            Label = new LocalizedString(_label.DefaultText, LocalizationProvider.GetLocalizationIndex(ParameterName?.AsArray, _label.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            Label = new LocalizedString(_label.DefaultText);
        }

        #endregion
    }
}
