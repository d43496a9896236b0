using System;
using System.IO;
using System.Linq;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using IUserMessages = Obtanix.SettingsConversion.IUserMessages;

namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// Converts settings into the specification of a target .sid file: each basic setting of the
    /// target, limited to the settings group when the target defines that group, takes the original
    /// value of the setting of the same name; a setting that the original lacks keeps its default.
    /// </summary>
    public class ConversionManager
    {
        private readonly ConverterData _converterData;
        private readonly ISettingsAccess2 _settingsAccess;
        private readonly IUserMessages _userMessages;

        public ConversionManager(ConverterData converterData, ISettingsAccess2 settingsAccess, IUserMessages userMessages)
        {
            _converterData = converterData;
            _settingsAccess = settingsAccess;
            _userMessages = userMessages;
        }

        /// <exception cref="IOException">The target .sid file cannot be read.</exception>
        /// <exception cref="FormatException">The target file is not a SID file.</exception>
        public void ConvertParameters()
        {
            using (var targetSid = new SidDocument(TargetSidPath))
            {
                var group = targetSid.GroupDescriptors[_converterData.SettingsGroup] as GroupDescriptor;
                var targetSettings = targetSid.Settings.OfType<ParameterDescriptor>()
                    .Where(descriptor => !(descriptor.DataTypeDescriptor is IArrayDescriptor))
                    .Where(descriptor => group == null || group.IncludesParameter(descriptor.Name));

                int converted = 0;
                foreach (var descriptor in targetSettings)
                {
                    var name = descriptor.Name.ToString();
                    if (!_settingsAccess.SourceSettingNames.Contains(name))
                    {
                        _userMessages.AddWarning(name + " is not in the original settings; it keeps its default value.");
                        continue;
                    }

                    try
                    {
                        _settingsAccess.GetTargetSetting(name).Value = _settingsAccess.GetSourceSetting(name).Value;
                        converted++;
                    }
                    catch (Exception ex)
                    {
                        _userMessages.AddError(name + " could not be converted: " + ex.Message);
                    }
                }

                _userMessages.AddInformation(converted + " settings (" + _converterData.SettingsGroup + ") converted from "
                    + _converterData.SourceSidSpecification + " to " + targetSid.Specification + ".");
            }
        }

        private string TargetSidPath
        {
            get
            {
                var folder = Path.GetDirectoryName(new Uri(typeof(ConversionManager).Assembly.CodeBase).LocalPath);
                return Path.Combine(folder, _converterData.TargetSidFile);
            }
        }
    }
}
