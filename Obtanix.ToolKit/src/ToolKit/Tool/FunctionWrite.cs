/*
 * Writes a function's argument values one at a time, each write started from the completion
 * callback of the one before, then writes the invoke value and reports the result through Post.
 * The constructor starts this chain itself, so without a synchronization context the callbacks can
 * run before the constructor returns. _nextArgument is the cursor the steps share: it advances
 * before each write starts. Any failed or throwing step calls Fail and starts no further write.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Starts a device function: writes the argument values to the function's parameters in
    /// order, then the invoke value to its invoke parameter. The outcome is reported once, through
    /// the synchronization context: writeFinished when the device took the invoke value,
    /// writeFailed with the reason otherwise. The device shows the function running through the
    /// invoke parameter, which the caller follows.
    /// </summary>
    public class FunctionWrite
    {
        private readonly FunctionDescriptor _functionDescriptor;
        private readonly TextValue[] _argumentValues;
        private readonly Action<SessionRequestResult> _writeFinished;
        private readonly Action<string> _writeFailed;
        private readonly IParameterDocument _parameterDocument;
        private readonly SynchronizationContext _synchronizationContext;
        private IBasicParameter[] _arguments;
        private int _nextArgument;

        /// <param name="argumentValues">One value per parameter of the function; null for a function called without arguments.</param>
        public FunctionWrite(FunctionDescriptor functionDescriptor, TextValue[] argumentValues, Action<SessionRequestResult> writeFinished,
            Action<string> writeFailed, IParameterDocument parameterDocument, SynchronizationContext synchronizationContext)
        {
            _functionDescriptor = functionDescriptor;
            // A null array becomes empty, so a function without arguments goes straight to the
            // invoke write.
            _argumentValues = argumentValues ?? new TextValue[0];
            _writeFinished = writeFinished;
            _writeFailed = writeFailed;
            _parameterDocument = parameterDocument;
            _synchronizationContext = synchronizationContext;
            Start();
        }

        private void Start()
        {
            // Only more values than parameters fail; fewer are allowed. With three parameters and
            // two values, Take writes just the first two parameters.
            if (_argumentValues.Length > _functionDescriptor.ParameterDescriptors.Count)
            {
                Fail(string.Format(CultureInfo.CurrentCulture, "The function {0} takes {1} values, not {2}.",
                    _functionDescriptor.Name.DisplayName, _functionDescriptor.ParameterDescriptors.Count, _argumentValues.Length));
                return;
            }
            _arguments = _functionDescriptor.ParameterDescriptors.Take(_argumentValues.Length)
                .Select(descriptor => _parameterDocument.FunctionParameter(_functionDescriptor, descriptor.Name)).ToArray();
            // IndexOf with null finds the first parameter the document could not resolve. Take
            // keeps the descriptor order, so the same index names it in ParameterDescriptors.
            int missing = Array.IndexOf(_arguments, null);
            if (missing >= 0)
            {
                Fail("Parameter " + _functionDescriptor.ParameterDescriptors[missing].Name.DisplayName + " is not available in this control application.");
                return;
            }
            // True starts the chain as if a previous write had succeeded.
            WriteNext(true);
        }

        /// <summary>Writes the next argument, or the invoke value once all are written.</summary>
        private void WriteNext(bool previousSucceeded)
        {
            // False arrives only from a write callback, after _nextArgument was advanced, so
            // _nextArgument - 1 is the argument that failed. If the second argument fails,
            // _nextArgument is 2 and index 1 is reported.
            if (!previousSucceeded)
            {
                Fail("Parameter " + _arguments[_nextArgument - 1].Name.DisplayName + " of the function " + _functionDescriptor.Name.DisplayName + " could not be written.");
                return;
            }
            try
            {
                if (_nextArgument < _arguments.Length)
                {
                    var argument = _arguments[_nextArgument];
                    var value = _argumentValues[_nextArgument];
                    // Advanced before the write starts, because the callback can re-enter
                    // WriteNext before WriteValue returns.
                    _nextArgument++;
                    argument.WriteValue(value, WriteNext, null);
                    return;
                }
                // The invoke parameter is looked up only after every argument has been written, so
                // a missing one is found last.
                var invokeParameter = _parameterDocument.FunctionParameter(_functionDescriptor, _functionDescriptor.InvokeParameterDescriptor.Name);
                if (invokeParameter == null)
                {
                    Fail("Invoke Parameter: " + _functionDescriptor.InvokeParameterDescriptor.Name.DisplayName + " is not available in this control application.");
                    return;
                }
                // The invariant culture keeps the invoke number's text the same whatever the
                // user's locale.
                invokeParameter.WriteValue(new TextValue(_functionDescriptor.InvokeValue.ToString(CultureInfo.InvariantCulture)), InvokeWritten, null);
            }
            catch (Exception exception)
            {
                // An exception from a lookup or from starting a write ends the chain with its
                // message.
                Fail(exception.Message);
            }
        }

        private void InvokeWritten(bool succeeded)
        {
            if (!succeeded)
            {
                Fail("The function " + _functionDescriptor.Name.DisplayName + " could not be started.");
                return;
            }
            // Success is reported only here, after the device accepted the invoke value.
            Post(() => _writeFinished?.Invoke(SessionRequestResult.Succeeded));
        }

        private void Fail(string error)
        {
            Post(() => _writeFailed?.Invoke(error));
        }

        /// <summary>
        /// Without a context the action runs on the calling thread, which may be the constructor's
        /// or a write callback's.
        /// </summary>
        private void Post(Action action)
        {
            if (_synchronizationContext == null)
            {
                action();
            }
            else
            {
                _synchronizationContext.Post(_ => action(), null);
            }
        }
    }
}
