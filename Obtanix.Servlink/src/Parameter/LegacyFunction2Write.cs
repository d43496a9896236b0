/*
 * Runs a device function through a single invoke parameter, tracked by a small state machine in
 * _state. The constructor queues the job with the document's write scheduler, and
 * InitializeParameters resolves the invoke parameter and starts polling it. When the first polled
 * value is ready or error, the given invoke value is written. After that write is acknowledged, an
 * update reading ready finishes the call and one reading error fails it. Failures go through
 * OnError, which releases the scheduler, reports the message and disposes.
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
    internal class LegacyFunction2Write : IDisposable
    {
        #region -- Disposal --

        /// <summary>
        /// Unhooking the handler and nulling _invokeParameter makes any late update return at the
        /// null check in InvokeValueUpdated.
        /// </summary>
        public void Dispose()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                _invokeParameter = null;
            }
            if (_pollingGroup != null) _pollingGroup.Dispose();
            _paramDocument = null;
            _writeFailedDelegate = null;
            _writeFinishedDelegate = null;
            _functionDescriptor = null;
        }

        #endregion

        public LegacyFunction2Write(LegacyFunction2Descriptor functionDescriptor, TextValue invokeValue,
                                    WriteFinishedDelegate writeFinishedDelegate, WriteFailedDelegate writeFailedDelegate,
                                    IParameterDocument paramDocument, ISynchronizeInvoke synchronizeObject, object writeLock = null)
        {
            _functionDescriptor = functionDescriptor;
            _invokeValue = invokeValue;
            _writeFinishedDelegate = writeFinishedDelegate;
            _writeFailedDelegate = writeFailedDelegate;
            _paramDocument = paramDocument;
            _pollingGroup = new ParameterPollingGroup(synchronizeObject,
                                                      (session, rate, updatedAction) =>
                                                      new UpdateGroup((ISession)session, rate, updatedAction));
            // Nothing is read until the scheduler calls InitializeParameters with the lock later
            // reused by the invoke write.
            _paramDocument.ParameterWriteScheduler.ScheduleWrite(this, InitializeParameters, writeLock);
        }

        /// <summary>
        /// WriteFinished runs before Dispose because Dispose clears _paramDocument.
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
            _writeLock = writeLock; // for future writes
            _invokeParameter = _paramDocument.Parameter(_functionDescriptor.InvokeParameterDescriptor);
            if (_invokeParameter == null)
            {
                OnError("Function Parameter: " +
                        _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName +
                        " is not available in this control application.");
                return;
            }
            // The first polled value, seen with _state at its default, decides whether the call
            // starts.
            _invokeParameter.ValueUpdated += InvokeValueUpdated;
            _invokeParameter.AddToPollingGroup(_pollingGroup, this);
        }

        private void InvokeFunction()
        {
            // This state matches no case in InvokeValueUpdated, so updates arriving before the
            // write is acknowledged are ignored.
            _state = FunctionWriteState.WaitingForInvokeValueWriteAcknowledge;
            _invokeParameter.WriteValue(_invokeValue, InvokeParameterWritten, _writeLock);
        }

        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            if (_invokeParameter == null)
            {
                return;
            }
            int invokeValue = 0;
            try
            {
                // The value must parse as an int from invariant-culture text; text such as "2.5"
                // throws FormatException and fails the call.
                invokeValue = int.Parse(
                    _invokeParameter.ValueAsString("g", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + "'s value is unsupported.");
                if (_invokeParameter != null)
                {
                    _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                }
                _invokeParameter = null;
                return;
            }

            switch (_state)
            {
                case FunctionWriteState.WaitingForInitialInvokeValue:
                    // A leftover error value from an earlier run does not block a new call; only a
                    // value that is neither ready nor error is treated as the device being busy.
                    if (invokeValue == LegacyFunction2Descriptor.ReadyValue ||
                        invokeValue == LegacyFunction2Descriptor.ErrorValue)
                    {
                        _state = FunctionWriteState.WaitingForInvokeValueUpdate;
                        // When the function is ready to start we will invoke it
                        InvokeFunction();
                    }
                    else
                    {
                        OnError(DateTime.Now + " : The device is currently performing a " +
                                _functionDescriptor.Name.DisplayName +
                                " function: " + invokeValue + ".");
                    }
                    break;

                case FunctionWriteState.WaitingForInvokeValueUpdate:
                    // Reached only once InvokeParameterWritten has confirmed the write; values
                    // other than ready and error leave the state as is until the next update.
                    if (invokeValue == LegacyFunction2Descriptor.ReadyValue)
                    {
                        // The scheduler is released before the success callback, and Dispose runs
                        // last since it clears _paramDocument.
                        _paramDocument.ParameterWriteScheduler.WriteFinished(this);
                        _writeFinishedDelegate();
                        Dispose();
                    }
                    else if (invokeValue == LegacyFunction2Descriptor.ErrorValue)
                    {
                        OnError("The function call " + _functionDescriptor.Name.DisplayName +
                                " failed with an error value of " + invokeValue);
                    }
                    break;
            }
        }

        private void InvokeParameterWritten(bool succeeded)
        {
            if (!succeeded)
            {
                OnError("Function: " + _functionDescriptor.Name.DisplayName + ": write failed.");
                return;
            }
            _state = FunctionWriteState.WaitingForInvokeValueUpdate;
        }
        #region members

        private WriteFinishedDelegate _writeFinishedDelegate;
        private WriteFailedDelegate _writeFailedDelegate;
        private LegacyFunction2Descriptor _functionDescriptor;
        private TextValue _invokeValue;
        private IBasicParameter _invokeParameter;
        private IParameterDocument _paramDocument;
        private ParameterPollingGroup _pollingGroup;
        // -- state machine
        private FunctionWriteState _state;
        /// <summary>
        /// _state is never assigned before the first update, so it starts at
        /// WaitingForInitialInvokeValue as the first member; member order must keep that.
        /// </summary>
        private enum FunctionWriteState
        {
            WaitingForInitialInvokeValue,
            WaitingForInvokeValueWriteAcknowledge,
            WaitingForInvokeValueUpdate,
            FunctionError,
        }
        // -- parameter writing
        private object _writeLock;



        public delegate void WriteFinishedDelegate();

        public delegate void WriteFailedDelegate(string failure);

        #endregion
    }
}
