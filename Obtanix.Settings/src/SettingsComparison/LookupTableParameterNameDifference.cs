/*
 * Comparison entry for lookup table parameters. It displays "<Table>", or "?" when hidden, and
 * keeps the full table value. CanMap accepts another table entry only if its array count matches
 * and its output and index texts parse under this descriptor. MapValue then rebuilds the table in
 * a settings file from those texts.
 */
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class LookupTableParameterNameDifference : BaseNameDifference
    {
        private readonly LookupTableDescriptor _descriptor;
        private TextValue LookupTableString = new TextValue("<Table>");

        public LookupTableParameterNameDifference(LookupTableDescriptor descriptor, LookupTableValue value, string otherFileName) : base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : LookupTableString;
            Value = value;
        }
        public LookupTableParameterNameDifference(LookupTableParameter parameter, string otherFileName) : base(parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            DisplayValue = parameter.IsHidden ? HiddenParamValue : LookupTableString;
            Value = parameter.Value;
        }

        public LookupTableValue Value { get; }

        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            // A source must be a table entry with a value, or nothing is checked further.
            if (other is LookupTableParameterNameDifference otherTable && otherTable.Value != null)
            {
                // If not same number of index and table parameters, can't map
                if (_descriptor.LookupTableArrayDescriptors.Count() != otherTable._descriptor.LookupTableArrayDescriptors.Count())
                {
                    return false;
                }

                // If output can't be parsed by descriptor, can't map
                if (!_descriptor.OutputArrayDescriptor.CanParse(otherTable.Value.OutputArray.TextValue))
                {
                    return false;
                }

                // If any index values can't be parsed by their descriptors, can't map
                for (int i = 0; i < _descriptor.IndexArrayDescriptors.Count(); i++)
                {
                    // Index array i of the other value is parsed with index descriptor i of this
                    // one. For two index arrays both are checked, and the first failure returns
                    // false.
                    if (!_descriptor.IndexArrayDescriptors[i].CanParse(otherTable.Value.IndexArrays[i].TextValue))
                    {
                        return false;
                    }
                }

                // Nothing was problematic, it's fine
                return true;
            }

            // A non-table entry, or one without a value, cannot be mapped.
            return false;
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            if (valueHolder is LookupTableParameterNameDifference otherTable)
            {
                var otherLkupTable = otherTable.Value;
                // The output text and each index array's text, in their original order, are passed
                // to AddSetting under this entry's descriptor.
                return settingsFile.AddSetting(_descriptor, otherLkupTable.OutputArray.TextValue, otherLkupTable.IndexArrays.Select(array => array.TextValue).ToList());
            }
            else
            {
                // Entries of other kinds yield null.
                return null;
            }
        }
    }
}
