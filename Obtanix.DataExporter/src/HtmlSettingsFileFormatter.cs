/*
 * Builds HTML tables that show parameter values as a one-row array, a two-column lookup list or a
 * two-axis lookup grid. Concrete settings formatters derive from this class. Every table gets the
 * Table class, and header cells take a style chosen by the caller; the shorter overloads pass
 * LookupTableHeaderStyleName. Value cells come from CompositeValueFormatter.GetHtmlElement. Header
 * labels join the last part of the ParameterName with a unit suffix from
 * GetArrayParameterNameUnits, and the grid's vertical axis label is stacked one character per line
 * by GetRotatedText.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlGenerator;
using Obtanix.Sid.Descriptors;
using static HtmlGenerator.HtmlElementExtensions;

namespace Obtanix.DataExporter
{
    public abstract class HtmlSettingsFileFormatter : HtmlFileFormatter
    {
        public const string ZeroTextValue = "0";
        public const string ParameterNameCellWidth = "200";
        public const string BasicParameterNameCellWidth = "100";

        /// <summary>
        /// The constructor is internal, so derived formatters must live in this assembly or one it
        /// exposes internals to; both arguments go unchanged to the HtmlFileFormatter base.
        /// </summary>
        internal HtmlSettingsFileFormatter(string exportFilePath, string htmlFileStyle)
            : base(exportFilePath, htmlFileStyle)
        {
        }

        protected internal HtmlElement CreateArrayTable(ParameterName name, IList<CompositeValueFormatter> compositeValues, string units)
        {
            return CreateArrayTable(name, compositeValues, units, HtmlStyle.LookupTableHeaderStyleName);
        }

        /// <summary>
        /// Produces two rows: a header cell spanning one column per value, then one row holding
        /// every value in list order. For three values with units "kPa" the header spans 3 columns
        /// and reads the last name part followed by " (kPa)"; with no values the colspan is "0".
        /// </summary>
        protected internal HtmlElement CreateArrayTable(ParameterName name, IList<CompositeValueFormatter> compositeValues, string units, string headerStyle)
        {
            var tableNode = Tag.Table.WithClass(HtmlStyle.TableStyleName);
            tableNode.Add(
                Tag.Tr.WithChild(Tag.Td.WithClass(headerStyle)
                    .WithAttribute(Attribute.ColSpan(compositeValues.Count.ToString()))
                    .WithInnerText(name.LastSubName + GetArrayParameterNameUnits(units))));

            var row = Tag.Tr;
            foreach (var cell in compositeValues)
            {
                row.Add(cell.GetHtmlElement(HtmlStyle.LookupTableCellStyleName));
            }

            tableNode.Add(row);

            return tableNode;
        }

        protected internal HtmlElement Create2DLookupTable(ParameterName indexName, IList<CompositeValueFormatter> indexValues, string indexUnits,
            ParameterName outputName, IList<CompositeValueFormatter> outputValues, string outputUnits)
        {
            return Create2DLookupTable(indexName, indexValues, indexUnits, outputName, outputValues, outputUnits, HtmlStyle.LookupTableHeaderStyleName);
        }

        /// <summary>
        /// Lays values out vertically: a two-cell header row (index name, output name), then one
        /// row per index value paired with the output at the same position. Rows are driven by
        /// indexValues, so outputs beyond its count are not shown.
        /// </summary>
        protected internal HtmlElement Create2DLookupTable(ParameterName indexName, IList<CompositeValueFormatter> indexValues, string indexUnits,
           ParameterName outputName, IList<CompositeValueFormatter> outputValues, string outputUnits, string headerStyle)
        {
            var tableNode = Tag.Table.WithClass(HtmlStyle.TableStyleName);
            tableNode.Add(
                Tag.Tr.WithChild(Tag.Td.WithClass(headerStyle).WithInnerText(indexName.LastSubName + GetArrayParameterNameUnits(indexUnits)))
                    .WithChild(Tag.Td.WithClass(headerStyle).WithInnerText(outputName.LastSubName + GetArrayParameterNameUnits(outputUnits)))
            );

            for (var i = 0; i < indexValues.Count; i++)
            {
                var row = Tag.Tr;
                row.Add(indexValues[i].GetHtmlElement(HtmlStyle.LookupTableCellStyleName));
                // A shorter outputValues list still yields a blank second cell, so every row keeps
                // two columns under the two headers.
                if (outputValues.Count > i)
                {
                    row.Add(outputValues[i].GetHtmlElement(HtmlStyle.LookupTableCellStyleName));
                }
                else
                {
                    row.Add(Tag.Td.WithClass(HtmlStyle.LookupTableCellStyleName).WithInnerText(string.Empty));
                }

                tableNode.Add(row);
            }

            return tableNode;
        }

        protected HtmlElement Create3DLookupTable(ParameterName vertIndexName, IList<CompositeValueFormatter> vertIndexValues, string vertIndexUnits,
            ParameterName horzIndexName, IList<CompositeValueFormatter> horzIndexValues, string horzIndexUnits,
            ParameterName outputName, IList<CompositeValueFormatter> outputValues, string outputUnits)
        {
            return Create3DLookupTable(vertIndexName, vertIndexValues, vertIndexUnits, horzIndexName, horzIndexValues, horzIndexUnits, outputName, outputValues, outputUnits,
                HtmlStyle.LookupTableHeaderStyleName);
        }

        /// <summary>
        /// Column 1 holds the rotated vertical axis label, column 2 the vertical index values, then
        /// one column per horizontal index value. The top-left corner cell spans both label columns
        /// and the first two rows, so the second row only needs the horizontal index cells. A
        /// closing row puts the output name under the data columns.
        /// </summary>
        protected HtmlElement Create3DLookupTable(ParameterName vertIndexName, IList<CompositeValueFormatter> vertIndexValues, string vertIndexUnits,
            ParameterName horzIndexName, IList<CompositeValueFormatter> horzIndexValues, string horzIndexUnits,
            ParameterName outputName, IList<CompositeValueFormatter> outputValues, string outputUnits, string headerStyle)
        {
            var tableNode = Tag.Table.WithClass(HtmlStyle.TableStyleName);
            tableNode.Add(
                Tag.Tr.WithChild(Tag.Td.WithClass(headerStyle).WithAttribute(Attribute.ColSpan("2")).WithAttribute(Attribute.RowSpan("2")))
                    .WithChild(Tag.Td.WithClass(headerStyle).WithInnerText(horzIndexName.LastSubName + GetArrayParameterNameUnits(horzIndexUnits))
                    .WithAttribute(Attribute.ColSpan(horzIndexValues.Count.ToString())))
            );

            var horizontalIndexRow = Tag.Tr;
            foreach (var cell in horzIndexValues)
            {
                horizontalIndexRow.Add(cell.GetHtmlElement(HtmlStyle.LookupTableIndexStyleName));
            }

            tableNode.Add(horizontalIndexRow);

            // This cell spans all data rows, so it is attached only to the first data row; if
            // vertIndexValues is empty this row is never added and the vertical label does not
            // appear.
            var firstRow = Tag.Tr;
            firstRow.Add(Tag.Td.WithAttribute(Attribute.RowSpan(vertIndexValues.Count.ToString())).WithAttribute(Attribute.Width("1"))
                .WithClass(headerStyle).WithChild(Tag.Div.WithInnerText(GetRotatedText(vertIndexName.LastSubName + GetArrayParameterNameUnits(vertIndexUnits)))));

            for (var row = 0; row < vertIndexValues.Count; row++)
            {
                HtmlElement tableRow = null;
                if (row == 0)
                {
                    tableRow = firstRow;
                }
                else
                {
                    tableRow = Tag.Tr;
                }

                tableRow.Add(vertIndexValues[row].GetHtmlElement(HtmlStyle.LookupTableIndexStyleName));

                for (var column = 0; column < horzIndexValues.Count; column++)
                {
                    // A full set of vert × horz outputs is read row-major: with 3 rows and 4
                    // columns, row 1 column 2 takes outputValues[1*4+2] = outputValues[6].
                    if (outputValues.Count == (vertIndexValues.Count * horzIndexValues.Count))
                    {
                        tableRow.Add(outputValues[row * horzIndexValues.Count + column].GetHtmlElement(HtmlStyle.LookupTableCellStyleName));
                    }
                    else if (column == (horzIndexValues.Count - 1) || row == (vertIndexValues.Count - 1))
                    {
                        tableRow.Add(Tag.Td.WithClass(HtmlStyle.LookupTableCellStyleName).WithInnerText(string.Empty));
                    }
                    else
                    {
                        tableRow.Add(outputValues[(row * (horzIndexValues.Count - 1)) + column].GetHtmlElement(HtmlStyle.LookupTableCellStyleName));
                    }
                }

                tableNode.Add(tableRow);
            }

            tableNode.Add(Tag.Tr
                .WithChild(Tag.Td.WithClass(headerStyle).WithAttribute(Attribute.ColSpan("2")))
                .WithChild(Tag.Td.WithAttribute(Attribute.ColSpan(horzIndexValues.Count.ToString())).WithClass(headerStyle)
                    .WithInnerText(outputName.LastSubName + GetArrayParameterNameUnits(outputUnits))));

            return tableNode;
        }

        /// <summary>
        /// Returns every part of the name except the last one, which the table headers show through
        /// LastSubName; a one-part name yields an empty sequence.
        /// </summary>
        protected internal IEnumerable<string> GetParameterNamespaces(ParameterName name)
        {
            return name.AsArray.Take(name.AsArray.Length - 1);
        }

        /// <summary>
        /// A null unit gives no suffix; any other value, including an empty string, is wrapped as "
        /// (units)".
        /// </summary>
        protected internal string GetArrayParameterNameUnits(string units)
        {
            return units == null ? string.Empty : $" ({units})";
        }

        /// <summary>
        /// Puts each character on its own line so the label reads top to bottom in the narrow cell:
        /// "kPa" becomes "k\nP\na". The final ToString drops the trailing newline, and it needs
        /// non-empty text, since empty text would ask for a length of -1.
        /// </summary>
        protected internal string GetRotatedText(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                sb.Append(c);
                sb.Append("\n");
            }

            return sb.ToString(0, sb.Length - 1);
        }
    }
}
