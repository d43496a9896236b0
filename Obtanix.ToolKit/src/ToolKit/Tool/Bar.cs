/*
 * A bar is a tool graph node that holds a device parameter name, a localized label and a localized
 * enumeration. It is stored two ways: Json.NET writes the fields marked [JsonProperty], and the
 * ISerializable constructor reads the same three values back under the keys GetObjectData writes.
 * Each setter builds an EditOperation from the old and new values before changing the field, then
 * passes it to SignalPropertyChanged and raises BarChanged. The parameter descriptor is not
 * stored; it is cached, read from the ToolDeviceToSidSpecificationsMaps service on demand, and
 * dropped whenever the device or parameter name changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One bar of a bar chart: a numeric (or enumerated) parameter of a device, with the label
    /// shown for it and, for an enumeration, the localized names of its values.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class Bar : Node, ILocalizable
    {
        /// <summary>
        /// The ParameterName and DeviceName setters change the parts of this object in place rather
        /// than replacing it.
        /// </summary>
        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Starts as an empty label, so a bar whose JSON has no label still gives the localization
        /// methods a non-null label to read.
        /// </summary>
        [JsonProperty("Label")]
        private LocalizedString _label = new LocalizedString(string.Empty);

        /// <summary>
        /// Kept non-null: the ISerializable constructor and the Enumeration setter both turn null
        /// into the null enumeration.
        /// </summary>
        [JsonProperty("Enumeration")]
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        /// <summary>
        /// A cache filled by SetParameterDescriptor or by the Descriptor getter, and cleared by the
        /// name setters.
        /// </summary>
        [NonSerialized]
        private ParameterDescriptor _descriptor;

        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <summary>Raised when a property of the bar changes.</summary>
        [field: NonSerialized]
        public event Action<Bar> BarChanged;

        /// <summary>
        /// Json.NET fills the marked fields after this runs, and _descriptor stays null until
        /// Descriptor is first read.
        /// </summary>
        [JsonConstructor]
        public Bar()
        {
        }

        /// <summary>
        /// SetParameterDescriptor must run after _toolParameterName is set, because it reads the
        /// device name from it when the parameter is computed from an expression.
        /// </summary>
        public Bar(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, string label)
        {
            _toolParameterName = toolParameterName;
            _label = new LocalizedString(label);
            SetParameterDescriptor(parameterDescriptor, descriptorProvider);
        }

        /// <summary>
        /// The keys must match those written by GetObjectData; a stored null enumeration becomes
        /// the null enumeration.
        /// </summary>
        protected Bar(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _label = info.Get<LocalizedString>("_label");
            _enumeration = info.Get<LocalizedEnumeration>("_enumeration") ?? LocalizedEnumeration.NullLocalizedEnumeration;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_label", _label);
            info.AddValue("_enumeration", _enumeration);
        }

        public ToolParameterName ToolParameterName => _toolParameterName;

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // Only this setter skips an unchanged value; the DeviceName, Label and Enumeration
            // setters record an edit and raise BarChanged even when the value is the same.
            set
            {
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // The operation is built before the assignment so that it captures the old name
                // for undo.
                var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                // Dropping the cache makes the next read of Descriptor look up the new name.
                _descriptor = null;
                SignalPropertyChanged(operation);
                BarChanged?.Invoke(this);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // There is no equality check, so every assignment records an undo step.
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                _descriptor = null;
                SignalPropertyChanged(operation);
                BarChanged?.Invoke(this);
            }
        }

        public LocalizedString Label
        {
            get { return _label; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(Label), _label, value);
                _label = value;
                SignalPropertyChanged(operation);
                BarChanged?.Invoke(this);
            }
        }

        /// <summary>The names of the values of an enumerated parameter; the null enumeration otherwise.</summary>
        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
            set
            {
                var operation = new EditOperation<LocalizedEnumeration>(this, nameof(Enumeration), _enumeration, value);
                // A null value is stored as the null enumeration, so readers of Enumeration never
                // see null.
                _enumeration = value ?? LocalizedEnumeration.NullLocalizedEnumeration;
                SignalPropertyChanged(operation);
                BarChanged?.Invoke(this);
            }
        }

        /// <summary>The parameter's descriptor, from the tool's specifications; null when they do not hold it.</summary>
        public ParameterDescriptor Descriptor
        {
            get
            {
                // When the service is missing or does not know the name, the cache stays null and
                // the lookup is repeated on every read.
                if (_descriptor == null && _toolParameterName != null)
                {
                    var maps = GetService(typeof(ToolDeviceToSidSpecificationsMaps)) as ToolDeviceToSidSpecificationsMaps;
                    _descriptor = maps?.ParameterDescriptor(_toolParameterName);
                }
                return _descriptor;
            }
        }

        /// <summary>True when the tool's specifications do not hold the bar's parameter.</summary>
        public bool ParameterDoesNotExist
        {
            get
            {
                // This is false when the service is missing, so a parameter counts as absent only
                // when the maps are present and do not hold it; the cache is not used here.
                var maps = GetService(typeof(ToolDeviceToSidSpecificationsMaps)) as ToolDeviceToSidSpecificationsMaps;
                return maps != null && maps.ParameterDescriptor(_toolParameterName) == null;
            }
        }

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Both setters go through the properties, so a search-and-replace is recorded as an
            // edit and raises BarChanged.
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
            formatter.RenderBar(_toolParameterName, Label);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only the label is localized; the enumeration's names are not added here.
            indices.Add(_label.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The index is keyed on the parameter name and the default text, and it is assigned
            // through Label, so the change is undoable.
            Label = new LocalizedString(_label.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _label.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // This keeps the default text and drops the index.
            Label = new LocalizedString(_label.DefaultText);
        }

        #endregion

        /// <summary>
        /// The enumeration comes from the parameter, or from the parameter it is computed from
        /// when the provider holds that one.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            _descriptor = parameterDescriptor;
            // A null descriptor is still cached, and the enumeration is left as it is.
            if (parameterDescriptor == null)
            {
                return;
            }
            var enumerationSource = parameterDescriptor;
            var expressionDescriptor = parameterDescriptor.ExpressionDescriptor;
            if (expressionDescriptor != null && descriptorProvider != null)
            {
                // For a computed parameter, its source is looked up by the expression's parameter
                // name on the bar's own device; if the provider does not hold it, the bar's own
                // descriptor is used.
                enumerationSource = descriptorProvider.ParameterDescriptor(new ToolParameterName(_toolParameterName.DeviceName, expressionDescriptor.ParameterName)) ?? parameterDescriptor;
            }
            _enumeration = LocalizedEnumeration.Get(_enumeration, enumerationSource);
        }
    }
}
