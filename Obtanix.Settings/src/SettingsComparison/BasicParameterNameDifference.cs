/*
 * Comparison entry for basic and array parameters, built either from a descriptor plus a text
 * value or from an existing parameter. Hidden parameters display "?" and arrays display "<Array>",
 * while Value always keeps the real text. CanMap checks whether another entry's text fits this
 * descriptor, and MapValue then adds that text to a settings file under this descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class BasicParameterNameDifference : BaseNameDifference
    {
        private readonly ParameterDescriptor _descriptor;
        private TextValue ArrayString = new TextValue("<Array>");

        public BasicParameterNameDifference(ParameterDescriptor descriptor, TextValue value, string otherFileName) : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;

            if (descriptor.IsHidden)
            {
                DisplayValue = HiddenParamValue;
            }
            else
            {
                // An array is summarised by its placeholder for display, but its full text is
                // still stored in Value.
                DisplayValue = descriptor.DataTypeDescriptor is ArrayDescriptor ? ArrayString : value;
            }

            Value = value;
        }
        public BasicParameterNameDifference(IBasicOrArrayParameter parameter, string otherFileName) : base(parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;

            if (parameter.Descriptor.IsHidden)
            {
                DisplayValue = HiddenParamValue;
            }
            else
            {
                DisplayValue = parameter.Descriptor.DataTypeDescriptor is ArrayDescriptor ? ArrayString : parameter.TextValue;
            }

            Value = parameter.TextValue;
        }

        public TextValue Value { get; }

        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            // Mapping needs the other entry to be basic as well, to carry a value, and to hold
            // text that this descriptor's data type can parse.
            return other is BasicParameterNameDifference otherBasic
                && otherBasic.Value != null
                && _descriptor.DataTypeDescriptor.CanParse(otherBasic.Value);
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            if (valueHolder is BasicParameterNameDifference otherBasic)
            {
                // First check if it's a bit parameter, then make sure there's a base parameter for it!
                if(_descriptor.IsBitField)
                {
                    // A bit-field setting relies on its base parameter, so if the file lacks that
                    // base setting it is first added from the SID document's descriptor.
                    ParameterName basicParamName = SettingsFile.GetBaseParameterName(_descriptor);
                    if (!settingsFile.SettingExists(basicParamName))
                    {
                        settingsFile.AddSetting(sidDocument.ParameterDescriptors[basicParamName] as ParameterDescriptor, sidDocument);
                    }
                }

                // The other entry's text is stored under this entry's descriptor, and the
                // resulting parameter is returned.
                return settingsFile.AddSetting(_descriptor, otherBasic.Value, sidDocument);
            }
            else
            {
                // An entry of a different kind yields null instead of an exception.
                return null;
            }
        }
    }
}
