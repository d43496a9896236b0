/*
 * Wraps a device's IParameterDocument for a buffered editing panel. Basic parameters requested by
 * name or descriptor come back as BufferedBasicParameter wrappers, made on first request and
 * cached per parameter name; the wrappers hold written values. Every other member passes straight
 * to the wrapped document. That covers function, table and array parameters, the session,
 * settings, saving and change events. HasPendingValues, Apply and Cancel go through the cached
 * wrappers. Each wrapper receives the pendingChanged callback so the owner can recompute its
 * state. Dispose only empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A device's parameter document as the controls of a buffered editing panel see it: its
    /// parameters hold the values written (BufferedBasicParameter) until the panel applies or
    /// cancels them. Functions, arrays, tables and the rest are the device document's, unbuffered.
    /// </summary>
    internal sealed class BufferedParameterDocument : IParameterDocument
    {
        private readonly IParameterDocument _document;
        private readonly Action _pendingChanged;
        /// <summary>
        /// Keyed by parameter name. Requests by name and by descriptor for the same parameter
        /// therefore share one wrapper and its held value.
        /// </summary>
        private readonly Dictionary<ParameterName, BufferedBasicParameter> _parameters = new Dictionary<ParameterName, BufferedBasicParameter>();

        public BufferedParameterDocument(IParameterDocument document, Action pendingChanged)
        {
            _document = document;
            _pendingChanged = pendingChanged;
        }

        public IParameterDocument Document => _document;

        /// <summary>
        /// False when the cache is empty: parameters never requested hold nothing.
        /// </summary>
        public bool HasPendingValues => _parameters.Values.Any(parameter => parameter.HasPendingValue);

        /// <summary>
        /// Writes the held values to the device; writeFinished is told of each write.
        /// </summary>
        public void Apply(WriteFinishedDelegate writeFinished)
        {
            // ToList fixes the set of wrappers to write before the first write starts. A wrapper
            // whose HasPendingValue changes during the loop is then neither skipped nor revisited
            // by the lazy filter.
            foreach (var parameter in _parameters.Values.Where(parameter => parameter.HasPendingValue).ToList())
            {
                parameter.Apply(writeFinished);
            }
        }

        public void Cancel()
        {
            // Every cached wrapper is told, including ones that hold nothing.
            foreach (var parameter in _parameters.Values)
            {
                parameter.Cancel();
            }
        }

        public ISession Session
        {
            get { return _document.Session; }
            // Setting the session here sets it on the wrapped device document.
            set { _document.Session = value; }
        }

        public ISidDocument SidDocument => _document.SidDocument;

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap
        {
            get { return _document.ToolDeviceToSidSpecificationsMap; }
            set { _document.ToolDeviceToSidSpecificationsMap = value; }
        }

        public ParameterWriteScheduler ParameterWriteScheduler => _document.ParameterWriteScheduler;

        public bool HasChanged => _document.HasChanged;

        public event ChangeStatusEventHandler Changed
        {
            // Handlers attach to the device document's event, not to this wrapper.
            add { _document.Changed += value; }
            remove { _document.Changed -= value; }
        }

        public bool SupportsSaveValues => _document.SupportsSaveValues;

        public bool SupportsLockIO => _document.SupportsLockIO;

        public string LockIOConfirmationMessage => _document.LockIOConfirmationMessage;

        public bool IsCompatibleWithSession(ISession session) => _document.IsCompatibleWithSession(session);

        public bool IsAssociatedWithDevice(DeviceName deviceName) => _document.IsAssociatedWithDevice(deviceName);

        /// <summary>
        /// Both overloads wrap what the device document returns, and return null when it does.
        /// </summary>
        public IBasicParameter Parameter(ParameterName paramName) => Buffered(_document.Parameter(paramName));

        public IBasicParameter Parameter(ParameterDescriptor paramDesc) => Buffered(_document.Parameter(paramDesc));

        /// <summary>
        /// Function parameters are returned as the device document gives them, with no buffer.
        /// </summary>
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName) => _document.FunctionParameter(functionName, paramName);

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName) => _document.FunctionParameter(functionDescriptor, paramName);

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName) => _document.FunctionDescriptor(functionName);

        public LookupTableParameter GetTableParameter(ParameterName tableName) => _document.GetTableParameter(tableName);

        public IArrayParameter GetArrayParameter(ParameterName arrayName) => _document.GetArrayParameter(arrayName);

        public IEventStatusParameter GetEventStatusParameter(ParameterName name) => _document.GetEventStatusParameter(name);

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name) => _document.GetLogicManagerParameter(name);

        public StructureParameter GetStructureParameter(ParameterName name) => _document.GetStructureParameter(name);

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor) =>
            _document.GetBitFieldParameter(bitDescriptor, bitVectorDescriptor);

        public IDeviceSettings GetSettingsForRead() => _document.GetSettingsForRead();

        public IDeviceSettings GetSettingsForWrite() => _document.GetSettingsForWrite();

        public string[] SearchValue(Regex regex, ParameterName parameterName) => _document.SearchValue(regex, parameterName);

        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed) =>
            _document.GetParameterWriter(targetParameterDocument, writeFinished, writeFailed);

        public void SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues,
            Action<string, Action> confirmSaveValues, Action<string> saveValuesDisabled) =>
            _document.SaveValues(saveFinished, saveFailed, promptToEnableSaveValues, confirmSaveValues, saveValuesDisabled);

        public void LockIO(Action<SessionRequestResult> lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO,
            Action<string, Action> confirmLockIO, Action<string> lockIODisabled) =>
            _document.LockIO(lockIOCompleted, lockIOFailed, promptToEnableLockIO, confirmLockIO, lockIODisabled);

        public void CancelSave() => _document.CancelSave();

        /// <summary>
        /// The device document belongs to the device; the panel only lets go of it.
        /// </summary>
        public void Dispose()
        {
            // Empties the cache of wrappers. The wrapped document is not disposed.
            _parameters.Clear();
        }

        private IBasicParameter Buffered(IBasicParameter parameter)
        {
            // Null stays null, so callers see a missing parameter exactly as the device document
            // reports it.
            if (parameter == null)
            {
                return null;
            }
            BufferedBasicParameter buffered;
            // Example: the first request for a parameter creates and stores its wrapper. A second
            // request returns that same wrapper, so a value written through the first is still
            // held.
            if (!_parameters.TryGetValue(parameter.Name, out buffered))
            {
                // The wrapper gets this document and the owner's callback.
                buffered = new BufferedBasicParameter(parameter, this, _pendingChanged);
                _parameters.Add(parameter.Name, buffered);
            }
            return buffered;
        }
    }
}
