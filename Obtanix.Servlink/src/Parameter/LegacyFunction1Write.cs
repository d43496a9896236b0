/*
 * Runs a device function as a handshake over parameters, driven by the state machine in _state.
 * The constructor queues the job with the document's write scheduler. When the job runs,
 * InitializeParameters resolves the input, invoke and result parameters and starts polling the
 * invoke parameter. Once the invoke value reads ready, the result parameter is set to in-progress,
 * each input value is written in order, and then the invoke value is written. After the invoke
 * parameter returns to ready, result updates decide success or failure, and every failure goes
 * through OnError.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Tcp;
using Obtanix.Utility;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    internal class LegacyFunction1Write : IDisposable
    {
        private const int READY_VALUE = 0;

        #region -- Disposal --

        /// <summary>
        /// Unhooking both handlers and nulling the parameters means any update still delivered
        /// finds null parameters and returns at the checks in InvokeValueUpdated and
        /// ResultValueUpdated; the delegates, descriptor and document are released as well.
        /// </summary>
        public void Dispose()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                _invokeParameter = null;
            }
            if (_resultParameter != null)
            {
                _resultParameter.ValueUpdated -= ResultValueUpdated;
                _resultParameter = null;
            }
            if (_pollingGroup != null) _pollingGroup.Dispose();
            _paramDocument = null;
            _writeFailedDelegate = null;
            _writeFinishedDelegate = null;
            _functionDescriptor = null;
        }

        #endregion

        public LegacyFunction1Write(LegacyFunction1Descriptor functionDescriptor, TextValue[] parametersValues,
                                    WriteFinishedDelegate writeFinishedDelegate, WriteFailedDelegate writeFailedDelegate,
                                    IParameterDocument paramDocument, ISynchronizeInvoke synchronizeObject, object writeLock = null)
        {
            _functionDescriptor = functionDescriptor;
            _writeFinishedDelegate = writeFinishedDelegate;
            _writeFailedDelegate = writeFailedDelegate;
            _paramDocument = paramDocument;
            // The polling group is given a factory that builds an UpdateGroup for a session and
            // rate; the session object is cast to ISession, so it must implement that interface.
            _pollingGroup = new ParameterPollingGroup(synchronizeObject,
                                                      (session, rate, updatedAction) =>
                                                      new UpdateGroup((ISession)session, rate, updatedAction));
            // WriteNextParameter pairs each value with the parameter resolved at the same index,
            // so this array must hold at least one value per input descriptor.
            if (parametersValues != null) _parametersValues = parametersValues;
            // Nothing is read or written until the scheduler calls InitializeParameters, passing
            // the lock that every later write reuses.
            _paramDocument.ParameterWriteScheduler.ScheduleWrite(this, InitializeParameters, writeLock);
        }

        /// <summary>
        /// The scheduler is released before the failure callback, and Dispose runs last because it
        /// clears _paramDocument, through which WriteFinished is reached.
        /// </summary>
        private void OnError(string error)
        {
            _state = FunctionWriteState.FunctionError;
            _paramDocument.ParameterWriteScheduler.WriteFinished(this);
            _writeFailedDelegate(error);
            Dispose();
        }

        private void InitializeParameters(object writeLock)
        {
            // it starts by writing a parameter and waiting for the invoke ready value, but after it
            // waits for the result ready value.
            _writeLock = writeLock; // for future writes
            // Order follows the descriptor's Values enumeration, which must match the order of
            // parametersValues. A missing input parameter ends the function before anything is
            // written.
            _parameters = new IBasicParameter[_functionDescriptor.ParameterDescriptors.Count];
            int i = 0;
            foreach (ParameterDescriptor descriptor in _functionDescriptor.ParameterDescriptors.Values)
            {
                _parameters[i] = _paramDocument.Parameter(descriptor);
                if (_parameters[i] == null)
                {
                    OnError("Parameter: " + descriptor.Name.DisplayName +
                            " is not available in this control application.");
                    return;
                }
                ++i;
            }
            // Invoke and result parameters are resolved only after every input is found, so a
            // missing parameter of any kind fails the call with no writes made.
            _invokeParameter = _paramDocument.Parameter(_functionDescriptor.InvokeParameterDescriptor);
            if (_invokeParameter == null)
            {
                OnError("Invoke Parameter: " +
                        _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName +
                        " is not available in this control application.");
                return;
            }
            _resultParameter = _paramDocument.Parameter(_functionDescriptor.ResultParameterDescriptor);
            if (_resultParameter == null)
            {
                OnError("Result Parameter: " +
                        _functionDescriptor.ResultParameterDescriptor.Name.DisplayName +
                        " is not available in this control application.");
                return;
            }
            // The handler is attached before the parameter joins the polling group; with _state
            // still at its default, the first invoke value decides whether the call can start.
            _invokeParameter.ValueUpdated += InvokeValueUpdated;
            _invokeParameter.AddToPollingGroup(_pollingGroup, this);
        }

        private void WriteNextParameter()
        {
            // With three inputs the index reaches 3 after the third acknowledged write and the
            // invoke value is written next; with no inputs the invoke write happens straight away.
            if (_writeParameterIndex >= _parameters.Length)
            {
                InvokeFunction();
                return;
            }

            IBasicParameter parameter = _parameters[_writeParameterIndex];
            TextValue value = _parametersValues[_writeParameterIndex];
            // The index moves on before the write, so ParameterWritten continues with the next
            // slot and, on failure, finds the failed parameter at index minus one.
            ++_writeParameterIndex;
            parameter.WriteValue(value, ParameterWritten, _writeLock);
        }

        private void InvokeFunction()
        {
            // State changes before the write, so invoke updates arriving before the
            // acknowledgement match no branch in InvokeValueUpdated and are ignored;
            // InvokeParameterWritten then enables the reset check.
            _state = FunctionWriteState.WaitingForInvokeValueWriteAcknowledge;
            _invokeParameter.WriteValue(new TextValue(LegacyFunction1Descriptor.InvokeValue), InvokeParameterWritten, _writeLock);
        }

        private void ResultValueUpdated(IUpdateValue parameter)
        {
            // Dispose nulls these, so an update that lands after completion or failure stops here.
            if (_invokeParameter == null || _resultParameter == null)
            {
                return;
            }
            int resultValue = 0;
            try
            {
                // The value is read as invariant-culture text and must parse as an int; text such
                // as "2.5" throws FormatException and fails the call.
                resultValue = int.Parse(_resultParameter.ValueAsString("g",
                                                                       System.Globalization.CultureInfo.
                                                                           InvariantCulture));
            }
            catch (FormatException)
            {
                OnError("LegacyFunction1: " + _functionDescriptor.Name.DisplayName +
                        "'s result value is unsupported.");
                _invokeParameter = null;
                if (_resultParameter != null)
                {
                    _resultParameter.ValueUpdated -= ResultValueUpdated;
                }
                _resultParameter = null;
                return;
            }
            switch (_state)
            {
                case FunctionWriteState.WaitingForResultValueUpdate:
                    // Only the ready and error values end the call; any other result leaves the
                    // state unchanged, so the next update is checked again.
                    if (resultValue == LegacyFunction1Descriptor.ReadyValue)
                    {
                        // The scheduler is released before the success callback, and Dispose runs
                        // last since it clears _paramDocument.
                        _paramDocument.ParameterWriteScheduler.WriteFinished(this);
                        _writeFinishedDelegate();
                        Dispose();
                    }
                    else if (resultValue == LegacyFunction1Descriptor.ErrorValue)
                    {
                        OnError("The function call " + _functionDescriptor.Name.DisplayName +
                                        " failed with an error value of " + resultValue);
                    }
                    break;

                // This is the first result update after ResultParameterWritten began polling; its
                // value is not checked, and it only starts the chain of input writes.
                case FunctionWriteState.WaitingForResultValueWriteAcknowledge:
                    // we now need to write the invoke parameter's value
                    _state = FunctionWriteState.WaitingForParametersWriteAcknowledge;
                    WriteNextParameter();
                    break;
            }
        }

        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            if (_invokeParameter == null || _resultParameter == null)
            {
                return;
            }
            int invokeValue = 0;
            try
            {
                invokeValue = int.Parse(
                    _invokeParameter.ValueAsString("g", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                OnError("LegacyFunction1: " + _functionDescriptor.Name.DisplayName + "'s invoke value is unsupported.");
                if (_invokeParameter != null)
                {
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
                _invokeParameter = null;
                _resultParameter = null;
                return;
            }
            if (_state == FunctionWriteState.WaitingForInitialInvokeValue)
            {
                // Any invoke value other than the ready value means the device is not free, so the
                // call fails at once instead of waiting.
                if (invokeValue == LegacyFunction1Descriptor.InvokeReadyValue)
                {
                    // When the function is ready to start we will ask the control to start by writing
                    // an in progress value to its value parameter. Now we wait for the control to start
                    // the process
                    _state = FunctionWriteState.WaitingForResultValueWriteAcknowledge;
                    // ResultParameterWritten starts polling the result parameter only once this
                    // in-progress write is acknowledged.
                    _resultParameter.WriteValue(
                        new TextValue(LegacyFunction1Descriptor.InProgressValue.ToString()), ResultParameterWritten, _writeLock);
                }
                else
                {
                    OnError(DateTime.Now + " : The device is currently performing a " + _functionDescriptor.Name.DisplayName +
                            " function: " + invokeValue + ".");
                    if (_invokeParameter != null)
                    {
                        _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                    }
                }
            }
            else
            {
                // After the invoke write is acknowledged, the invoke parameter returning to ready
                // marks the function as accepted; from here the result parameter alone decides the
                // outcome, so invoke updates are dropped.
                if (_state == FunctionWriteState.WaitingForInvokeValueReset &&
                    invokeValue == LegacyFunction1Descriptor.InvokeReadyValue)
                {
                    _state = FunctionWriteState.WaitingForResultValueUpdate;
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
            }
        }

        private void ParameterWritten(bool succeeded)
        {
            if (!succeeded)
            {
                // Example: a failure on the first input arrives with the index already at 1, so
                // _parameters[0] is named in the message.
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": Parameter: " +
                                _parameters[_writeParameterIndex - 1].Name.DisplayName + " write failed.");
                return;
            }
            WriteNextParameter();
        }

        private void InvokeParameterWritten(bool succeeded)
        {
            if (!succeeded)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _state = FunctionWriteState.WaitingForInvokeValueReset;
        }

        private void ResultParameterWritten(bool succeeded)
        {
            if (!succeeded)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            // Polling starts only after the in-progress write is acknowledged, which is what lets
            // ResultValueUpdated treat its first update as the signal to write inputs.
            _resultParameter.ValueUpdated += ResultValueUpdated;
            _resultParameter.AddToPollingGroup(_pollingGroup, this);
        }

        #region members

        private WriteFinishedDelegate _writeFinishedDelegate;
        private WriteFailedDelegate _writeFailedDelegate;
        private LegacyFunction1Descriptor _functionDescriptor;
        private IBasicParameter[] _parameters;
        private IBasicParameter _invokeParameter;
        private IBasicParameter _resultParameter;
        private IParameterDocument _paramDocument;
        private ParameterPollingGroup _pollingGroup;
        // -- state machine
        private int _writeParameterIndex;
        /// <summary>
        /// _state is not set before the first invoke update, so it starts at
        /// WaitingForInitialInvokeValue as the enum's first member; member order must keep that.
        /// </summary>
        private FunctionWriteState _state;
        private enum FunctionWriteState
        {
            WaitingForInitialInvokeValue,
            WaitingForResultValueWriteAcknowledge,
            WaitingForParametersWriteAcknowledge,
            WaitingForInvokeValueWriteAcknowledge,
            WaitingForInvokeValueReset,
            WaitingForResultValueUpdate,
            FunctionError,
        }
        // -- parameter writing
        private TextValue[] _parametersValues;
        private object _writeLock;



        /// <summary>
        /// Raised after the result parameter reads the ready value.
        /// </summary>
        public delegate void WriteFinishedDelegate();

        /// <summary>
        /// Receives the message built by whichever step failed.
        /// </summary>
        public delegate void WriteFailedDelegate(string failure);

        #endregion
    }
}
