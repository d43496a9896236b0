using System;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Saves the values of a Servlink device to its non-volatile memory through the SID's SaveValues
    /// function, one non-volatile group after another, as the SID's NonVolatileProtocol says:
    /// NonVolatileGroup writes the group to the function's input (ToolCmdNonVolatileGroupId), then
    /// its invoke value to ToolCmdNonVolatileRequest, which the device holds above zero while it
    /// saves and returns to zero; LegacyNonVolatile1 runs a LegacyFunction1Write with the group as
    /// its input (UpdateRequestGroupNumber); LegacyNonVolatile2 and 3 run a LegacyFunction2Write
    /// with the group as the invoke value (WRITE_OK or ParameterBlockSaveRequest). A device busy
    /// with a save, or a failed step, ends it with failed; disposing it cancels it.
    /// </summary>
    internal class SaveValuesOperation : IDisposable
    {
        private const int ReadyValue = 0;

        private readonly ParameterDocument _document;
        private readonly IFunctionDescriptor _function;
        private readonly uint[] _groupIds;
        private readonly ParameterPollingGroup _pollingGroup;
        private Action _finished;
        private Action<string> _failed;
        private int _nextGroup;
        private IDisposable _legacyWrite;
        private IBasicParameter _invokeParameter;
        private TextValue _group;
        private State _state;

        private enum State
        {
            WaitingForReady,
            WritingRequest,
            Saving,
        }

        public static bool IsSupported(ISidDocument sid)
        {
            var function = sid?.NonVolatileGroupSaveFunction;
            switch (sid?.NonVolatileProtocol)
            {
                case NonVolatileProtocolType.NonVolatileGroup:
                    return function is FunctionDescriptor;
                case NonVolatileProtocolType.LegacyNonVolatile1:
                    return function is LegacyFunction1Descriptor;
                case NonVolatileProtocolType.LegacyNonVolatile2:
                case NonVolatileProtocolType.LegacyNonVolatile3:
                    return function is LegacyFunction2Descriptor;
                default:
                    return false;
            }
        }

        /// <summary>The parameters are the session's own for the time of the save.</summary>
        public SaveValuesOperation(ISession session, Action finished, Action<string> failed)
        {
            _document = new ParameterDocument(null, session, new ParameterBuilder(), null, null);
            _function = session.SidDocument.NonVolatileGroupSaveFunction;
            _groupIds = session.SidDocument.NonVolatileGroupIds;
            _pollingGroup = new ParameterPollingGroup(null, (s, rate, updated) => new UpdateGroup((ISession)s, rate, updated));
            _finished = finished;
            _failed = failed;
            SaveNextGroup();
        }

        public void Dispose()
        {
            _finished = null;
            _failed = null;
            StopWatchingInvokeParameter();
            _legacyWrite?.Dispose();
            _legacyWrite = null;
            _pollingGroup.Dispose();
            _document.Dispose();
            _document.Session = null;
        }

        private void SaveNextGroup()
        {
            StopWatchingInvokeParameter();
            if (_finished == null)
            {
                return;
            }
            if (_nextGroup >= _groupIds.Length)
            {
                var finished = _finished;
                Dispose();
                finished();
                return;
            }
            _group = new TextValue(_groupIds[_nextGroup++].ToString(CultureInfo.InvariantCulture));
            if (_function is LegacyFunction1Descriptor legacy1)
            {
                _legacyWrite = new LegacyFunction1Write(legacy1, Enumerable.Repeat(_group, legacy1.ParameterDescriptors.Count).ToArray(),
                    SaveNextGroup, Fail, _document, null);
            }
            else if (_function is LegacyFunction2Descriptor legacy2)
            {
                _legacyWrite = new LegacyFunction2Write(legacy2, _group, SaveNextGroup, Fail, _document, null);
            }
            else
            {
                _state = State.WaitingForReady;
                _invokeParameter = _document.Parameter(_function.InvokeParameterDescriptor);
                _invokeParameter.ValueUpdated += InvokeValueUpdated;
                _invokeParameter.AddToPollingGroup(_pollingGroup, this);
            }
        }

        /// <summary>
        /// NonVolatileGroup: zero (or an error value, the outcome of an earlier save) lets the save
        /// start, and zero after the request ends it; a value its ErrorMessages name, or below zero, fails it.
        /// </summary>
        private void InvokeValueUpdated(IUpdateValue parameter)
        {
            // Values read before the request is written say nothing about this save.
            if (_invokeParameter == null || !_invokeParameter.IsValued || _state == State.WritingRequest)
            {
                return;
            }
            var function = (FunctionDescriptor)_function;
            int value = _invokeParameter.TextValue.AsInt();
            string errorMessage;
            bool isError = function.ErrorMessages.TryGetValue(value, out errorMessage) || value < ReadyValue;
            if (_state == State.WaitingForReady)
            {
                if (value != ReadyValue && !isError)
                {
                    Fail(DateTime.Now + " : The device is currently performing a " + function.Name.DisplayName + " function: " + value + ".");
                    return;
                }
                _state = State.WritingRequest;
                WriteRequest(0);
            }
            else if (value == ReadyValue)
            {
                SaveNextGroup();
            }
            else if (isError)
            {
                Fail(errorMessage ?? "The function call " + function.Name.DisplayName + " failed with an error value of " + value);
            }
        }

        /// <summary>The group goes to each input of the function, then the invoke value to the invoke parameter.</summary>
        private void WriteRequest(int input)
        {
            var function = (FunctionDescriptor)_function;
            if (input < function.ParameterDescriptors.Count)
            {
                _document.Parameter(function.ParameterDescriptors[input]).WriteValue(_group, RequestWritten(() => WriteRequest(input + 1)), null);
                return;
            }
            _invokeParameter.WriteValue(new TextValue(function.InvokeValue.ToString(CultureInfo.InvariantCulture)), RequestWritten(() => _state = State.Saving), null);
        }

        private WriteFinishedDelegate RequestWritten(Action next)
        {
            return succeeded =>
            {
                if (succeeded)
                {
                    next();
                }
                else
                {
                    Fail("Function: " + _function.Name.DisplayName + ": write failed.");
                }
            };
        }

        private void StopWatchingInvokeParameter()
        {
            if (_invokeParameter != null)
            {
                _invokeParameter.ValueUpdated -= InvokeValueUpdated;
                _invokeParameter.RemoveFromPollingGroup(_pollingGroup, this);
                _invokeParameter = null;
            }
        }

        private void Fail(string error)
        {
            var failed = _failed;
            Dispose();
            failed?.Invoke(error);
        }
    }
}
