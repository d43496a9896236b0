/*
 * Drives the writing of a settings file's values to a device one setting at a time, in this order:
 * the parameters, then structures, arrays, lookup tables and logic managers. Each WriteNextSetting
 * call dequeues settings until one has a value in the file, starts its asynchronous write and
 * returns true. The outcome reaches the caller through the delegate, and WriteHasFailed stays set
 * once any write fails. SetSettingsFile must come before the first call, and calling it again
 * restarts the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writes the values of a settings file to a device, one setting per WriteNextSetting call:
    /// each device setting that the file holds takes the file's value. Bit and structure fields
    /// are written with the settings they lie in, and a lookup table array by array.
    /// </summary>
    public class SettingsLoader
    {
        private readonly List<IParameter> _settings;
        private ISettingsFile _settingsFile;
        private Queue<IParameter> _pending;
        private bool _aborted;

        public SettingsLoader(IParameterDocument parameterDocument, ICollection parameters, ICollection arrayParameters,
            ICollection lookupTableParameters, ICollection logicManagerParameters, ICollection structureParameters)
        {
            _settings = parameters.Cast<IParameter>()
                .Concat(structureParameters.Cast<IParameter>())
                .Concat(arrayParameters.Cast<IParameter>())
                .Concat(lookupTableParameters.Cast<IParameter>())
                .Concat(logicManagerParameters.Cast<IParameter>())
                .ToList();
        }

        public bool ExpectSaveValuesAfterLoad { get; set; }

        public bool WriteHasFailed { get; private set; }

        /// <summary>Writes only the settings whose file value differs from the initial value.</summary>
        public bool WriteNonDefaultSettingsOnly { get; set; }

        public void SetSettingsFile(ISettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
            _pending = null;
        }

        /// <summary>Starts writing the next setting the file holds; false when none is left.</summary>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            // The queue is built lazily, so after SetSettingsFile clears it the next call starts
            // again from the first setting.
            if (_pending == null)
                _pending = new Queue<IParameter>(_settings);

            while (!_aborted && _pending.Count > 0)
            {
                var setting = _pending.Dequeue();
                var source = _settingsFile.GetIParameter(setting.Name);
                // Skipped without a write: settings the file lacks or holds without a value, bit
                // and structure fields, and, with WriteNonDefaultSettingsOnly, values equal to
                // their initial value. Skipping continues within the same call, so one call starts
                // at most one write.
                if (source == null || !source.IsValued || IsField(setting) || (WriteNonDefaultSettingsOnly && !source.IsDifferentFromInitialValue))
                    continue;

                // Runs when the device answers; a refusal is traced and marks WriteHasFailed
                // before the caller's delegate hears the outcome.
                WriteFinishedDelegate written = didSucceed =>
                {
                    if (!didSucceed)
                    {
                        WriteHasFailed = true;
                        DeviceSettings.TraceWriteError(setting, setting.Name.DisplayName, "the device refused the value");
                    }
                    writeSettingDelegate(didSucceed ? WriteSettingResult.Success : WriteSettingResult.Failure, setting.Name);
                };
                try
                {
                    Write(setting, source, written);
                }
                catch (Exception ex)
                {
                    WriteHasFailed = true;
                    DeviceSettings.TraceWriteError(setting, setting.Name.DisplayName, ex.Message);
                    writeSettingDelegate(WriteSettingResult.Failure, setting.Name);
                }
                // True even after a synchronous failure, so the caller keeps calling until false.
                return true;
            }
            return false;
        }

        public void Abort()
        {
            // Checked only between settings: a write already started still completes and reports.
            // No later call writes anything, as the flag is not cleared here.
            _aborted = true;
        }

        private void Write(IParameter setting, IParameter source, WriteFinishedDelegate written)
        {
            switch (setting)
            {
                case IBasicParameter basic:
                    // The file's setting is cast to the same kind as the device setting; a
                    // mismatch throws InvalidCastException, which WriteNextSetting reports as a
                    // failure.
                    basic.WriteValue(((IBasicParameter)source).TextValue, written, null);
                    break;
                case IArrayParameter array:
                    array.WriteValues(0, ((IArrayParameter)source).TextValue.Elements, written, null);
                    break;
                case LookupTableParameter table:
                    WriteArrays(table.Value.Arrays, ((LookupTableParameter)source).Value.Arrays, 0, written);
                    break;
                case ILogicManagerParameter logicManager:
                    logicManager.WriteValue(((ILogicManagerParameter)source).Value, written, null);
                    break;
                case StructureParameter structure:
                    structure.WriteValue(((StructureParameter)source).TextValue, written, null);
                    break;
                default:
                    throw new NotSupportedException("Setting " + setting.Name + " of type " + setting.GetType().Name + " cannot be written.");
            }
        }

        private static void WriteArrays(IArrayParameter[] targets, IArrayParameter[] sources, int index, WriteFinishedDelegate written)
        {
            // Arrays are written one after another, each started from the previous one's
            // completion, and written is called once: true after the last array, false at the
            // first refusal. For three arrays, indices 0, 1 and 2 are written and index 3 reports
            // success; a table without arrays reports success at once.
            if (index == targets.Length)
            {
                written(true);
                return;
            }
            targets[index].WriteValues(0, sources[index].TextValue.Elements, didSucceed =>
            {
                if (didSucceed)
                    WriteArrays(targets, sources, index + 1, written);
                else
                    written(false);
            }, null);
        }

        private static bool IsField(IParameter parameter)
        {
            var descriptor = (parameter as IBasicParameter)?.Descriptor;
            // A basic parameter counts as a field when its descriptor marks a bit field or is a
            // structure field descriptor; other kinds never do.
            return descriptor != null && (descriptor.IsBitField || descriptor is StructureFieldParameterDescriptor);
        }
    }
}
