/*
 * Logs one device parameter's readings into a shared DataLogBuffer as time-stamped double samples.
 * SetDataLogBuffer registers the parameter name and a listener with the buffer, and that listener
 * re-raises the buffer's notifications as ValueLogged. ParametersAvailable looks the parameter up,
 * clones it and then calls SecurityLevelChanged, which either subscribes to updates and joins the
 * low-priority polling group, or unsubscribes and logs a lockout. Each update is converted to a
 * number and stored. ParametersUnavailable and Deactivate tear this down and write a NaN sample.
 * ValueUpdated and ParametersUnavailable write to the buffer, so SetDataLogBuffer has to be called
 * before the parameter becomes available.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// With opt-in serialization, Json.NET only writes the fields marked JsonProperty, so the live
    /// parameter, the state and the buffer are rebuilt at runtime rather than persisted.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ParameterValueLog : Node, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ISerializable, ISpecificationChangeListener,
        IParameterAssociate, IDeviceAssociate, ICompatibleTypesFilterProvider, IUnitsProvider
    {
        #region ParameterValueLogState enum

        /// <summary>
        /// Disabled is the initial state and the state after ParametersUnavailable. Error means the
        /// parameter is missing, hidden or not numeric/boolean. NotAuthorized means it is
        /// read-restricted. Enabled means values are being polled.
        /// </summary>
        public enum ParameterValueLogState
        {
            Enabled,
            Disabled,
            Error,
            NotAuthorized
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// This clone is non-null only from a successful ParametersAvailable until
        /// ParametersUnavailable or an error, and every reader checks it first.
        /// </summary>
        private IBasicParameter _parameter;

        /// <summary>
        /// Until a constructor replaces it, the name has a null device and the null parameter name.
        /// </summary>
        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName = new ToolParameterName(null,ParameterName.NullParameterName);

        [JsonProperty(PropertyName = "Descriptor")]
        private ParameterDescriptor _descriptor = null;

        [JsonProperty(PropertyName = "Units")]
        private LocalizedString _units = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "Label")]
        private LocalizedString _label = null; 

        /// <summary>
        /// Translates raw value strings for display, and SetEnumeration rebuilds it whenever the
        /// descriptor changes.
        /// </summary>
        [JsonProperty(PropertyName = "Enumeration")]
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        /// <summary>
        /// Not serialized, so every instance, including a deserialized one, starts Disabled.
        /// </summary>
        private ParameterValueLogState _currentState = ParameterValueLogState.Disabled;

        /// <summary>
        /// Set by SetDataLogBuffer, this buffer stores samples keyed by _toolParameterName.
        /// </summary>
        private DataLogBuffer _dataLogBuffer;

        #endregion

        #region Constructors

        public ParameterValueLog(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {
            _toolParameterName = toolParameterName;
            _label = label;
            _units = units;
            _descriptor = paramDescriptor;
            _enumeration = enumeration;
        }
        
        /// <summary>
        /// Units, descriptor and enumeration keep their field defaults: empty units, no descriptor
        /// and the null enumeration.
        /// </summary>
        protected ParameterValueLog(ToolParameterName toolParameterName, LocalizedString label)
        {
            _toolParameterName = toolParameterName;
            _label = label;
        }

        /// <summary>
        /// Label and units are rebuilt through LocalizedString's constructor, and the other fields
        /// are assigned from the source. Buffer, parameter and state are not taken over, so the
        /// copy starts Disabled with no buffer.
        /// </summary>
        public ParameterValueLog(ParameterValueLog other)
        {
            _toolParameterName = other._toolParameterName;
            _descriptor = other._descriptor;
            _label = new LocalizedString(other._label);
            _units = new LocalizedString(other._units);
            _enumeration = other._enumeration;
        }

        /// <summary>
        /// Json.NET uses this constructor, and the field initializers supply defaults for any
        /// property missing from the JSON.
        /// </summary>
        [JsonConstructor]
        public ParameterValueLog()
        {
            
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads the same keys that GetObjectData writes, including the tool parameter name, which
        /// is stored under "_parameterName".
        /// </summary>
        public ParameterValueLog(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
            base(info, context)
        {
            var serializationContext = context.Context as DocumentSerializationContext;

            _descriptor = info.Get<ParameterDescriptor>("_descriptor");
            _label = info.Get<LocalizedString>("_label");
            _units = info.Get<LocalizedString>("_units");

            if (_units == null)//Support Loading preliminary Beta version
            {
                // Falls back to the descriptor's units when it has them, and otherwise to empty
                // text.
                _units = new LocalizedString(_descriptor == null || _descriptor.Units == null ? string.Empty : _descriptor.Units);
            }
            _toolParameterName = info.Get<ToolParameterName>("_parameterName");



            // When there is no document context the enumeration is always read. A document context
            // reporting a version below 36 skips the key and uses the null enumeration.
            if (serializationContext == null || serializationContext.Version >= 36)
                _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            else
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        }

        /// <summary>
        /// Key names here must match the deserialization constructor exactly, or the values will
        /// not round-trip.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_label", _label);
            info.AddValue("_units", _units);
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_enumeration", _enumeration);
        }

        #endregion

        #region Public Properties

        public virtual event Action<ParameterValueSample> ValueLogged;

        public virtual event Action<ParameterValueLogState> StateChanged;
        public virtual ParameterValueLogState State { get { return _currentState; } }

        public ParameterDescriptor ParameterDescriptor
        { 
            get { return _descriptor; }
        }

        /// <summary>
        /// Enumerated integers report typeof(Enum), and other types report their primitive type.
        /// With no descriptor the null-conditional chain yields null.
        /// </summary>
        public virtual Type ValueDataType
        {
            get
            {
                return ParameterDescriptor?.DataTypeDescriptor is EnumeratedIntegerDescriptor
                    ? typeof(Enum)
                    : ParameterDescriptor?.DataTypeDescriptor.PrimitiveType;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The listener is detached from the old buffer first, so swapping buffers does not leave
        /// the old one raising ValueLogged through this log.
        /// </summary>
        public virtual void SetDataLogBuffer(DataLogBuffer buffer)
        {
            if (_dataLogBuffer != null)
            {
                _dataLogBuffer.RemoveValueLoggedListener(_toolParameterName, SignalValueLogged);
            }

            _dataLogBuffer = buffer;

            //if this log isn't yet initialized, the ParameterDescriptor could be null.
            _dataLogBuffer.Add(_toolParameterName, ParameterDescriptor);
            _dataLogBuffer.AddValueLoggedListener(_toolParameterName, SignalValueLogged);
        }

        /// <summary>
        /// Relays the buffer's sample unchanged to subscribers of ValueLogged.
        /// </summary>
        private void SignalValueLogged(ParameterValueSample sample)
        {
            ValueLogged?.Invoke(sample);
        }

        /// <summary>
        /// Polling stops and the NaN sample is written before the log leaves the registry.
        /// </summary>
        public virtual void Deactivate(IParameterPollingGroupProvider pollingGroupProvider, ParameterDocumentUserRegistry parameterDocumentUserRegistry)
        {
            ParametersUnavailable(pollingGroupProvider);
            Unregister(parameterDocumentUserRegistry);
        }

        /// <summary>
        /// Returns empty text when there is no parameter or no value. Otherwise it formats the
        /// value with the given number format and current culture, then maps it through the
        /// enumeration.
        /// </summary>
        public string GetCurrentValue(NumberFormat numberFormat)
        {
            if (_parameter == null || !_parameter.IsValued)
                return string.Empty;

            return _enumeration.GetDisplayString(_parameter.ValueAsString(numberFormat.ToString(), CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Unlike GetCurrentValue, this uses the parameter's raw text, with no number format
        /// applied.
        /// </summary>
        public string CurrentValueAsString
        {
            get
            {
                if (_parameter == null || !_parameter.IsValued)
                    return string.Empty;

                return _enumeration.GetDisplayString(_parameter.TextValue.AsString());
            }
        }

        #endregion

        #region IValueLogConfiguration Members

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // The parameter is fixed once constructed, so any assignment throws.
            set { throw new NotSupportedException("A plot cannot be changed to work with a different parameter."); }
        }

        /// <summary>
        /// Changes the device inside the existing name object in place and raises a plain
        /// "DeviceName" notification, not an undoable edit.
        /// </summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                if (_toolParameterName != null && _toolParameterName.Equals(value)) return;
            
                _toolParameterName.DeviceName = value; 
                SignalPropertyChanged("DeviceName");
            }
        }

        public LocalizedString Label
        {
            get { return _label; }
            set
            {
                if (_label == value)
                    return;

                // The old value is captured before assignment so the edit operation holds both the
                // previous and the new label.
                var operation = new EditOperation<LocalizedString>(this, "Label", _label, value);
                _label = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString Units
        {
            get { return _units; }
            set
            {
                // When the descriptor defines units, the value must match them. For example, with
                // descriptor units "V", setting "mV" throws and "V" passes. A null value skips
                // this check.
                if(_descriptor != null && _descriptor.Units != null && value != null && !value.DefaultText.Equals(_descriptor.Units))
                    //If a Parameter has sid units, you cannot change it
                    throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", _descriptor.Name.DisplayName));

                // The static Equals treats two nulls as equal and does not throw when _units is
                // null.
                if (Equals(_units, value)) return;
                var operation = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(operation);
            }
        }

        public virtual LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
        }
        #endregion

        #region ICompatibleTypesFilterProvider Members

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Accepts the same numeric and boolean data types that ParameterIsCompatible checks at
            // runtime.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(new[] { typeof(INumericDescriptor), typeof(BooleanDescriptor) }); }
        }

        #endregion

        #region IParameterDocumentUser Members

        /// <summary>
        /// Only the parameter name is used for the lookup. Subscriptions and polling go on the
        /// clone, and SecurityLevelChanged then chooses between Enabled and NotAuthorized.
        /// </summary>
        public virtual void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
        {
            IBasicParameter parameter = paramDocument.Parameter(_toolParameterName.ParameterName);

            if (parameter == null || parameter.IsHidden || !ParameterIsCompatible(parameter))
            {
                SetInErrorState();
                return;
            }

            _parameter = parameter.Clone();

            // Respond to potential security level change now that _parameter has value.
            SecurityLevelChanged(pollingGroupProvider);
        }

        /// <summary>
        /// The state becomes Disabled even when no parameter was held. A NaN sample stamped with
        /// the current time is stored only when one was.
        /// </summary>
        public virtual void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            SetState(ParameterValueLogState.Disabled);

            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.Low), this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;

                var sample = new ParameterValueSample(PreciseClock.Now, Double.NaN);
                _dataLogBuffer.StoreValue(_toolParameterName, sample);
            }
        }

        /// <summary>
        /// Does nothing without a parameter. Otherwise the read restriction decides whether the log
        /// stops updates and records a SecurityLockout event, or resumes polling.
        /// </summary>
        public virtual void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            if (_parameter == null)
                return;

            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.Low), this);
                SetState(ParameterValueLogState.NotAuthorized);

                _dataLogBuffer.LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SecurityLockout, DateTime.Now));
            }
            else
            {
                SetState(ParameterValueLogState.Enabled);
                // Any earlier subscription is removed first, so repeated calls keep a single handler.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                // Polling-group membership uses the same remove-then-add pattern, so this log is
                // never added twice.
                _parameter.RemoveFromPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.Low), this);
                _parameter.AddToPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.Low), this);
            }
        }

        #endregion

        #region Registration

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        /// <summary>
        /// Only numeric and boolean data types can be turned into plotted numbers by ValueUpdated.
        /// </summary>
        protected bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            IDataTypeDescriptor descriptor = parameter.Descriptor.DataTypeDescriptor;
            return descriptor is INumericDescriptor || descriptor is BooleanDescriptor;
        }

        /// <summary>
        /// Clearing _parameter makes ValueUpdated and the current-value getters return early or
        /// empty.
        /// </summary>
        private void SetInErrorState()
        {
            _parameter = null;
            SetState(ParameterValueLogState.Error);
        }

        [Browsable(false)]
        public ToolParameterName ToolParameterName { get { return _toolParameterName; } }

        /// <summary>
        /// The argument is ignored and the cloned parameter is read instead. An unvalued parameter
        /// yields NaN.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null) return;

            var value = float.NaN;

            if (_parameter.IsValued)
            {
                if (_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    // A boolean true logs 1.0 and false logs 0.0.
                    value = (_parameter.TextValue.AsBoolean() ? 1.0f : 0.0f);
                }
                else if (_parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)_parameter.Descriptor.DataTypeDescriptor).Enumeration.IsAnalog)
                {
                    try
                    {
                        // Non-analog enumerations are mapped to their numeric value, while analog
                        // ones fall through to the numeric branch. If GetValue throws, the sample
                        // keeps NaN.
                        value = (float)((EnumeratedIntegerDescriptor)_parameter.Descriptor.DataTypeDescriptor).Enumeration.GetValue(_parameter.TextValue);
                    }
                    catch
                    {
                        
                    }
                }
                else if (_parameter.TextValue.IsNumeric)
                {
                    value = _parameter.TextValue.AsFloat();
                }
            }

            // The sample is stamped with the parameter's own update time, not the time it is
            // stored.
            var valueSample = new ParameterValueSample(_parameter.ValueUpdatedTime, value);
            _dataLogBuffer.StoreValue(_toolParameterName, valueSample);

        }

        /// <summary>
        /// StateChanged fires on every call, even when the state does not change.
        /// </summary>
        private void SetState(ParameterValueLogState newState)
        {
            _currentState = newState;
            StateChanged?.Invoke(_currentState);
        }

        /// <summary>
        /// When the descriptor has an expression descriptor whose parameter exists in the SID
        /// document, that parameter's descriptor supplies the enumeration. Otherwise the log's own
        /// descriptor does.
        /// </summary>
        private void SetEnumeration(ISidDocument sidDocument)
        {
            ParameterDescriptor paramDescriptor = _descriptor;
            var exprDescriptor = _descriptor?.ExpressionDescriptor;
            if (exprDescriptor != null && sidDocument.ParameterDescriptors.Contains(exprDescriptor.ParameterName))
            {
                paramDescriptor = (ParameterDescriptor)sidDocument.ParameterDescriptors[exprDescriptor.ParameterName];
            }

            _enumeration = LocalizedEnumeration.Get(_enumeration, paramDescriptor);
        }

        public override string ToString()
        {
            return _toolParameterName.ParameterName.DisplayName;
        }

        /// <summary>
        /// With no map for the device, nothing changes. The descriptor and enumeration are replaced
        /// only when a non-null descriptor that differs from the current one is found. Label and
        /// units are left untouched.
        /// </summary>
        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            ToolDeviceToSidSpecificationsMap toolDeviceSidSpecification = toolDeviceToSidSpecificationsMaps[_toolParameterName.DeviceName];
            if (toolDeviceSidSpecification == null)
            {
                return;
            }
            ParameterDescriptor paramDescriptor = toolDeviceSidSpecification.DefaultSidDescriptionToSidDocumentMap
                .ParameterDescriptor(_toolParameterName);

            if (paramDescriptor != null && !paramDescriptor.Equals(_descriptor))
            {
                _descriptor = paramDescriptor;
                SetEnumeration(toolDeviceSidSpecification.DefaultSidDescriptionToSidDocumentMap.SidDocument);
            }
        }

        public override void Specify(IGraphRenderer formatter)
        {
        }
    }
}
