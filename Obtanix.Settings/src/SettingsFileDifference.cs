using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings.SettingsComparison;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// How a settings file (the other file) differs from a reference file: settings whose values
    /// differ, settings only one of them holds, and settings that could not be carried from one
    /// to the other. A conversion fills it as it builds the other file, for the target SID, from
    /// the reference (the original file).
    /// </summary>
    public partial class SettingsFileDifference
    {
        private readonly List<ValueDifference> _valueDifferences = new List<ValueDifference>();
        private readonly List<BaseNameDifference> _unmatchedReferenceSettings = new List<BaseNameDifference>();
        private readonly List<BaseNameDifference> _unmatchedOtherSettings = new List<BaseNameDifference>();
        private readonly List<string> _dataTypeDifferences = new List<string>();

        public SettingsFileDifference(string referenceFileName, string otherFileName)
        {
            ReferenceFileName = referenceFileName;
            OtherFileName = otherFileName;
        }

        public SettingsFileDifference(SettingsFile referenceFile, SettingsFile otherFile)
            : this(referenceFile.FilePath, otherFile.FilePath)
        {
            foreach (var parameter in referenceFile.GetParameterValueDifferences(otherFile))
                _valueDifferences.Add(ValueDifference.Create(otherFile.GetIParameter(parameter.Name), parameter));
            foreach (var name in otherFile.GetSettingsMissingFrom(referenceFile))
                _unmatchedReferenceSettings.Add(NameDifferenceFactory.BuildNameDifference(otherFile.GetIParameter(name), ReferenceFileName));
            foreach (var name in referenceFile.GetSettingsMissingFrom(otherFile))
                _unmatchedOtherSettings.Add(NameDifferenceFactory.BuildNameDifference(referenceFile.GetIParameter(name), OtherFileName));
        }

        public string OtherFileName { get; }

        public string ReferenceFileName { get; }

        public IList<ValueDifference> ValueDifferences => _valueDifferences;

        /// <summary>Settings of the other file that the reference file lacks (in a conversion, target settings the original has no value for).</summary>
        public IList<BaseNameDifference> UnmatchedReferenceSettings => _unmatchedReferenceSettings;

        /// <summary>Settings of the reference file that the other file lacks (in a conversion, original settings the target drops).</summary>
        public IList<BaseNameDifference> UnmatchedOtherSettings => _unmatchedOtherSettings;

        public bool HasUnmatchedReferenceSettings => _unmatchedReferenceSettings.Count > 0;

        /// <summary>The settings that could not be carried over, each with the reason.</summary>
        public IList<string> DataTypeDifferences => _dataTypeDifferences;

        public void AddReferenceSettingDifference(IParameterDescriptor descriptor, ISidDocument sidDocument, object value)
        {
            AddNameDifference(_unmatchedReferenceSettings, descriptor, value, ReferenceFileName);
        }

        public void AddOtherSettingDifference(IParameterDescriptor descriptor, object value)
        {
            AddNameDifference(_unmatchedOtherSettings, descriptor, value, OtherFileName);
        }

        private static void AddNameDifference(List<BaseNameDifference> differences, IParameterDescriptor descriptor, object value, string missingFileName)
        {
            if (!differences.Any(difference => difference.Descriptor.Name.Equals(descriptor.Name)))
                differences.Add(NameDifferenceFactory.BuildNameDifference(descriptor, value, missingFileName));
        }

        public void AddDataTypeDifference(IParameterDescriptor descriptor, Exception exception)
        {
            _dataTypeDifferences.Add(descriptor.Name.DisplayName + ": " + exception.Message);
        }

        /// <summary>Writes the differences as an HTML report.</summary>
        public void Export(string fileName, string numberFormat)
        {
            var formatter = new SettingsFileDifferenceFormatter(fileName, numberFormat, _valueDifferences.Count, ReferenceFileName, OtherFileName,
                _unmatchedReferenceSettings.Count + _unmatchedOtherSettings.Count);
            foreach (var valueDifference in _valueDifferences)
                valueDifference.Export(formatter, CultureInfo.CurrentCulture);
            foreach (var nameDifference in _unmatchedReferenceSettings.Concat(_unmatchedOtherSettings))
                nameDifference.Export(formatter);
            formatter.Close();
        }
    }
}
