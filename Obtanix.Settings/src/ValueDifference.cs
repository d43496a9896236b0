/*
 * Pairs two settings whose values differ, for a list view and for export to a report. Create picks
 * the kind: arrays, lookup tables with the same number of index arrays, and logic managers with a
 * value on both sides get a CompositeValueDifference. That class hands text and export to a
 * kind-specific difference. Any other pair gets a plain ValueDifference. A plain difference
 * exports as a basic value difference when both sides are basic or structure settings, and
 * otherwise as a composite rendering of both parameters. GetText builds the text, and it is empty
 * when a setting holds no value.
 */
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
    /// <summary>
    /// A setting whose value differs between two files: Parameter1 is the other file's setting,
    /// Parameter2 the reference file's. Basic and structure settings are shown by their values;
    /// settings of different kinds in the two files are shown side by side.
    /// </summary>
    public class ValueDifference : IValueDifference
    {
        public ValueDifference(IParameter parameter1, IParameter parameter2)
        {
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        public IParameter Parameter1 { get; }

        public IParameter Parameter2 { get; }

        /// <summary>
        /// The name shown comes only from Parameter2, even if the two settings' names differ in
        /// display form.
        /// </summary>
        public string Name => Parameter2.Name.DisplayName;

        public virtual string Value1 => GetText(Parameter1);

        public virtual string Value2 => GetText(Parameter2);

        public virtual void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            // Both sides must be textual. A basic setting paired with an array falls to the
            // composite rendering, which receives the parameters themselves.
            if (IsTextual(Parameter1) && IsTextual(Parameter2))
                formatter.RenderBasicParameterValueDifference(Name, GetText(Parameter1, formatter.NumberFormat, cultureInfo), GetText(Parameter2, formatter.NumberFormat, cultureInfo));
            else
                formatter.RenderCompositeDataTypeDifference(Parameter1, Parameter2, cultureInfo);
        }

        /// <summary>The difference of two settings of the same name, by their kind.</summary>
        public static ValueDifference Create(IParameter parameter1, IParameter parameter2)
        {
            // The order of checks decides the kind. Lookup tables with different index counts, and
            // logic managers with a null value, fall through to a plain ValueDifference.
            if (parameter1 is ArrayParameter array1 && parameter2 is ArrayParameter array2)
                return new CompositeValueDifference(parameter1, parameter2, new ArrayValueDifference(array1, array2));
            if (parameter1 is LookupTableParameter table1 && parameter2 is LookupTableParameter table2 && table1.IndexArrays.Length == table2.IndexArrays.Length)
                return new CompositeValueDifference(parameter1, parameter2, new LookupTableValueDifference(table1, table2));
            if (parameter1 is ILogicManagerParameter logic1 && parameter2 is ILogicManagerParameter logic2 && logic1.Value != null && logic2.Value != null)
                return new CompositeValueDifference(parameter1, parameter2, new LogicManagerValueDifference(logic1, logic2));
            return new ValueDifference(parameter1, parameter2);
        }

        /// <summary>
        /// Basic and structure settings count as textual because GetText turns both into a single
        /// line.
        /// </summary>
        private static bool IsTextual(IParameter parameter) => parameter is IBasicParameter || parameter is StructureParameter;

        private static string GetText(IParameter parameter, string numberFormat = null, CultureInfo cultureInfo = null)
        {
            // A setting without a value yields an empty string before its kind is looked at.
            if (!parameter.IsValued)
                return string.Empty;
            switch (parameter)
            {
                case IBasicParameter basic:
                    // With no number format (the list view) the raw text is used. Export passes
                    // the formatter's format and culture.
                    return numberFormat == null ? basic.TextValue.ToString() : basic.ValueAsString(numberFormat, cultureInfo);
                case IArrayParameter array:
                    // Elements are joined by single spaces, so elements 1, 2.5 and 3 give "1 2.5
                    // 3".
                    return string.Join(" ", array.TextValue.Elements.Select(e => e.ToString()));
                case StructureParameter structure:
                    return string.Join(" ", structure.TextValue.Elements.Select(e => e.ToString()));
                default:
                    return parameter.ToString();
            }
        }
    }

    /// <summary>
    /// A difference of arrays, lookup tables or logic managers: lists show a placeholder, the
    /// report the values of both files.
    /// </summary>
    public class CompositeValueDifference : ValueDifference
    {
        /// <summary>
        /// The kind-specific difference that supplies both the texts and the export.
        /// </summary>
        private readonly IValueDifference _difference;

        public CompositeValueDifference(IParameter parameter1, IParameter parameter2, IValueDifference difference)
            : base(parameter1, parameter2)
        {
            _difference = difference;
        }

        /// <summary>
        /// These overrides replace GetText, so composite kinds never show their values through the
        /// base formatting.
        /// </summary>
        public override string Value1 => _difference.Value1;

        public override string Value2 => _difference.Value2;

        public override void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            // Export is fully delegated, and the base check for textual settings is not applied.
            _difference.Export(formatter, cultureInfo);
        }
    }
}
