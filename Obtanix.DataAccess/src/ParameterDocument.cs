/*
 * Keeps six name-keyed caches of built parameters (basic, array, lookup table, logic manager,
 * structure, event status). Each cache is filled by looking the name up in the matching descriptor
 * table of the current session's SidDocument. The descriptor then goes to _parameterBuilder, or,
 * for bit-field, computed and structure-field descriptors, to the static ParameterBuilder helpers
 * or ComputedParameter. Basic, array, logic manager and structure parameters are registered with
 * _changeStatus; its HasChanges backs HasChanged, and SaveValues resets it after a successful
 * save. Settings are gathered by walking SidDocument.Settings through the same getters, and feed
 * both device settings objects and ParameterWriter. After Dispose the getters build nothing new,
 * while lookups by name still return objects already cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The parameters of a connected device. Each parameter is built on first request, from the
    /// session's interface description, by the protocol's parameter builder, so that its reads
    /// and writes go through the session's protocol; later requests get the same object. A name
    /// the description does not hold gives null.
    /// </summary>
    public partial class ParameterDocument : IParameterDocument
    {
        /// <summary>
        /// Exposed through LockIOConfirmationMessage and passed to confirmLockIO as the text to
        /// show.
        /// </summary>
        private const string DefaultLockIOConfirmationMessage = "The device outputs will be locked. Continue?";
        /// <summary>
        /// Passed to confirmSaveValues together with the action that starts the save.
        /// </summary>
        private const string SaveValuesConfirmationMessage = "Save the current values to the device's non-volatile memory?";

        /// <summary>
        /// Builds the session-bound parameters; bit-field and structure-field parameters that
        /// derive from others come from the static ParameterBuilder class instead.
        /// </summary>
        private readonly IParameterBuilder _parameterBuilder;
        /// <summary>
        /// When null, the document offers no settings, and GetSettingsForRead and
        /// GetSettingsForWrite throw NotSupportedException.
        /// </summary>
        private readonly CreateDeviceSettingsDelegate _createDeviceSettings;
        /// <summary>
        /// Tracks edits of every parameter passed to ListenForChanges; SaveValues calls Reset on it
        /// after a successful save, and Dispose detaches the cached parameters again.
        /// </summary>
        private readonly IChangeStatus _changeStatus;
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        /// <summary>
        /// Each cache holds at most one object per name, and an entry is added only after the
        /// builder returned non-null, so a failed build is simply tried again on the next request.
        /// </summary>
        private readonly Dictionary<ParameterName, IBasicParameter> _parameters = new Dictionary<ParameterName, IBasicParameter>();
        private readonly Dictionary<ParameterName, IArrayParameter> _arrayParameters = new Dictionary<ParameterName, IArrayParameter>();
        private readonly Dictionary<ParameterName, LookupTableParameter> _lookupTableParameters = new Dictionary<ParameterName, LookupTableParameter>();
        private readonly Dictionary<ParameterName, ILogicManagerParameter> _logicManagerParameters = new Dictionary<ParameterName, ILogicManagerParameter>();
        private readonly Dictionary<ParameterName, StructureParameter> _structureParameters = new Dictionary<ParameterName, StructureParameter>();
        private readonly Dictionary<ParameterName, IEventStatusParameter> _eventStatusParameters = new Dictionary<ParameterName, IEventStatusParameter>();
        /// <summary>
        /// May be null; SidDocument is then null, SupportsSaveValues and SupportsLockIO are false,
        /// and every descriptor lookup finds nothing.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Set once by Dispose; afterwards the getters build nothing and a second Dispose returns
        /// at once.
        /// </summary>
        private bool _isDisposed;

        public ParameterDocument(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap, ISession session, IParameterBuilder parameterBuilder,
            CreateDeviceSettingsDelegate createDeviceSettings, IChangeStatus changeStatus)
        {
            ToolDeviceToSidSpecificationsMap = toolDeviceToSpecificationsMap;
            _session = session;
            _parameterBuilder = parameterBuilder;
            _createDeviceSettings = createDeviceSettings;
            // A null change status becomes NullChangeStatus.SINGLETON, so every later call on
            // _changeStatus can go unchecked.
            _changeStatus = changeStatus ?? NullChangeStatus.SINGLETON;
        }

        /// <summary>
        /// Handlers are attached to the change status object itself, so they fire for whatever it
        /// reports, including changes of parameters registered through ListenForChanges.
        /// </summary>
        public event ChangeStatusEventHandler Changed
        {
            add { _changeStatus.StatusChanged += value; }
            remove { _changeStatus.StatusChanged -= value; }
        }

        /// <summary>The session; a new session (the same device after a rebuild) is handed to every parameter built so far.</summary>
        public ISession Session
        {
            get { return _session; }
            set
            {
                // Setting the same instance again skips the walk over all cached parameters.
                if (ReferenceEquals(_session, value))
                {
                    return;
                }
                _session = value;
                // OfType keeps only the concrete classes whose ValueCache can be reached; entries
                // built as another implementation are skipped.
                foreach (var parameter in _parameters.Values.OfType<BasicParameter>())
                {
                    parameter.ValueCache.Session = value;
                }
                foreach (var array in _arrayParameters.Values.OfType<ArrayParameter>())
                {
                    array.ValueCache.Session = value;
                }
                foreach (var logicManager in _logicManagerParameters.Values.OfType<LogicManagerParameter>())
                {
                    logicManager.ValueCache.Session = value;
                }
                // Structures are stored as the concrete type, so no filter is needed. Lookup
                // tables need no step of their own, because their arrays are the objects in
                // _arrayParameters that were switched above.
                foreach (var structure in _structureParameters.Values)
                {
                    structure.ValueCache.Session = value;
                }
            }
        }

        /// <summary>
        /// Null when there is no session, which makes every Lookup below return null.
        /// </summary>
        public ISidDocument SidDocument => _session?.SidDocument;

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }

        public ParameterWriteScheduler ParameterWriteScheduler => _parameterWriteScheduler;

        public bool HasChanged => _changeStatus.HasChanges;

        public bool SupportsSaveValues => _session != null && _session.SupportsSaveValues;

        public bool SupportsLockIO => _session != null && _session.SupportsLockIO;

        public string LockIOConfirmationMessage => DefaultLockIOConfirmationMessage;

        /// <summary>
        /// A session is compatible only if the builder accepts it and both description documents
        /// exist with an equal Specification; a session without a SidDocument never is.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            return session != null && _parameterBuilder.IsCompatibleWithSession(session)
                && session.SidDocument != null && SidDocument != null
                && session.SidDocument.Specification == SidDocument.Specification;
        }

        /// <summary>True for the tool device this document is bound to; an unnamed device matches any document.</summary>
        public bool IsAssociatedWithDevice(DeviceName deviceName)
        {
            // A missing name, an empty DefaultName or no map all count as a match, so a user
            // without a device name is served by whichever document is asked first.
            if (deviceName == null || string.IsNullOrEmpty(deviceName.DefaultName) || ToolDeviceToSidSpecificationsMap == null)
            {
                return true;
            }
            // Otherwise the name must equal the map's Name through DeviceName.Equals.
            return deviceName.Equals(ToolDeviceToSidSpecificationsMap.Name);
        }

        public IBasicParameter Parameter(ParameterName paramName)
        {
            if (paramName == null)
            {
                return null;
            }
            IBasicParameter parameter;
            // Cache first, then the parameter table of the SidDocument; the descriptor overload
            // does the actual build.
            if (_parameters.TryGetValue(paramName, out parameter))
            {
                return parameter;
            }
            // The as cast turns a table entry of another descriptor type into null instead of
            // throwing.
            var descriptor = Lookup(SidDocument?.ParameterDescriptors, paramName) as ParameterDescriptor;
            return descriptor == null ? null : Parameter(descriptor);
        }

        public IBasicParameter Parameter(ParameterDescriptor paramDesc)
        {
            // This overload checks _isDisposed before the cache, so after Dispose it returns null
            // even for names that were built earlier.
            if (paramDesc == null || _isDisposed)
            {
                return null;
            }
            IBasicParameter parameter;
            // Keyed by descriptor name, so this overload and the name overload share the same
            // entries.
            if (_parameters.TryGetValue(paramDesc.Name, out parameter))
            {
                return parameter;
            }
            // Array-typed descriptors are never built here; SearchValue relies on this null to
            // fall through to GetArrayParameter.
            if (paramDesc.DataTypeDescriptor is IArrayDescriptor)
            {
                return null;
            }
            // BuildBasicParameter may first call Parameter for a base parameter, which caches that
            // base under its own name before this entry is added.
            parameter = BuildBasicParameter(paramDesc);
            if (parameter != null)
            {
                // Added and registered for change tracking only when the build succeeded.
                _parameters.Add(paramDesc.Name, parameter);
                _changeStatus.ListenForChanges(parameter);
            }
            return parameter;
        }

        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            var function = FunctionDescriptor(functionName);
            return function == null ? null : FunctionParameter(function, paramName);
        }

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            ParameterDescriptor descriptor = null;
            // FunctionDescriptor holds a sequence that is searched linearly by name;
            // LegacyFunction1Descriptor holds a dictionary-style table that is read through
            // Lookup.
            if (functionDescriptor is FunctionDescriptor function)
            {
                descriptor = function.ParameterDescriptors.FirstOrDefault(d => d.Name.Equals(paramName));
            }
            else if (functionDescriptor is LegacyFunction1Descriptor legacyFunction)
            {
                descriptor = Lookup(legacyFunction.ParameterDescriptors, paramName) as ParameterDescriptor;
            }
            // If neither list holds the name, the function's invoke parameter is tried, so asking
            // for the invoke parameter's own name returns it.
            if (descriptor == null && functionDescriptor?.InvokeParameterDescriptor != null && functionDescriptor.InvokeParameterDescriptor.Name.Equals(paramName))
            {
                descriptor = functionDescriptor.InvokeParameterDescriptor;
            }
            // Built and cached like any other parameter, under the descriptor's name and not under
            // the function.
            return descriptor == null ? null : Parameter(descriptor);
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return Lookup(SidDocument?.FunctionDescriptors, functionName) as IFunctionDescriptor;
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            if (arrayName == null)
            {
                return null;
            }
            IArrayParameter array;
            if (_arrayParameters.TryGetValue(arrayName, out array))
            {
                return array;
            }
            // Three sources in order: the array table, the general parameter table, then the index
            // and output arrays of every lookup table. The first non-null descriptor wins even if
            // it is not an array, and the type check below then returns null.
            var descriptor = Lookup(SidDocument?.ArrayDescriptors, arrayName) as ParameterDescriptor
                ?? Lookup(SidDocument?.ParameterDescriptors, arrayName) as ParameterDescriptor
                ?? FindLookupTableArrayDescriptor(arrayName);
            if (descriptor == null || !(descriptor.DataTypeDescriptor is IArrayDescriptor))
            {
                return null;
            }
            // The private overload checks the cache again by descriptor.Name before building.
            return GetArrayParameter(descriptor);
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            if (tableName == null)
            {
                return null;
            }
            LookupTableParameter table;
            if (_lookupTableParameters.TryGetValue(tableName, out table))
            {
                return table;
            }
            var descriptor = Lookup(SidDocument?.LookupTableDescriptors, tableName) as LookupTableDescriptor;
            if (descriptor == null || _isDisposed)
            {
                return null;
            }
            // One array for each entry of IndexArrayDescriptors, then the output array last;
            // LookupTableValue receives them in this order.
            var arrays = new List<IArrayParameter>();
            foreach (ParameterDescriptor indexDescriptor in descriptor.IndexArrayDescriptors)
            {
                arrays.Add(GetArrayParameter(indexDescriptor));
            }
            arrays.Add(GetArrayParameter(descriptor.OutputArrayDescriptor));
            // If any array cannot be built, the table is not cached and a later call tries again;
            // arrays built along the way stay cached.
            if (arrays.Any(a => a == null))
            {
                return null;
            }
            // The table is not passed to ListenForChanges, while its arrays already were when they
            // were built.
            table = new LookupTableParameter(descriptor, new LookupTableValue(arrays.ToArray()));
            _lookupTableParameters.Add(tableName, table);
            return table;
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            if (name == null)
            {
                return null;
            }
            IEventStatusParameter parameter;
            if (_eventStatusParameters.TryGetValue(name, out parameter))
            {
                return parameter;
            }
            var descriptor = Lookup(SidDocument?.EventStatusDescriptors, name) as EventStatusDescriptor;
            if (descriptor == null || _isDisposed)
            {
                return null;
            }
            // Built with the session only, and not registered for change tracking.
            parameter = _parameterBuilder.EventStatusParameter(descriptor, _session);
            if (parameter != null)
            {
                _eventStatusParameters.Add(name, parameter);
            }
            return parameter;
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            if (name == null)
            {
                return null;
            }
            ILogicManagerParameter parameter;
            if (_logicManagerParameters.TryGetValue(name, out parameter))
            {
                return parameter;
            }
            var descriptor = Lookup(SidDocument?.LogicManagerDescriptors, name) as LogicManagerDescriptor;
            if (descriptor == null || _isDisposed)
            {
                return null;
            }
            // Logic managers receive this document along with the session.
            parameter = _parameterBuilder.LogicManagerParameter(descriptor, _session, this);
            if (parameter != null)
            {
                _logicManagerParameters.Add(name, parameter);
                _changeStatus.ListenForChanges(parameter);
            }
            return parameter;
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            if (name == null)
            {
                return null;
            }
            StructureParameter parameter;
            if (_structureParameters.TryGetValue(name, out parameter))
            {
                return parameter;
            }
            StructureParameterDescriptor descriptor = null;
            var descriptors = SidDocument?.StructureParameterDescriptors;
            // Structure descriptors are read with TryGetValue on a typed dictionary instead of
            // Lookup; a missing table, an unknown name or a disposed document each give null.
            if (descriptors == null || !descriptors.TryGetValue(name, out descriptor) || _isDisposed)
            {
                return null;
            }
            parameter = _parameterBuilder.StructureParameter(descriptor, _session, this);
            if (parameter != null)
            {
                _structureParameters.Add(name, parameter);
                _changeStatus.ListenForChanges(parameter);
            }
            return parameter;
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            // The bit vector is fetched and cached through Parameter, while the bit-field object
            // is created fresh on every call and never cached.
            var bitVector = Parameter(bitVectorDescriptor) as INumericParameter;
            return bitVector == null ? null : ParameterBuilder.CreateBitFieldParameter(bitDescriptor, bitVector);
        }

        public IDeviceSettings GetSettingsForRead()
        {
            // Each call builds a new settings object from the current list of settings; the read
            // and write getters do the same.
            return CreateDeviceSettings();
        }

        public IDeviceSettings GetSettingsForWrite()
        {
            return CreateDeviceSettings();
        }

        public string[] SearchValue(Regex regex, ParameterName parameterName)
        {
            // A basic parameter is tried first, and array names fall through because Parameter
            // returns null for array descriptors; the cast gives both sides of ?? the same type.
            IParameter parameter = (IParameter)Parameter(parameterName) ?? GetArrayParameter(parameterName);
            // An unknown name gives an empty array, never null.
            return parameter == null ? new string[0] : parameter.GetMatchingValues(regex);
        }

        /// <summary>Writes this device's settings to the target document (see ParameterWriter).</summary>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            // The setting list is built once here, so every setting parameter is built as a side
            // effect, and settings not buildable now are left out of the writer.
            return new ParameterWriter(SettingParameters().ToList(), targetParameterDocument, writeFinished, writeFailed);
        }

        /// <summary>
        /// Saves the values to non-volatile memory, after confirmSaveValues (when given) has
        /// confirmed it. A device that cannot save reports NotSupported.
        /// </summary>
        public void SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed,
            Action<string, string, Action> promptToEnableSaveValues, Action<string, Action> confirmSaveValues,
            Action<string> saveValuesDisabled)
        {
            // A missing or disconnected session is reported through saveFailed with fixed text.
            if (_session == null || !_session.IsConnected)
            {
                saveFailed?.Invoke("The device is not connected.");
                return;
            }
            if (!SupportsSaveValues)
            {
                saveFinished?.Invoke(SessionRequestResult.NotSupported);
                return;
            }
            // The save is wrapped so it can run at once or later, when the confirm callback
            // chooses to call it; the handle it returns is kept in _saveOperation for CancelSave.
            // If the callback never calls it, nothing is sent.
            Action save = () => _saveOperation = _session.SaveValues(result =>
            {
                // Only a successful save clears the change status, which turns HasChanged false;
                // other results leave pending changes marked.
                if (result == SessionRequestResult.Succeeded)
                {
                    _changeStatus.Reset();
                }
                saveFinished?.Invoke(result);
            }, saveFailed);
            if (confirmSaveValues != null)
            {
                confirmSaveValues(SaveValuesConfirmationMessage, save);
            }
            else
            {
                save();
            }
        }

        public void LockIO(Action<SessionRequestResult> lockIOCompleted, Action<string> lockIOFailed,
            Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO,
            Action<string> lockIODisabled)
        {
            if (_session == null || !_session.IsConnected)
            {
                lockIOFailed?.Invoke("The device is not connected.");
                return;
            }
            if (!SupportsLockIO)
            {
                lockIOCompleted?.Invoke(SessionRequestResult.NotSupported);
                return;
            }
            // Unlike SaveValues, a lock neither resets the change status nor keeps a handle.
            Action lockIO = () => _session.LockIO(lockIOCompleted, lockIOFailed);
            if (confirmLockIO != null)
            {
                confirmLockIO(LockIOConfirmationMessage, lockIO);
            }
            else
            {
                lockIO();
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            // The flag is set first, so getters called while the caches are torn down build
            // nothing new.
            _isDisposed = true;
            // Each cached parameter has its pending read and write aborted and is detached from
            // change tracking; the caches themselves keep their entries.
            foreach (var parameter in AllParameters())
            {
                parameter.AbortReadRequest();
                parameter.AbortWriteRequest();
                _changeStatus.StopListeningForChanges(parameter);
            }
        }

        public override string ToString()
        {
            return _session == null ? base.ToString() : _session.ToString();
        }

        private IBasicParameter BuildBasicParameter(ParameterDescriptor descriptor)
        {
            // The kind of parameter is chosen in this priority: bit field with a named base,
            // computed, structure field, then the session-bound builder. A bit field without
            // BitFieldBaseParameterName falls through to the later cases.
            if (descriptor.IsBitField && descriptor.BitFieldBaseParameterName != null)
            {
                // The base is built and cached first; if it cannot be built or is not numeric, the
                // result is null and nothing is cached for this name.
                var baseParameter = Parameter(descriptor.BitFieldBaseParameterName) as INumericParameter;
                return baseParameter == null ? null : ParameterBuilder.CreateBitFieldParameter(descriptor, baseParameter);
            }
            if (descriptor.IsComputed)
            {
                // The computed parameter keeps references to its base parameter and to this
                // document.
                var baseParameter = Parameter(descriptor.ComputedBaseParameterName);
                return baseParameter == null ? null : new ComputedParameter(descriptor, baseParameter, this);
            }
            if (descriptor is StructureFieldParameterDescriptor)
            {
                return ParameterBuilder.CreateStructureFieldParameter(descriptor, this) as IBasicParameter;
            }
            return _parameterBuilder.Parameter(descriptor, _session, this);
        }

        private IArrayParameter GetArrayParameter(ParameterDescriptor descriptor)
        {
            IArrayParameter array;
            // Used both by the name-based array lookup and by table building, so a table's arrays
            // are the same objects that GetArrayParameter hands out.
            if (_arrayParameters.TryGetValue(descriptor.Name, out array))
            {
                return array;
            }
            if (_isDisposed)
            {
                return null;
            }
            array = _parameterBuilder.ArrayParameter(descriptor, _session, this);
            if (array != null)
            {
                _arrayParameters.Add(descriptor.Name, array);
                _changeStatus.ListenForChanges(array);
            }
            return array;
        }

        private ParameterDescriptor FindLookupTableArrayDescriptor(ParameterName arrayName)
        {
            var tables = SidDocument?.LookupTableDescriptors;
            if (tables == null)
            {
                return null;
            }
            // A linear scan over all tables that checks the output array before the index arrays
            // of the same table; the first match wins.
            foreach (LookupTableDescriptor table in tables.Values)
            {
                if (table.OutputArrayDescriptor != null && table.OutputArrayDescriptor.Name.Equals(arrayName))
                {
                    return table.OutputArrayDescriptor;
                }
                foreach (ParameterDescriptor index in table.IndexArrayDescriptors)
                {
                    if (index.Name.Equals(arrayName))
                    {
                        return index;
                    }
                }
            }
            return null;
        }

        private IEnumerable<IParameter> AllParameters()
        {
            // ToList takes a snapshot, so the loop in Dispose is not affected by cache changes.
            return _parameters.Values.Cast<IParameter>()
                .Concat(_arrayParameters.Values)
                .Concat(_lookupTableParameters.Values)
                .Concat(_logicManagerParameters.Values)
                .Concat(_structureParameters.Values)
                .ToList();
        }

        /// <summary>Every setting of the interface description, built as a parameter.</summary>
        private IEnumerable<IParameter> SettingParameters()
        {
            // A lazy iterator: nothing is built until it is enumerated, and each enumeration walks
            // sid.Settings again and builds any parameter not yet cached.
            var sid = SidDocument;
            if (sid == null)
            {
                yield break;
            }
            foreach (var descriptor in sid.Settings)
            {
                IParameter parameter = null;
                // The specific descriptor kinds are tested before the general ParameterDescriptor
                // case; a descriptor of none of these kinds yields nothing.
                if (descriptor is LookupTableDescriptor)
                {
                    parameter = GetTableParameter(descriptor.Name);
                }
                else if (descriptor is LogicManagerDescriptor)
                {
                    parameter = GetLogicManagerParameter(descriptor.Name);
                }
                else if (descriptor is StructureParameterDescriptor)
                {
                    parameter = GetStructureParameter(descriptor.Name);
                }
                else if (descriptor is ParameterDescriptor)
                {
                    var parameterDescriptor = (ParameterDescriptor)descriptor;
                    // Array-typed descriptors go to the array cache, because Parameter returns
                    // null for them.
                    parameter = parameterDescriptor.DataTypeDescriptor is IArrayDescriptor
                        ? (IParameter)GetArrayParameter(parameterDescriptor)
                        : Parameter(parameterDescriptor);
                }
                // Settings that cannot be built are skipped without notice.
                if (parameter != null)
                {
                    yield return parameter;
                }
            }
        }

        private IDeviceSettings CreateDeviceSettings()
        {
            if (_createDeviceSettings == null)
            {
                throw new NotSupportedException("This device offers no settings.");
            }
            // Listed once, then split by interface into five tables; a parameter that implements
            // several of these types appears in each matching table.
            var settings = SettingParameters().ToList();
            return _createDeviceSettings(this,
                ToTable(settings.OfType<IBasicParameter>()),
                ToTable(settings.OfType<IArrayParameter>()),
                ToTable(settings.OfType<LookupTableParameter>()),
                ToTable(settings.OfType<ILogicManagerParameter>()),
                ToTable(settings.OfType<StructureParameter>()),
                SidDocument, _session);
        }

        /// <summary>
        /// Keyed by parameter Name, so a later parameter with the same Name overwrites an earlier
        /// one.
        /// </summary>
        private static IDictionary ToTable(IEnumerable<IParameter> parameters)
        {
            var table = new Hashtable();
            foreach (var parameter in parameters)
            {
                table[parameter.Name] = parameter;
            }
            return table;
        }

        private static object Lookup(IDictionary descriptors, ParameterName name)
        {
            // A null table or name gives null, and a missing key gives null through the
            // non-generic IDictionary indexer.
            return descriptors == null || name == null ? null : descriptors[name];
        }
    }
}
