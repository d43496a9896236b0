/*
 * Wraps a reference value and an optional second value, and renders them as one HTML table cell.
 * Convert builds formatters from lists, pairing entries by index. GetHtmlElement shows a plain
 * value when there is nothing to compare or both values match. Otherwise it nests a two-row table
 * that shows the two values one above the other.
 */
using System;
using System.Collections.Generic;
using HtmlGenerator;
using static HtmlGenerator.HtmlElementExtensions;
using tag = HtmlGenerator.Tag;

namespace Obtanix.DataExporter
{
    public class CompositeValueFormatter
    {
        private readonly string _referenceValue;
        private readonly string _otherValue;

        public CompositeValueFormatter(string referenceValue)
        {
            _referenceValue = referenceValue;
        }

        public CompositeValueFormatter(string referenceValue, string otherValue)
            : this(referenceValue)
        {
            _otherValue = otherValue;
        }

        /// <summary>
        /// Pairs entries by index. otherValues must hold at least as many items as referenceValues,
        /// or the indexer throws. Any extra items in otherValues are ignored.
        /// </summary>
        public static IList<CompositeValueFormatter> Convert(IList<string> referenceValues, IList<string> otherValues)
        {
            List<CompositeValueFormatter> formatters = new List<CompositeValueFormatter>();
            for (int i = 0; i < referenceValues.Count; i++)
            {
                formatters.Add(new CompositeValueFormatter(referenceValues[i], otherValues[i]));
            }
            return formatters;
        }

        public static IList<CompositeValueFormatter> Convert(IList<string> referenceValues)
        {
            List<CompositeValueFormatter> formatters = new List<CompositeValueFormatter>();
            for (int i = 0; i < referenceValues.Count; i++)
            {
                formatters.Add(new CompositeValueFormatter(referenceValues[i]));
            }
            return formatters;
        }

        internal HtmlElement GetHtmlElement(string className)
        {
            HtmlElement container = Tag.Td.WithClass(className);
            // A null _otherValue means single-value mode, and the null check short-circuits before
            // Equals. When _otherValue is set, _referenceValue must not be null, because Equals is
            // called on it.
            if (_otherValue == null || _referenceValue.Equals(_otherValue))
            {
                container.WithInnerText((HtmlText)_referenceValue);
            }
            else
            {
                // For differing values such as "5" and "7", "5" goes in the first row with class
                // File1DifferenceCell and "7" in the second with File2DifferenceCell.
                HtmlElement compareTable = Tag.Table;
                compareTable.Add(Tag.Tr.WithChild(Tag.Td.WithClass("File1DifferenceCell").WithInnerText((HtmlText)_referenceValue)));
                compareTable.Add(Tag.Tr.WithChild(Tag.Td.WithClass("File2DifferenceCell").WithInnerText((HtmlText)_otherValue)));
                container.Add(compareTable);
            }
            return container;
        }
    }
}
