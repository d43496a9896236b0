/*
 * Resolves setting names for a conversion library against two settings files: reads go to the
 * original file and writes go to the converted one. A regular expression splits a name that ends
 * in a bracketed index into an array name and an element index; plain names address basic
 * settings. GetTarget adds a missing target setting from the target SID's descriptors on first
 * use, so later reads and writes by that name find it in the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// What a conversion library sees of a conversion: the original file's settings to read and
    /// the converted file's settings to write, by name ("Name[3]" names an array element). A
    /// target setting that the converted file lacks is added from the target SID.
    /// </summary>
    internal class SettingsAccess : ISettingsAccess1, ISettingsAccess2
    {
        /// <summary>
        /// Greedy and anchored: "Gain[3]" gives "Gain" and 3, and "A[1][2]" gives "A[1]" and 2.
        /// </summary>
        private static readonly Regex ElementName = new Regex(@"^(.*)\[(\d+)\]$");

        private readonly SettingsFile _original;
        private readonly SettingsFile _target;
        private readonly ISidDocument _targetSidDocument;

        public SettingsAccess(SettingsFile original, SettingsFile target, ISidDocument targetSidDocument)
        {
            _original = original;
            _target = target;
            _targetSidDocument = targetSidDocument;
        }

        public ICollection<string> SourceSettingNames => _original.GetParameterNames();

        public string GetOriginalEnumeratedValue(string settingName) => GetOriginal(settingName).TextValue.AsString();

        public float GetOriginalFloat32Value(string settingName) => GetOriginal(settingName).TextValue.AsFloat();

        /// <summary>
        /// These writes are given no completion callback.
        /// </summary>
        public void SetValue(string settingName, float value) => ((IBasicParameter)GetTarget(settingName)).WriteValue(new TextValue(value), null, null);

        public void SetEnumeratedValue(string settingName, string value) => ((IBasicParameter)GetTarget(settingName)).WriteValue(new TextValue(value), null, null);

        public IBasicSetting1 GetSourceSetting(string settingName)
        {
            var element = ElementName.Match(settingName);
            if (element.Success)
                return new SourceArrayElementSetting1((IArrayParameter)_original.GetIParameter(new ParameterName(element.Groups[1].Value)), uint.Parse(element.Groups[2].Value, CultureInfo.InvariantCulture));
            // Plain names give a read-only setting.
            return new BasicSetting(GetOriginal(settingName), false);
        }

        public IBasicSetting1 GetTargetSetting(string settingName)
        {
            var element = ElementName.Match(settingName);
            if (element.Success)
                return new TargetArrayElementSetting1((IArrayParameter)GetTarget(element.Groups[1].Value), uint.Parse(element.Groups[2].Value, CultureInfo.InvariantCulture));
            return new BasicSetting((IBasicParameter)GetTarget(settingName), true);
        }

        private IBasicParameter GetOriginal(string settingName)
        {
            // An unknown name throws instead of returning null.
            return _original.Parameter(new ParameterName(settingName))
                ?? throw new ArgumentException("The original settings have no setting " + settingName + ".", nameof(settingName));
        }

        private IBasicOrArrayParameter GetTarget(string settingName)
        {
            var name = new ParameterName(settingName);
            // A setting already in the converted file is used as it is.
            if (_target.GetIParameter(name) is IBasicOrArrayParameter setting)
                return setting;
            // Basic descriptors are searched before array descriptors; a name that matches
            // neither, or matches a non-setting, throws.
            if (!((_targetSidDocument.ParameterDescriptors[name] ?? _targetSidDocument.ArrayDescriptors[name]) is ParameterDescriptor descriptor) || !descriptor.IsSetting)
                throw new ArgumentException(_targetSidDocument.Specification + " has no setting " + settingName + ".", nameof(settingName));
            // Added with the descriptor's initial value, so the conversion starts from that value.
            return (IBasicOrArrayParameter)_target.AddSetting(descriptor, descriptor.InitialValue, _targetSidDocument);
        }

        /// <summary>A basic setting as a primitive value; the original's settings are read only.</summary>
        private class BasicSetting : IBasicSetting1
        {
            private readonly IBasicParameter _parameter;
            private readonly bool _writable;

            public BasicSetting(IBasicParameter parameter, bool writable)
            {
                _parameter = parameter;
                _writable = writable;
            }

            public IConvertible Value
            {
                // Converts the text value to a primitive with the setting's basic data type
                // descriptor.
                get { return ((IBasicDataTypeDescriptor)_parameter.Descriptor.DataTypeDescriptor).ConvertToPrimitive(_parameter.TextValue); }
                set
                {
                    if (!_writable)
                        throw new InvalidOperationException("Cannot set source setting value!!!");
                    // The value goes through its invariant-culture text, so 2.5f is written as
                    // "2.5".
                    _parameter.WriteValue(_parameter.Descriptor.DataTypeDescriptor.CreateValue(Convert.ToString(value, CultureInfo.InvariantCulture)), null, null);
                }
            }
        }
    }
}
