/*
 * Describes how an array parameter differs between an original and a target settings file. Name
 * and both summary values are fixed, so the element-by-element comparison only appears in Export.
 * Export pairs the original and target formatted values and passes them, with the original's
 * units, to the formatter.
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    public class ArrayValueDifference : IValueDifference
    {
        /// <summary>
        /// A single placeholder is shown for both sides, since a whole array has no single text
        /// value.
        /// </summary>
        const string ArrayString = "<Array>";

        private readonly ArrayParameter _targetParameter;
        private readonly ArrayParameter _originalParameter;

        public ArrayValueDifference(ArrayParameter targetParameter, ArrayParameter originalParameter)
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
            get { return ArrayString; }
        }

        public string Value2
        {
            get { return ArrayString; }
        }

        public void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            // Both sides are formatted with the same number format and culture, so their paired
            // values render alike.
            formatter.RenderArrayParameterValueDifference(
                _targetParameter.Name,
                CompositeValueFormatter.Convert(_originalParameter.FormattedValues(formatter.NumberFormat, cultureInfo),
                    _targetParameter.FormattedValues(formatter.NumberFormat, cultureInfo)), _originalParameter.Units);
        }
    }
}
