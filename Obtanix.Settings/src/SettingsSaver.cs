/*
 * Reads a device's settings and records each one in a settings file, one setting per
 * SaveNextSetting call. A call dequeues the next setting, builds an update group holding it (or
 * each array of a lookup table) and starts the update. When the group completes, Read checks that
 * everything was read, adds the value to File and reports through the delegate. File and
 * SaveSettingsGroups must be set before the first call, which fixes the queue. Abort stops both
 * the queue and the running update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Saves a device's settings to a settings file, one setting per SaveNextSetting call: the
    /// setting is read from the device through an update group of the protocol, then added to
    /// the file with the value read. Bit and structure fields follow the settings they lie in.
    /// </summary>
    public class SettingsSaver
    {
        private readonly IEnumerable<IParameter> _settings;
        private readonly ISession _session;
        private readonly IApplicationProtocolFactory _applicationProtocolFactory;
        private Queue<IParameter> _pending;
        private IUpdateGroup _updateGroup;
        private bool _aborted;

        public SettingsSaver(ICollection parameters, ICollection arrayParameters, ICollection lookupTableParameters,
            ICollection logicManagerParameters, ICollection structureParameters, ISession session, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Bit and structure fields are queued after the other parameters and the structures,
            // so the settings they lie in are saved before them.
            _settings = parameters.Cast<IParameter>().Where(parameter => !IsField(parameter))
                .Concat(structureParameters.Cast<IParameter>())
                .Concat(parameters.Cast<IParameter>().Where(IsField))
                .Concat(arrayParameters.Cast<IParameter>())
                .Concat(lookupTableParameters.Cast<IParameter>())
                .Concat(logicManagerParameters.Cast<IParameter>())
                .ToList();
            _session = session;
            _applicationProtocolFactory = applicationProtocolFactory;
        }

        public ISettingsFile File { get; set; }

        /// <summary>With groups given, only the settings in one of them are saved.</summary>
        public ICollection<GroupDescriptor> SaveSettingsGroups { get; set; } = new List<GroupDescriptor>();

        public bool ReadFailed { get; private set; }

        /// <summary>Starts reading the next setting; false when none is left.</summary>
        public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
        {
            // The group filter is applied once, when the first call builds the queue; later
            // changes to SaveSettingsGroups have no effect.
            if (_pending == null)
                _pending = new Queue<IParameter>(_settings.Where(IsInSavedGroups));
            if (_aborted || _pending.Count == 0)
                return false;

            var setting = _pending.Dequeue();
            // The callback runs when the group's update ends; every setting is read at the default
            // priority.
            _updateGroup = _applicationProtocolFactory.CreateUpdateGroup(_session, BasicParameterValueCache.DefaultPriority, group => Read(group, setting, saveSettingDelegate));
            // A lookup table is read through its arrays, each a separate update value; any other
            // setting is itself the update value.
            foreach (var value in setting is LookupTableParameter table ? table.Value.Arrays.Cast<IUpdateValue>() : new[] { (IUpdateValue)setting })
                _updateGroup.Add(value, this);
            _updateGroup.UpdateParameters();
            return true;
        }

        public void Abort()
        {
            _aborted = true;
            // The running group is aborted too; if its callback still runs, Read returns before
            // saving or reporting.
            _updateGroup?.AbortUpdate();
        }

        private void Read(IUpdateGroup group, IParameter setting, SaveSettingDelegate saveSettingDelegate)
        {
            // The group is cleared first, even when aborted.
            group.Clear();
            if (_aborted)
                return;

            bool succeeded = false;
            try
            {
                // A setting that was not fully read is not saved. An exception from the file is
                // traced and counted as a failure. ReadFailed, once set, is not cleared here.
                succeeded = IsRead(setting) && Save(setting);
            }
            catch (Exception ex)
            {
                DeviceSettings.TraceSaveError(setting, setting.Name.DisplayName, ex.Message);
            }
            if (!succeeded)
                ReadFailed = true;
            saveSettingDelegate(succeeded, setting.Name);
        }

        private static bool IsRead(IParameter setting)
        {
            if (setting is LookupTableParameter table)
                return table.Value.Arrays.All(array => array.IsValued && !array.IsReadRestricted);
            return setting.IsValued && !setting.IsReadRestricted;
        }

        private bool Save(IParameter setting)
        {
            switch (setting)
            {
                // A field takes its value from the setting it lies in, which queue order has
                // already put in the file; a non-null result means success.
                case IBasicParameter basic when IsField(basic):
                    return File.AddDerivedSettingWithExistingBaseParameter(basic.Descriptor) != null;
                case IBasicOrArrayParameter basic:
                    // A file made from the SID's defaults holds the setting already: it takes the value read.
                    var held = File.AddSetting(basic.Descriptor, basic.TextValue, null);
                    (held as IBasicParameter)?.WriteValue(basic.TextValue, null, null);
                    (held as IArrayParameter)?.WriteValues(0, basic.TextValue.Elements, null, null);
                    return held != null;
                case LookupTableParameter table:
                    // The table is saved as its output array's value plus the values of its index
                    // arrays.
                    return File.AddSetting(table.Descriptor, table.OutputArray.TextValue, table.IndexArrays.Select(array => array.TextValue).ToList()) != null;
                case ILogicManagerParameter logicManager:
                    return File.AddSetting(logicManager.Descriptor, logicManager.Value) != null;
                case StructureParameter structure:
                    return File.AddSetting(structure.Descriptor, structure.TextValue) != null;
            }
            // Reached for types no case matches; the caller sees a failed save.
            Trace.WriteLine("Setting " + setting.Name + " of type " + setting.GetType().Name + " cannot be saved.", "Save Settings");
            return false;
        }

        private static bool IsField(IParameter parameter)
        {
            var descriptor = (parameter as IBasicParameter)?.Descriptor;
            return descriptor != null && (descriptor.IsBitField || descriptor is StructureFieldParameterDescriptor);
        }

        private bool IsInSavedGroups(IParameter setting)
        {
            // Null or empty means every setting is saved; otherwise a setting is kept when any
            // group includes its name.
            return SaveSettingsGroups == null || SaveSettingsGroups.Count == 0 || SaveSettingsGroups.Any(group => group.IncludesParameter(setting.Name));
        }
    }
}
