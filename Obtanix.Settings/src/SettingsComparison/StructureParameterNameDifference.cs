/*
 * Comparison entry for structure parameters. It displays "<Structure>", or "?" when hidden, and
 * keeps the structure's text value. Another structure entry can be mapped into a settings file
 * when its text is non-null and parses under this descriptor's data type.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class StructureParameterNameDifference : BaseNameDifference
    {
        private readonly StructureParameterDescriptor _descriptor;
        private TextValue StructureValue = new TextValue("<Structure>");

        public StructureParameterNameDifference(StructureParameterDescriptor descriptor, TextValue value, string otherFileName) : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : StructureValue;
            Value = value;
        }
        public StructureParameterNameDifference(StructureParameter parameter, string otherFileName) : base(parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            DisplayValue = parameter.IsHidden ? HiddenParamValue : StructureValue;
            Value = parameter.TextValue;
        }

        public TextValue Value { get; }

        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            // Mapping needs the other entry to be a structure entry, to carry text, and to hold
            // text that this descriptor's data type can parse.
            return other is StructureParameterNameDifference otherStructure
                && otherStructure.Value != null
                && _descriptor.DataType.CanParse(otherStructure.Value);
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            if (valueHolder is StructureParameterNameDifference otherBasic)
            {
                // The SID document is passed along with the text, so AddSetting receives it for
                // the structure setting.
                return settingsFile.AddSetting(_descriptor, sidDocument, otherBasic.Value);
            }
            else
            {
                // Entries of other kinds yield null.
                return null;
            }
        }
    }
}
