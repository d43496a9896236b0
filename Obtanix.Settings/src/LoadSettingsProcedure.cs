/*
 * Drives one load of a settings file into the device of a parameter document as a chain of
 * callbacks. Each step either raises an event and waits for the caller to call the matching public
 * Continue method, or, when that event has no handler, calls the next step itself. The file is
 * read and converted when its SID is not compatible with the target. It is then handed to the
 * device settings and written one setting at a time, after which values are saved and the device
 * reset where asked and supported. Finish and Fail both dispose, which clears the two outcome
 * callbacks, so only the first outcome is reported.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using IUserMessages = Obtanix.SettingsConversion.IUserMessages;

namespace Obtanix.Settings
{
    /// <summary>
    /// Loads a settings file into a device, in steps that may wait for the user: the file's load
    /// message (ContinueLoadWithPreloadMessage), a conversion to the device's SID
    /// (ContinueLoadAfterConversion), locking the device I/O (ContinueLoadWithLockIO), the SID's
    /// pre-load function, writing the settings, saving them in the device
    /// (ContinueWithEnableSaveValues where the device asks), a reset that releases locked I/O, and
    /// the post-load function. A step's event without a handler goes on at once.
    /// </summary>
    public class LoadSettingsProcedure : IDisposable
    {
        private readonly SettingsFile _settingsFile;
        private readonly IParameterDocument _parameterDocument;
        private readonly ISettingsEditor _settingsEditor;
        private readonly string _conversionLibraryDirectory;
        private readonly bool _lockIOAndReset;
        private readonly bool _saveValues;
        private readonly IUserMessages _userMessages;
        private readonly bool _writeNonDefaultSettingsOnly;
        /// <summary>
        /// Not readonly because Dispose clears these two, which keeps a late callback from
        /// reporting a second outcome.
        /// </summary>
        private Action _loadFinished;
        private Action<string> _loadFailed;
        private ConvertSettingsProcedure _convertSettingsProcedure;
        /// <summary>
        /// Kept so the parameterless ContinueLoadAfterConversion can load the converted file after
        /// a Converted handler has shown it.
        /// </summary>
        private ConversionResult _conversionResult;
        private IDeviceSettings _deviceSettings;
        /// <summary>
        /// Holds the enable or save action from the device's SaveValues request until the caller
        /// answers through ContinueWithEnableSaveValues.
        /// </summary>
        private Action _enableSaveValues;
        /// <summary>
        /// True only when LockIO reported Succeeded; Reset uses it to decide whether the device
        /// must be reset before the post-load function.
        /// </summary>
        private bool _ioLocked;
        /// <summary>
        /// Counts completed writes, so SettingWritten reports 1 after the first write, 2 after the
        /// second, and so on.
        /// </summary>
        private int _writtenCount;

        public LoadSettingsProcedure(SettingsFile settingsFile, IParameterDocument parameterDocument, Action loadFinished, Action<string> loadFailed,
            ISettingsEditor settingsEditor, string conversionLibraryDirectory, bool lockIOAndReset, bool saveValues, IUserMessages userMessages,
            bool writeNonDefaultSettingsOnly)
        {
            _settingsFile = settingsFile;
            _parameterDocument = parameterDocument;
            _loadFinished = loadFinished;
            _loadFailed = loadFailed;
            _settingsEditor = settingsEditor;
            _conversionLibraryDirectory = conversionLibraryDirectory;
            _lockIOAndReset = lockIOAndReset;
            _saveValues = saveValues;
            _userMessages = userMessages;
            _writeNonDefaultSettingsOnly = writeNonDefaultSettingsOnly;
        }

        public event Action<SettingsFile> WaitingForPreloadMessageAcknowledge;
        public event Action<string> ReadyToConvert;
        public event Action<ConversionResult> Converted;
        /// <summary>The number of settings the device takes.</summary>
        public event Action<int> GettingRunStatus;
        public event Action<string> LockIOWarning;
        public event Action<int> LockingIO;
        public event Action<string> ExecutingPreLoadFunction;
        /// <summary>The number of settings written so far.</summary>
        public event Action<int> SettingWritten;
        /// <summary>Why saving is disabled, and the confirmation text.</summary>
        public event Action<string, string> SaveValuesDisabled;
        public event Action<string> ConfirmSaveValues;
        public event Action Saving;
        public event Action Resetting;
        public event Action<string> ExecutingPostLoadFunction;

        /// <summary>
        /// True from raising Resetting until the device answers the reset.
        /// </summary>
        public bool IsResetting { get; private set; }

        private ISidDocument TargetSidDocument => _parameterDocument.SidDocument;

        /// <summary>
        /// Because this is async void, no caller can await it; any exception from reading the file
        /// is caught here and turned into Fail.
        /// </summary>
        public async void Start()
        {
            try
            {
                await _settingsFile.ReadAsync(TargetSidDocument);
            }
            catch (Exception ex)
            {
                Fail("The settings file cannot be read: " + ex.Message);
                return;
            }
            // The load message is only shown when the file has one and someone listens; otherwise
            // loading goes on at once.
            if (!string.IsNullOrEmpty(_settingsFile.LoadMessage) && WaitingForPreloadMessageAcknowledge != null)
                WaitingForPreloadMessageAcknowledge(_settingsFile);
            else
                ContinueLoadWithPreloadMessage();
        }

        public async void ContinueLoadWithPreloadMessage()
        {
            // A compatible file is written as it is; only an incompatible one goes through
            // ConvertSettingsProcedure.
            if (_settingsFile.IsCompatibleWith(TargetSidDocument))
            {
                LoadToDevice(_settingsFile);
                return;
            }
            ReadyToConvert?.Invoke("Converting a settings file from " + _settingsFile.SidSpecification + " to " + TargetSidDocument.Specification);
            _convertSettingsProcedure = new ConvertSettingsProcedure(_settingsFile, _conversionLibraryDirectory, _settingsEditor, TargetSidDocument,
                SettingsConverted, Fail, _userMessages);
            // Progress messages of the conversion reuse ReadyToConvert.
            _convertSettingsProcedure.Converting += message => ReadyToConvert?.Invoke(message);
            // The conversion ends in SettingsConverted or Fail, both passed to its constructor.
            await _convertSettingsProcedure.Convert();
        }

        private void SettingsConverted(ConversionResult result)
        {
            _conversionResult = result;
            if (Converted != null)
                Converted(result);
            else
                ContinueLoadAfterConversion();
        }

        public void ContinueLoadAfterConversion()
        {
            LoadToDevice(_conversionResult.SettingsFile);
        }

        /// <summary>
        /// Lets the caller load a file of its own, such as one it edited, instead of the stored
        /// conversion result.
        /// </summary>
        public void ContinueLoadAfterConversion(SettingsFile settingsFile)
        {
            LoadToDevice(settingsFile);
        }

        private void LoadToDevice(SettingsFile settingsFile)
        {
            try
            {
                // Getting and setting up the device settings can throw; any exception becomes a
                // failure with its message.
                _deviceSettings = _parameterDocument.GetSettingsForWrite();
                _deviceSettings.File = settingsFile;
                _deviceSettings.WriteNonDefaultSettingsOnly = _writeNonDefaultSettingsOnly;
                _deviceSettings.ExpectSaveValuesAfterSettingsLoad = _saveValues;
            }
            catch (Exception ex)
            {
                Fail(ex.Message);
                return;
            }
            // Locking needs both the constructor flag and device support. If either is missing,
            // the load goes straight to the pre-load function and raises GettingRunStatus with the
            // setting count instead of LockingIO.
            if (_lockIOAndReset && _parameterDocument.SupportsLockIO)
            {
                if (LockIOWarning != null)
                    LockIOWarning(_parameterDocument.LockIOConfirmationMessage);
                else
                    ContinueLoadWithLockIO();
                return;
            }
            GettingRunStatus?.Invoke(_deviceSettings.Count);
            ExecuteFunction(PreLoadFunction, ExecutingPreLoadFunction, WriteNextSetting);
        }

        public void ContinueLoadWithLockIO()
        {
            LockingIO?.Invoke(_deviceSettings.Count);
            // A lock result other than Succeeded still goes on to the pre-load function, but it
            // leaves _ioLocked false, so no reset follows the load.
            _parameterDocument.LockIO(result =>
            {
                _ioLocked = result == SessionRequestResult.Succeeded;
                ExecuteFunction(PreLoadFunction, ExecutingPreLoadFunction, WriteNextSetting);
            }, Fail, null, null, Fail);
        }

        /// <summary>
        /// Null when the target SID is not a SidDocument or has no such function; ExecuteFunction
        /// then goes straight to the next step.
        /// </summary>
        private FunctionDescriptor PreLoadFunction => (TargetSidDocument as SidDocument)?.PreSettingsLoadFunction;

        private FunctionDescriptor PostLoadFunction => (TargetSidDocument as SidDocument)?.PostSettingsLoadFunction;

        /// <summary>Invokes a function of the SID (writes its invoke value), if it has one, then goes on.</summary>
        private void ExecuteFunction(FunctionDescriptor function, Action<string> executing, Action next)
        {
            if (function == null)
            {
                next();
                return;
            }
            executing?.Invoke(function.Name.DisplayName);
            // The function is run by writing its InvokeValue to its invoke parameter; a document
            // without that parameter fails the load.
            var invokeParameter = _parameterDocument.FunctionParameter(function, function.InvokeParameterDescriptor.Name);
            if (invokeParameter == null)
            {
                Fail("The device has no function " + function.Name + ".");
                return;
            }
            // The next step runs only from the write callback, so the function completes before
            // any setting is written.
            invokeParameter.WriteValue(new TextValue(function.InvokeValue), didSucceed =>
            {
                if (didSucceed)
                    next();
                else
                    Fail("The function " + function.Name + " failed.");
            }, null);
        }

        private void WriteNextSetting()
        {
            // A true result means a write is under way and SettingWrittenToDevice resumes this
            // loop. A null _deviceSettings, as left by Dispose, stops a late callback.
            if (_deviceSettings == null || _deviceSettings.WriteNextSetting(SettingWrittenToDevice))
                return;
            // After the last write, any failed write ends the load before saving.
            if (_deviceSettings.WriteHasFailed)
            {
                Fail("Some settings could not be written to the device.");
                return;
            }
            SaveValues();
        }

        private void SettingWrittenToDevice(WriteSettingResult result, ParameterName parameterName)
        {
            SettingWritten?.Invoke(++_writtenCount);
            WriteNextSetting();
        }

        private void SaveValues()
        {
            // Without a save request or device support, saving is skipped and the load goes on to
            // the reset.
            if (!_saveValues || !_parameterDocument.SupportsSaveValues)
            {
                Reset();
                return;
            }
            Saving?.Invoke();
            // A successful save goes on to Reset. A disabled save waits for
            // ContinueWithEnableSaveValues when SaveValuesDisabled has a handler, and fails
            // otherwise. A save that needs confirmation waits for the same call, or saves at once
            // when ConfirmSaveValues has no handler.
            _parameterDocument.SaveValues(result => Reset(), Fail,
                (disabledMessage, confirmationMessage, enable) =>
                {
                    _enableSaveValues = enable;
                    if (SaveValuesDisabled != null)
                        SaveValuesDisabled(disabledMessage, confirmationMessage);
                    else
                        Fail(disabledMessage);
                },
                (confirmationMessage, save) =>
                {
                    _enableSaveValues = save;
                    if (ConfirmSaveValues != null)
                        ConfirmSaveValues(confirmationMessage);
                    else
                        save();
                },
                Fail);
        }

        /// <summary>
        /// Runs whichever action the device last handed back; before any such request it does
        /// nothing.
        /// </summary>
        public void ContinueWithEnableSaveValues()
        {
            _enableSaveValues?.Invoke();
        }

        /// <summary>A device whose I/O was locked for the load is reset to release it.</summary>
        private void Reset()
        {
            // Without locked I/O no reset is needed.
            if (!_ioLocked)
            {
                ExecuteFunction(PostLoadFunction, ExecutingPostLoadFunction, Finish);
                return;
            }
            IsResetting = true;
            Resetting?.Invoke();
            _parameterDocument.Session.Reset(result =>
            {
                IsResetting = false;
                // A device that offers no reset releases its I/O by itself (or on a power cycle).
                if (result == SessionRequestResult.Succeeded || result == SessionRequestResult.NotSupported)
                    ExecuteFunction(PostLoadFunction, ExecutingPostLoadFunction, Finish);
                else
                    Fail("The device could not be reset.");
            });
        }

        private void Finish()
        {
            // The callback is copied first because Dispose clears it.
            var finished = _loadFinished;
            Dispose();
            finished?.Invoke();
        }

        private void Fail(string failure)
        {
            var failed = _loadFailed;
            Dispose();
            failed?.Invoke(failure);
        }

        /// <summary>
        /// Aborts any write or conversion still running; after this, Finish and Fail report
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            _loadFinished = null;
            _loadFailed = null;
            _convertSettingsProcedure?.Dispose();
            _deviceSettings?.AbortWritingSettings();
            _deviceSettings = null;
        }
    }
}
