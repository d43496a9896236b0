using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using IUserMessages = Obtanix.SettingsConversion.IUserMessages;

namespace Obtanix.Settings
{
    /// <summary>
    /// Converts a settings file to a target SID with a conversion library: the new file first
    /// takes the values of the settings of the same name, then the library sets the values it
    /// converts. Target settings left without a value get their initial values and are handed to
    /// the settings editor, if there is one, before the converted file is reported.
    /// </summary>
    public class SettingsConversion
    {
        private readonly object _library;
        private readonly ISidDocument _targetSidDocument;
        private readonly SettingsFile _originalSettingsFile;
        private readonly ISettingsEditor _settingsEditor;

        public SettingsConversion(object library, ISidDocument targetSidDocument, SettingsFile originalSettingsFile, ISettingsEditor settingsEditor)
        {
            _library = library;
            _targetSidDocument = targetSidDocument;
            _originalSettingsFile = originalSettingsFile;
            _settingsEditor = settingsEditor;
        }

        public bool CanConvert => _library != null;

        /// <summary>
        /// <paramref name="settingsFilePath"/> is the original file's path; the converted file has
        /// no path until its user gives it one.
        /// </summary>
        public void Convert(string settingsFilePath, IUserMessages userMessages, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
        {
            var difference = new SettingsFileDifference(settingsFilePath, null);
            var target = new SettingsFile(_originalSettingsFile, _targetSidDocument, null, difference);
            var access = new SettingsAccess(_originalSettingsFile, target, _targetSidDocument);

            if (_library is ISettingsConversionLibrary1 library1)
                library1.Convert(_originalSettingsFile.SidSpecification, access, userMessages);
            else
                ((ISettingsConversionLibrary2)_library).Convert(_originalSettingsFile.SidSpecification, access, userMessages);

            if (difference.DataTypeDifferences.Count > 0)
            {
                conversionFailed("settings that cannot be converted: " + string.Join("; ", difference.DataTypeDifferences));
                return;
            }

            IList<IParameterDescriptor> missing = difference.UnmatchedReferenceSettings
                .Select(nameDifference => nameDifference.Descriptor)
                .Where(descriptor => target.GetIParameter(descriptor.Name) == null)
                .ToList();
            target.AddSettingsWithInitialValues(missing, _targetSidDocument);
            target.UpdatePartialFlag(!target.IncludesAllSettings(_targetSidDocument));

            if (missing.Count > 0 && _settingsEditor != null)
                _settingsEditor.EditSettings(target, missing, () => conversionFinished(target));
            else
                conversionFinished(target);
        }
    }
}
