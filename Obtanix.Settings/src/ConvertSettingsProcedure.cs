/*
 * Converts a settings file so that it matches a target SID document, and reports the outcome only
 * through the finished and failed callbacks given to the constructor. Convert runs once, from the
 * Initial state, and takes one of three paths. A file that is already compatible is passed through
 * unchanged. Otherwise a conversion built from the library directory is started and awaited
 * through a TaskCompletionSource, which its callbacks or Cancel complete. If no such conversion is
 * available and strict conversion is not enforced, the original values are merged onto a fresh
 * target file on a worker task. The state field rejects a second Convert and makes library
 * callbacks that arrive after Cancel, Dispose or a failure do nothing.
 */
using Obtanix.Sid;
using Obtanix.SettingsConversion;
using IUserMessages = Obtanix.SettingsConversion.IUserMessages;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Obtanix.Settings
{
    public class ConvertSettingsProcedure : IDisposable
    {
        private SettingsFile _originalSettingsFile;
        private SettingsConversion _settingsConversion;
        private readonly ISettingsEditor _settingsEditor;

        private readonly string _conversionLibraryDirectory;
        private readonly Action<ConversionResult> _conversionFinished;
        /// <summary>
        /// Not readonly: SignalFailed sets it to null after invoking it, so a later SignalFailed
        /// call does not report a second failure.
        /// </summary>
        private Action<string> _conversionFailed;
        private readonly ISidDocument _targetSidDocument;
        private readonly IUserMessages _userMessages;
        private State _currentState;
        private readonly string _targetSettingsFileName;
        /// <summary>
        /// Created only on the library path; the callbacks and Cancel all use TrySetResult, so the
        /// first of them completes the task and the rest are ignored.
        /// </summary>
        private TaskCompletionSource<bool> _conversionTaskSource;

        public ConvertSettingsProcedure(
            SettingsFile settingsFile,
            string conversionLibraryDirectory,
            ISettingsEditor settingsEditor,
            ISidDocument sidDocument,
            Action<ConversionResult> conversionFinished,
            Action<string> conversionFailed,
            IUserMessages userMessages,
            string targetSettingsFileName = null)
        {
            _originalSettingsFile = settingsFile;
            _settingsEditor = settingsEditor;
            _targetSidDocument = sidDocument;
            _conversionLibraryDirectory = conversionLibraryDirectory;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;
            _userMessages = userMessages;
            _targetSettingsFileName = targetSettingsFileName;
        }

        /// <summary>
        /// Marks the procedure as cancelled so late library callbacks are ignored, but it neither
        /// reports a failure nor completes a pending Convert task.
        /// </summary>
        public void Dispose()
        {
            _currentState = State.ConversionCancelledOrFailed;
            ClearDelegates();
        }

        private void ClearDelegates()
        {
            Converting = null;
        }

        public event Action<string> Converting = null;

        public bool Finished
        {
            get
            {
                // False both in Initial and while a library conversion is running in
                // ReadyToConvert.
                return ((_currentState == State.ConversionCancelledOrFailed) || (_currentState == State.ConversionSucceeded));
            }
        }

        public bool UsedConversionLibrary { get; private set; }

        public async Task Convert()
        {
            // Throws InvalidOperationException on a second call, and also after Cancel or Dispose,
            // because both move the state away from Initial.
            VerifyCurrentStateIs(State.Initial);

            if (_originalSettingsFile.IsCompatibleWith(_targetSidDocument))
            {
                var newSettingsFile = _originalSettingsFile;

                // The difference is taken between the file and itself, and the original object is
                // reported as the converted result.
                var settingsFileDifference = new SettingsFileDifference(newSettingsFile, _originalSettingsFile);

                SignalConverted(newSettingsFile, settingsFileDifference);

                return;
            }

            if (!(_conversionLibraryDirectory is null))
            {
                // The await is inside the using block, so the builder is disposed only after the
                // library conversion has completed or been cancelled.
                using (var builder = new SettingsConversionBuilder(_targetSidDocument, _originalSettingsFile, _settingsEditor, _conversionLibraryDirectory))
                {
                    _settingsConversion = builder.Build();

                    if (!(_settingsConversion is null) && _settingsConversion.CanConvert)
                    {
                        // Must exist before ConvertSettings, because the conversion may call
                        // ConversionFinished or ConversionFailed before Convert returns.
                        _conversionTaskSource = new TaskCompletionSource<bool>();
                        ConvertSettings();

                        // The result is always set to true, never faulted, so this await does not
                        // throw when the conversion fails.
                        await _conversionTaskSource.Task;

                        return;
                    }
                }
            }

            // Reached when there is no library directory, when the builder returns null, or when
            // the conversion reports CanConvert false.
            try
            {
                UsedConversionLibrary = false;

                if (_targetSidDocument.EnforceStrictSettingsConversion)
                {
                    Trace.WriteLine("Could not convert " + _originalSettingsFile.FilePath + " settings file to " + _targetSidDocument.Specification + " specification because no conversion library found");

                    SignalFailed("The settings file " + Path.GetFileName(_originalSettingsFile.FilePath) + " could not be converted to match the device application " + _targetSidDocument.Specification);

                    return;
                }

                // Exceptions thrown on the worker task surface here through the await and are
                // turned into the failure callback below.
                var (settingsFileDifference, newSettingsFile) = await TransferSourceSettingsToTargetAsync();

                SignalConverted(newSettingsFile, settingsFileDifference);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not convert " + _originalSettingsFile.FilePath + " settings file to " + _targetSidDocument.Specification + " specification. " + ex.Message);

                SignalFailed("The settings file " + Path.GetFileName(_originalSettingsFile.FilePath) + " could not be converted to match the device application " + _targetSidDocument.Specification + ": " + ex.Message);
            }
        }

        private void ConvertSettings()
        {
            // Sets ReadyToConvert before the conversion starts, so a callback that arrives
            // synchronously sees a running state rather than Initial.
            SignalConverting();

            UsedConversionLibrary = true;

            Trace.WriteLine("Converting a settings file from " + _originalSettingsFile.SidSpecification + " to " + _targetSidDocument.Specification);

            try
            {
                _settingsConversion.Convert(_originalSettingsFile.FilePath, _userMessages, ConversionFinished, ConversionFailed);
            }
            catch (Exception ex)
            {
                // Synchronous exceptions take the same path as failures that the conversion
                // reports itself.
                ConversionFailed(ex.ToString());
            }
        }

        private async Task<(SettingsFileDifference settingsFileDifference, SettingsFile newSettingsFile)> TransferSourceSettingsToTargetAsync()
        {
            return await Task.Factory.StartNew(() =>
            {
                var newSettingsFile = new SettingsFile(_targetSidDocument)
                {
                    FilePath = (_targetSettingsFileName is null) ? (_targetSidDocument.Identifier?.ToString() + " Default Settings") : _targetSettingsFileName
                };

                var settingsFileDifference = new SettingsFileDifference(_originalSettingsFile, newSettingsFile);

               // The merged file is built from the original file, using the difference between it
               // and the empty target file.
               var mergedSettingsFile = new SettingsFile(_originalSettingsFile, _targetSidDocument, settingsFileDifference.ReferenceFileName, settingsFileDifference);

                return (settingsFileDifference, mergedSettingsFile);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The state is set first so that ConversionFinished and ConversionFailed ignore later
        /// calls; the failure callback runs even if no conversion was in progress.
        /// </summary>
        public void Cancel(string reason)
        {
            _currentState = State.ConversionCancelledOrFailed;

            _conversionFailed?.Invoke(reason);

            _conversionTaskSource?.TrySetResult(true);
        }
        private void ConversionFinished(SettingsFile convertedSettings)
        {
            if (_currentState == State.ConversionCancelledOrFailed) return;

            // This difference is built from file names, not file objects, and the target name may
            // be null.
            SignalConverted(convertedSettings, new SettingsFileDifference(_originalSettingsFile.FilePath, _targetSettingsFileName));

            _conversionTaskSource?.TrySetResult(true);
        }

        private void ConversionFailed(string failure)
        {
            if (_currentState == State.ConversionCancelledOrFailed) return;

            Trace.WriteLine("Error converting settings file: " + failure);
            SignalFailed("Error converting settings file: " + failure);

            _conversionTaskSource?.TrySetResult(true);
        }

        private void SignalConverting()
        {
            _currentState = State.ReadyToConvert;

            Converting?.Invoke("Converting a settings file from " + _originalSettingsFile.SidSpecification + " to " + _targetSidDocument.Specification);
        }

        private void SignalConverted(SettingsFile convertedFile, SettingsFileDifference settingsFileDifference)
        {
            _currentState = State.ConversionSucceeded;

            // Invoked without a null check, so the constructor must receive a non-null finished
            // callback.
            _conversionFinished(new ConversionResult(convertedFile, settingsFileDifference, _targetSidDocument, _originalSettingsFile));
        }

        private void SignalFailed(string failure)
        {
            _currentState = State.ConversionCancelledOrFailed;

            if (_conversionFailed is Action<string> handler)
            {
                handler(failure);
                    _conversionFailed = null;
            }
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState) throw new InvalidOperationException();
        }

        private enum State
        {
            Initial,
            ReadyToConvert,
            SpecificationMismatch,
            ConversionCancelledOrFailed,
            ConversionSucceeded
        }
    }
}
