/*
 * Describes how a lookup table parameter differs between an original and a target settings file.
 * The summary values are a fixed placeholder. Export picks the table shape from the original's
 * number of index arrays. It pairs original and target formatted values for each index array and
 * for the output array. It then renders either a two-dimensional table (one index array) or a
 * three-dimensional one (two index arrays).
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    public class LookupTableValueDifference : IValueDifference
    {
        const string LookupTableString = "<Table>";

        private readonly LookupTableParameter _targetParameter;
        private readonly LookupTableParameter _originalParameter;

        public LookupTableValueDifference(LookupTableParameter targetParameter, LookupTableParameter originalParameter)
        {
            _targetParameter = targetParameter;
            _originalParameter = originalParameter;
        }

        public string Name
        {
            get { return _targetParameter.Name.ToString(); }
        }

        public string Value1
        {
            get { return LookupTableString; }
        }

        public string Value2
        {
            get { return LookupTableString; }
        }

        public void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {   
            // The original table's index count picks the layout: exactly one gives the
            // two-dimensional rendering. Any other count takes the three-dimensional branch, which
            // reads the first two index arrays. The target's index arrays are read at the same
            // positions, so the target needs at least as many.
            if (_originalParameter.IndexArrays.Length == 1)
            {
                var originalIndex = _originalParameter.IndexArrays[0];
                var targetIndex = _targetParameter.IndexArrays[0];

                var originalOutput = _originalParameter.OutputArray;
                var targetOutput = _targetParameter.OutputArray;

                // Index values pair the original axis with the target axis, original first. The
                // target axis is read straight from the target parameter, which is the same array
                // as targetIndex.
                var targetIndexValues = CompositeValueFormatter.Convert(originalIndex.FormattedValues(formatter.NumberFormat, cultureInfo),
                    _targetParameter.IndexArrays[0].FormattedValues(formatter.NumberFormat, cultureInfo));

                var targetOutputValues = CompositeValueFormatter.Convert(originalOutput.FormattedValues(formatter.NumberFormat, cultureInfo),
                    targetOutput.FormattedValues(formatter.NumberFormat, cultureInfo));

                // Axis and output names and units are all taken from the original table.
                formatter.Render2DLookupTableParameterValueDifference(
                    _originalParameter.Name,
                    originalIndex.Name,
                    targetIndexValues,
                    originalIndex.Units,
                    originalOutput.Name,
                    targetOutputValues,
                    originalOutput.Units);
            }
            else
            {
                var originalIndex = _originalParameter.IndexArrays[0];
                var originalIndex2 = _originalParameter.IndexArrays[1];

                var targetIndex = _targetParameter.IndexArrays[0];
                var targetIndex2 = _targetParameter.IndexArrays[1];

                var originalOutput = _originalParameter.OutputArray;
                var targetOutput = _targetParameter.OutputArray;

                // Each axis is paired separately, so a change on either axis shows up in its own
                // value set.
                var targetIndexValues = CompositeValueFormatter.Convert(originalIndex.FormattedValues(formatter.NumberFormat, cultureInfo),
                    targetIndex.FormattedValues(formatter.NumberFormat, cultureInfo));

                var targetIndex2Values = CompositeValueFormatter.Convert(originalIndex2.FormattedValues(formatter.NumberFormat, cultureInfo),
                    targetIndex2.FormattedValues(formatter.NumberFormat, cultureInfo));

                // Output values are paired in the same original-then-target order as both index
                // axes.
                var targetOutputValues = CompositeValueFormatter.Convert(originalOutput.FormattedValues(formatter.NumberFormat, cultureInfo),
                    targetOutput.FormattedValues(formatter.NumberFormat, cultureInfo));

                // Argument order differs from the two-dimensional call: all names come first, then
                // each value set followed by its units. The output units here come from the target
                // table.
                formatter.Render3DLookupTableParameterValueDifference(
                    _originalParameter.Name,
                    originalIndex.Name,
                    originalIndex2.Name,
                    _originalParameter.OutputArray.Name,
                    targetIndexValues,
                    originalIndex.Units,
                    targetIndex2Values,
                    originalIndex2.Units,
                    targetOutputValues,
                    targetOutput.Units);
            }
        }
    }
}
