/*
 * Describes one LED row of a tool layout: the device parameter it shows, its label, bounds, on and
 * off colors, reverse logic and update settings. Property setters build an EditOperation holding
 * the old and new value, then change the field and pass the operation to SignalPropertyChanged. A
 * SidHelpInformationDescriptor child node carries the parameter's help text and is found again
 * through HelpInformation. Instances are read from binary streams of many document versions, with
 * a fallback for each field, or from JSON through the opt-in properties. Specify hands the
 * settings to a graph renderer, and Export writes the bound parameter's current value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LedViewDescriptor : Node, IControlDescriptor
    {
        [JsonProperty(PropertyName = "Identifier")]
        private LocalizedString _identifier;

        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;
        
        [JsonProperty(PropertyName = "ReverseLogic")]
        private bool _reverseLogic = false;

        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 0, 0);

        [JsonProperty(PropertyName = "UpdateContinuously")]
        private bool _updateContinuously  = true;

        [JsonProperty(PropertyName = "IdentifierPosition")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Right;

        [JsonProperty(PropertyName = "TrueColor")]
        private SerializableColor _trueColor = new SerializableColor(SerializableColor.KnownColor.Red);

        /// <summary>
        /// These are the same values the legacy Red case uses below, so a new LED starts with the
        /// red pair.
        /// </summary>
        [JsonProperty(PropertyName = "FalseColor")]
        private SerializableColor _falseColor = new SerializableColor(255, 25, 0, 0);

        [JsonProperty(PropertyName = "UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.BackgroundHumanInLoop;

        /// <summary>
        /// Neither JSON nor GetObjectData writes this field, so a highlight never survives
        /// serialization.
        /// </summary>
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// The identifier and parameter name are copied through their constructors. The help child
        /// is built from the source's HelpInformation instead of sharing the source's child node.
        /// </summary>
        private LedViewDescriptor(LedViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _identifier = new LocalizedString(descriptor._identifier);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _updatePriority = descriptor._updatePriority;
            _reverseLogic = descriptor._reverseLogic;
            _trueColor = descriptor._trueColor;
            _falseColor = descriptor._falseColor;
            _identifierPosition = descriptor._identifierPosition;
            AddChild(new SidHelpInformationDescriptor(descriptor.HelpInformation, _toolParameterName));
        }

        /// <summary>
        /// SetParameterDescriptor here only adds a help child when none exists yet.
        /// </summary>
        public LedViewDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            _identifier = identifier;
            SetParameterDescriptor(parameterDescriptor);
        }

        [JsonConstructor]
        public LedViewDescriptor()
        {
        }

        protected LedViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ToolKitDocumentSerializationContext toolkitContext = context.Context as ToolKitDocumentSerializationContext;
            // "_paramName" holds either a ToolParameterName or a bare ParameterName. A bare name
            // is wrapped with a null device name.
            if (info.CanGetValue("_paramName", typeof (ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, info.Get<Obtanix.Sid.Descriptors.ParameterName>("_paramName"));
            }

            _updateContinuously = info.GetBoolean("_updateContinuously");

            // When the key is absent, the field keeps its default, BackgroundHumanInLoop.
            if (info.CanGetValue("_updatePriority", typeof (Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }
            // Every version check treats a missing toolkit context as the newest format. Before
            // version 68, bounds under the same key are converted from the Windows layout by
            // LegacyUIDeserializer.
            if (toolkitContext == null || toolkitContext.Version >= 68)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                _bounds = toolkitContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            }
            // Up to version 30 the label was a plain string under "Identifier". From 31 on, it is
            // a LocalizedString under "_identifier".
            if ( toolkitContext == null || toolkitContext.Version > 30 )
            {
                _identifier = info.Get<LocalizedString>("_identifier");
            }
            else
            {
                _identifier = new LocalizedString(info.GetString("Identifier"));
            }
            // Before version 24 nothing is read and reverse logic stays false. This goes through
            // the property setter, so an EditOperation is built and signalled during
            // deserialization, unlike the other fields.
            if (toolkitContext == null || toolkitContext.Version >= 24)
            {
                ReverseLogic = info.GetBoolean("_reverseLogic");
            }

            // Versions 44 and up store SerializableColor. Versions 30 to 43 store Windows colors
            // converted by LegacyUIDeserializer. Older documents only name an LedColor, mapped
            // below. Version 30 therefore reads its label as a plain string but its colors as
            // Windows colors.
            if ( toolkitContext == null || toolkitContext.Version >= 44 )
            {
                _trueColor = info.Get<SerializableColor>("_trueColor");
                _falseColor = info.Get<SerializableColor>("_falseColor");
            }
            else if ( toolkitContext != null && toolkitContext.Version >= 30 )
            {
                _trueColor = toolkitContext.LegacyUIDeserializer.DeserializeWindowsColor(info, "_trueColor");
                _falseColor = toolkitContext.LegacyUIDeserializer.DeserializeWindowsColor(info, "_falseColor");
            }
            else
            {
                // Each legacy enum value maps to a bright known color for true and a dim color for
                // false. All three LedColor members are covered.
                switch (info.Get<LedColor>("_ledColor"))
                {
                    case LedColor.Green:
                        _trueColor = new SerializableColor(SerializableColor.KnownColor.LimeGreen);
                        _falseColor = new SerializableColor(255, 0, 25, 0);
                        break;
                    case LedColor.Red:
                        _trueColor = new SerializableColor(SerializableColor.KnownColor.Red);
                        _falseColor = new SerializableColor(255, 25, 0, 0);
                        break;
                    case LedColor.Yellow:
                        _trueColor = new SerializableColor(SerializableColor.KnownColor.Yellow);
                        _falseColor = new SerializableColor(255, 25, 25, 0);
                        break;
                }
            }

            // When the key is absent, the label position keeps its default, Right.
            if (info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition)))
            {
                _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
            }

            // This comes last because it needs _toolParameterName, which is read above.
            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }

        /// <summary>
        /// The newest layout is always written: a full ToolParameterName, SerializableBounds and
        /// SerializableColor values, and "_identifier". A reader with version 68 or higher, or with
        /// no context, therefore takes the current branches.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("_trueColor", _trueColor);
            info.AddValue("_falseColor", _falseColor);
            info.AddValue("_identifierPosition", _identifierPosition);
            info.AddValue("_updatePriority", _updatePriority);
        }

        /// <summary>
        /// In this class the enum is read only for documents older than version 30.
        /// </summary>
        public enum LedColor
        {
            Red, Yellow, Green
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // For JSON, the parameterless constructor runs and the fields come from the
            // JsonProperty members, so the help child is added here. Binary reads add it at the
            // end of the serialization constructor instead.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName, false);
            }
        }

        public string DefaultPropertyName => "Identifier";
        
        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // The operation is built before the assignment so it captures the old value.
                EditOperation<LocalizedString> op = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);

                _identifier = value;
                SignalPropertyChanged(op);
            }
        }
        
        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The new bounds combine the incoming location with the current Size. _bounds
                // itself is then changed in place.
                EditBoundsOperation op = new EditBoundsOperation(this, "Location", _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                // This mirrors Location: the new bounds pair the current Location with the
                // incoming size.
                EditBoundsOperation op = new EditBoundsOperation(this, "Size", _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(op);
            }
        }
        
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name does nothing. Otherwise the name is checked against the
                // ToolDeviceToSidSpecificationsMaps service, using the current device. An unknown
                // name throws ArgumentException before any field changes.
                if ( _toolParameterName.ParameterName.Equals(value) )
                    return;
                ToolParameterName newToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value);
                ParameterDescriptor paramDesc = ((ToolDeviceToSidSpecificationsMaps) GetService(typeof (ToolDeviceToSidSpecificationsMaps))).ParameterDescriptor(newToolParameterName);
                
                if ( paramDesc == null )
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                
                SetParameterDescriptor(paramDesc);
                EditOperation<ParameterName> op = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                // The existing ToolParameterName is changed in place rather than replaced.
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(op);
            }
        }
        
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, the device name is neither checked against the
                // specification nor skipped when unchanged.
                EditOperation<DeviceName> op = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);

                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(op);
            }
        }

        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set
            {
                EditOperation<bool> op = new EditOperation<bool>(this, "ReverseLogic", _reverseLogic, value);

                _reverseLogic = value;
                SignalPropertyChanged(op);
            }
        }
        
        public SerializableColor TrueColor
        {
            get { return _trueColor; }
            set
            {
                EditOperation<SerializableColor> op = new EditOperation<SerializableColor>(this, "TrueColor", _trueColor, value);

                _trueColor = value;
                SignalPropertyChanged(op);
            }
        }
        
        public SerializableColor FalseColor
        {
            get { return _falseColor; }
            set
            {
                EditOperation<SerializableColor> op = new EditOperation<SerializableColor>(this, "FalseColor", _falseColor, value);

                _falseColor = value;
                SignalPropertyChanged(op);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                EditOperation<bool> op = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);

                _updateContinuously = value;
                SignalPropertyChanged(op);
            }
        }

        public Priority UpdatePriority
        {
            get { return _updatePriority; }
            set
            {
                EditOperation<Priority> op = new EditOperation<Priority>(this, "UpdatePriority", _updatePriority, value);

                _updatePriority = value;
                SignalPropertyChanged(op);
            }
        }

        public SidHelpInformationDescriptor HelpInformation
        {
            // Returns null when no child of that type exists. The help entries in
            // GetSearchableProperties depend on this not being null.
            get { return Children.FirstOrDefault(child => child is SidHelpInformationDescriptor) as SidHelpInformationDescriptor; }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get => _identifierPosition; 
            set
            {
                EditOperation<ToolControlViewModelBase.IdentifierPosition> op = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
                _identifierPosition = value;
                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        /// Only parameters with a boolean data type descriptor are offered for binding to an LED.
        /// </summary>
        [Browsable(false)]
        public Func<Obtanix.Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
            => CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                typeof(BooleanDescriptor));

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // Missing or read-restricted parameters are skipped silently.
            IBasicParameter param = paramDoc.Parameter(_toolParameterName.ParameterName);
            if ( param != null && !param.IsReadRestricted )
            {
                // The hierarchical name is cloned so the caller's name is not changed. For
                // example, "Tool" with identifier "Power" renders as "Tool" with subordinate
                // "Power". Without an identifier, the parameter's display name is used.
                ParameterName paramName = hierarchicalName.Clone();
                if ( !LocalizedString.IsNullOrEmpty(Identifier) )
                {
                    paramName.AddSubordinate(Identifier.ToString());
                }
                else
                {
                    paramName.AddSubordinate(_toolParameterName.ParameterName.DisplayName);
                }
                formatter.RenderBasicParameter(paramName, param.ValueAsString(null, cultureInfo));
            }
        }

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            // When the new specification has no descriptor for this parameter, the descriptor is
            // left unchanged.
            ParameterDescriptor paramDesc = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);
            if (paramDesc != null)
            {
                SetParameterDescriptor(paramDesc);
            }
        }

        private void SetParameterDescriptor(ParameterDescriptor paramDescriptor)
        {
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName));
            }
        }

        public string ImageResourceKey => "LEDTreeXAML";

        public string DisplayName => GetDisplayName( Identifier.ToString(), ParameterName.DisplayName );

        /// <summary>
        /// Four entries are returned. Their setters go through the properties, so
        /// search-and-replace on Identifier or ParameterName is recorded as an edit, and a replaced
        /// parameter name must still exist or the setter throws.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
            => new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, "Identifier", () => Identifier, value => Identifier = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new ParameterNameSearchableProperty(this, "ParameterName", () => ParameterName, value => ParameterName = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
                new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help)
            };

        public override SearchableProperty HighlightedProperty
        {
            get => _highlightedProperty;
            set
            {
                _highlightedProperty = value;
                // Only the property name is signalled, with no EditOperation.
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Identifier.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The index comes from the parameter name path and the default text. Assigning through
            // Identifier records the change as an edit.
            Identifier = new LocalizedString(_identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the localization index, again through the recorded
            // Identifier setter.
            Identifier = new LocalizedString(_identifier.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // IsShared comes from the Node base class and is passed along with this row's own
            // settings.
            formatter.RenderLedRow(_toolParameterName, Identifier, ReverseLogic, TrueColor, FalseColor, UpdateContinuously, UpdatePriority, Location, Size, IsShared);
        }
    }
}
