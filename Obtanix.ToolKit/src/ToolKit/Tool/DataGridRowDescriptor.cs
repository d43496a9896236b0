/*
 * Base for data grid rows bound to one device parameter. It holds the row's identifier, units,
 * description, group, read-only flag and tool parameter name, and saves them through both JSON
 * opt-in fields and ISerializable. Binding a parameter descriptor copies units, read-only state
 * and default value from the SID and ensures a SidHelpInformationDescriptor child exists; this
 * happens at construction, on a ParameterName change, and when the specification changes. Most
 * setters wrap the change in an EditOperation before signalling it, and units supplied by the SID
 * are locked against edits that change their default text. Subclasses choose the descriptor
 * lookup, the image key and how the row is rendered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DataGridRowDescriptor : Node, ISpecificationChangeListener
    {
        [JsonProperty(PropertyName = "Identifier")] 
        private LocalizedString _identifier;
        [JsonProperty(PropertyName = "Units")] 
        private LocalizedString _units = new LocalizedString(string.Empty);
        [JsonProperty(PropertyName = "ToolParameterName")]
        protected ToolParameterName _toolParameterName;
        [JsonProperty(PropertyName = "Description")]
        private LocalizedString _description;
        /// <summary>
        /// _highlightedProperty and _defaultValue carry no JsonProperty and are not written by
        /// GetObjectData, so they exist only at runtime; the default value is refilled whenever a
        /// descriptor is bound.
        /// </summary>
        private SearchableProperty _highlightedProperty;
        private TextValue _defaultValue;
        [JsonProperty(PropertyName = "IsUnitsSetBySid")] 
        private bool _isUnitsSetBySid;
        [JsonProperty(PropertyName = "IsReadOnly")]
        private bool _isReadOnly;
        [JsonProperty(PropertyName = "GroupName")]
        private LocalizedString _groupName = new LocalizedString("");

        public delegate SerializableColor FindCurrentColorDelegate(float value);

        /// <summary>
        /// This constructor is intended to be used to create a data grid row
        /// descriptor that is to be added as a child to a data grid
        /// descriptor.
        /// </summary>
        public DataGridRowDescriptor(ToolParameterName toolParameterName,
                                     string label,
                                     IParameterDescriptor parameterDescriptor,
                                     IDescriptorProvider descrPrvdr,
                                     Action endEditValueDelegate)
        {
            _toolParameterName = toolParameterName;
            _identifier = new LocalizedString(label);
            _description = new LocalizedString("");
            EndEditCompositeValueDelegate = endEditValueDelegate;
            // This is a virtual call: a subclass override runs here, before the subclass
            // constructor body.
            SetParameterDescriptor(parameterDescriptor, descrPrvdr);
        }

        public DataGridRowDescriptor(DataGridRowDescriptor other) 
        {
            // The name and text values are copied into new instances. The highlighted property and
            // the end-edit delegate are taken over as they are, and the default value is not
            // copied.
            _toolParameterName = new ToolParameterName(other.ToolParameterName);
            _identifier = new LocalizedString(other.Identifier);
            _description = new LocalizedString(other.Description);
            _groupName = new LocalizedString(other.GroupName);
            _isReadOnly = other._isReadOnly;
            _isUnitsSetBySid = other._isUnitsSetBySid;
            _highlightedProperty = other._highlightedProperty;
            _units = new LocalizedString(other.Units); 
            EndEditCompositeValueDelegate = other.EndEditCompositeValueDelegate;
            UpdateContinuously = other.UpdateContinuously;

            // The copy binds no descriptor, so if no help child exists, one is added here with the
            // SID description enabled.
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(other.ToolParameterName) { UseSidDescription = true});
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Clears the delegate after base disposal so the disposed row no longer holds the
            // callback.
            EndEditCompositeValueDelegate = null;
        }

        [JsonConstructor]
        public DataGridRowDescriptor() 
        {
        }

        protected DataGridRowDescriptor(SerializationInfo info, StreamingContext context) : base(info,context)
        {
            // Identifier goes through its setter, unlike the other fields. The keys match those
            // written by GetObjectData.
            Identifier = info.Get<LocalizedString>("_identifier");
            _units = info.Get<LocalizedString>("_units");
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _description = info.Get<LocalizedString>("_description");
            _isUnitsSetBySid = info.GetBoolean("_isUnitsSetBySid");
            _isReadOnly = info.GetBoolean("_isReadOnly");
            _groupName = info.Get<LocalizedString>("_groupName");
            // The ISerializable path adds help information here without the SID description; the
            // JSON path does the same in Deserialized.
            AddSidHelpInformationDescriptor(_toolParameterName, useSidDescription: false);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // Limited to JSON because the ISerializable constructor has already added the help
            // information on the other path.
            if (context.UsingJsonSerialization())
            {
               AddSidHelpInformationDescriptor(_toolParameterName, useSidDescription: false);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_units", _units);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_description", _description);
            info.AddValue("_isUnitsSetBySid", _isUnitsSetBySid);
            info.AddValue("_isReadOnly", _isReadOnly);
            info.AddValue("_groupName", _groupName);
        }

        public string DefaultPropertyName { get { return "Identifier"; } }

        public Action EndEditCompositeValueDelegate { get; private set; }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // Only the identical object is skipped; an equal but distinct string is still
                // recorded as an edit.
                if (ReferenceEquals(_identifier,value))
                {
                    return;
                }
                var editOperation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }
                // Passes the virtual lookup, so a subclass's GetParameterDescriptor decides how
                // the new name is resolved.
                SetParameterName(value, GetParameterDescriptor);
            }
        }

        public TextValue DefaultValue
        {
            get { return _defaultValue; }
            private set
            {
                _defaultValue = value;
                SignalPropertyChanged("DefaultValue");
            }
        }

        protected void SetParameterName(ParameterName parameterName,
                                        Func<ParameterName, ToolDeviceToSidSpecificationsMaps, IParameterDescriptor> getParameterDescriptor)
        {
            // The maps come from the node's services and are used both to resolve the name and to
            // bind the descriptor.
            var toolDeviceToSidSpecificationsMap = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            var parameterDescriptor = getParameterDescriptor(parameterName, toolDeviceToSidSpecificationsMap);
            if (parameterDescriptor == null)
            {
                // Thrown before anything changes, so an unknown name leaves the row as it was.
                throw new ArgumentException("Invalid parameter name");
            }
            // The descriptor is bound before the name changes, so units, read-only state and
            // default value are already updated when the name change is signalled.
            SetParameterDescriptor(parameterDescriptor, toolDeviceToSidSpecificationsMap);

            var editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, parameterName);
            // Mutates the held ToolParameterName in place. ParameterName is then signalled with
            // its old and new values, and ToolParameterName by name only.
            _toolParameterName.ParameterName = parameterName;
            SignalPropertyChanged(editOperation);
            SignalPropertyChanged("ToolParameterName");
        }

        protected virtual IParameterDescriptor GetParameterDescriptor(ParameterName parameterName,
                                                                      ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
        {
            // Keeps the row's current device and swaps only the parameter name.
            var paramKey = new ToolParameterName(_toolParameterName.DeviceName, parameterName);
            return toolDeviceToSidSpecificationsMaps.ParameterDescriptor(paramKey);
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // There is no equality check and no descriptor lookup: the device is changed and
                // recorded exactly as given.
                var editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString Description
        {
            get { return _description; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, "Description", _description, value);
                _description = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString GroupName
        {
            get { return _groupName; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, "GroupName", _groupName, value);
                _groupName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public virtual Priority UpdatePriority
        {
            get
            {
                // Read-only rows get monitoring priority; writable rows get edit priority.
                return ReadOnly ? Priority.MonitorParameter : Priority.EditParameter;
            }
        }

       internal ToolParameterName ToolParameterName
        {
            get { return _toolParameterName; }
        }

        public bool UpdateContinuously { get; set; }

        public virtual bool ReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // Returning on an equal value avoids recording an empty edit when
                // SetParameterDescriptor reapplies the same state.
                if (_isReadOnly == value)
                {
                    return;
                }

                var editOperation = new EditOperation<bool>(this, "ReadOnly", _isReadOnly, value);
                _isReadOnly = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged("HighlightedProperty");
            }
        }

        public bool CanChangeUnits { get { return !_isUnitsSetBySid; } }

        public LocalizedString Units
        {
            get { return _units; }
            set
            {
                // An equal value is ignored. _units starts as an empty LocalizedString rather than
                // null.
                if (_units.Equals(value))
                {
                    return;
                }

                if (!CanChangeUnits)
                {
                    // With SID units, only a value with the same default text passes. For example,
                    // if the SID gives "mm", a LocalizedString whose DefaultText is "mm" with
                    // other translations is accepted, while "in" throws.
                    if (!Equals(value?.DefaultText, _units?.DefaultText))
                    {
                        throw new ArgumentException(string.Format(
                            "The units for {0} are assigned in the SID and cannot be changed.", ToolParameterName));
                    }
                }

                var editOperation = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public SidHelpInformationDescriptor HelpInformation
        {
            // Returns the first SidHelpInformationDescriptor child, or null when there is none.
            get { return (SidHelpInformationDescriptor) Children.FirstOrDefault(child => child is SidHelpInformationDescriptor); }
        }

        public virtual string ImageResourceKey
        {
            get { return "DataGridTreeXAML"; }
        }

        public override System.Collections.Generic.IEnumerable<SearchableProperty> GetSearchableProperties(System.Collections.Generic.Stack<IToolGraphNode> parents)
        {
            return GetSearchableProperties(ImageResourceKey, parents);
        }

        protected System.Collections.Generic.IEnumerable<SearchableProperty> GetSearchableProperties(string imageResourceKey, System.Collections.Generic.Stack<IToolGraphNode> parents)
        {
            // Each entry reads and writes through the row's properties, so edits made through
            // these entries go through the same setters, edit records and units lock. The two help
            // entries dereference HelpInformation only when they are read or written.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, "Identifier", () => Identifier, value => { Identifier = value; }, imageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, "Units", () => Units, value => {Units = value;}, imageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(this, "ParameterName", () => ParameterName, value => { ParameterName = value;}, imageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
                new LocaliazedStringSearchableProperty(this, "Description", () => Description, value => { Description = value; }, imageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Description),
                new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => { HelpInformation.Description = value; }, imageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help), 
                new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => { HelpInformation.HelpLink = value; }, imageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help) 
            };
        }

        public virtual void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
                                                 IUserMessages specificationChangedReport)
        {
            // Uses the general Descriptor lookup; if the specification has no entry for this row,
            // the current binding is kept.
            IParameterDescriptor paramDescriptor = toolDeviceToSidSpecificationsMaps.Descriptor(ToolParameterName);
            if (paramDescriptor != null)
            {
                SetParameterDescriptor(paramDescriptor, toolDeviceToSidSpecificationsMaps);
            }
        }

        /// <summary>
        /// Renders nothing here; subclasses override this to render their row.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            
        }

        protected virtual void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
          // Only a concrete ParameterDescriptor supplies units, read-only state and an initial
          // value; other descriptors go straight to the help-information step.
          var parameterDescriptor = paramDescriptor as ParameterDescriptor;
          if (parameterDescriptor != null)
          {
            var unitsSet = !string.IsNullOrEmpty(parameterDescriptor.Units);

            if (unitsSet)
            {
              // The lock is cleared first so the Units setter accepts the SID's units even when
              // they differ from the locked ones, for example when the SID changes from "mm" to
              // "in".
              _isUnitsSetBySid = false;
              Units = new LocalizedString(parameterDescriptor.Units);
            }

            // If the SID has no units, the lock is lifted and the existing units stay as they
            // were, now editable.
            _isUnitsSetBySid = unitsSet;

            if (parameterDescriptor.IsReadOnly)
            {
              ReadOnly = true;
            }
            else
            {
              ReadOnly = false;
            }

            // Taken from the SID each time a descriptor is bound, since this value is not saved.
            DefaultValue = parameterDescriptor.InitialValue;
          }

          if (HelpInformation == null)
          {
            // Notifications are suspended around the insertion so the help child is added without
            // raising children-changed notifications.
            SuspendChildrenOrParentsChangedNotificatons();
            AddChild(new SidHelpInformationDescriptor(ToolParameterName) { UseSidDescription = true});
            ResumeChildrenOrParentsChangedNotifications();
          }

        }
    }
}
