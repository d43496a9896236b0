/*
 * Renders settings parameters into the HTML document held by the base class. Basic and
 * logic-manager parameters become rows of a shared table that is created on first use, while array
 * and lookup-table parameters each add their own tables directly to the body. Each row starts with
 * one cell per part from GetParameterNamespaces, padded with blank cells up to the configured
 * count so that columns line up. After any array-style parameter, the shared table reference is
 * cleared, so body order follows call order. Close writes the result, so it must come after all
 * Render calls.
 */
using HtmlGenerator;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataExporter
{
    public class HtmlTabularSettingsFormatter : HtmlSettingsFileFormatter, IExportFormatter
    {
        /// <summary>
        /// Number of leading name cells a row is padded to. A name with more parts than this is
        /// written out in full with no padding, so its row is wider than the others.
        /// </summary>
        private readonly int _maxNamespaceCount;

        /// <summary>
        /// Table that basic and logic-manager rows go into. When it is null, the next access to
        /// ParametersTable creates a new table.
        /// </summary>
        private HtmlElement _parametersTable;

        public HtmlTabularSettingsFormatter(string exportFilePath, int maxNamespaceCount)
            : base(exportFilePath, HtmlStyle.GetSettingsFileStyle())
        {
            _maxNamespaceCount = maxNamespaceCount;
        }

        internal HtmlElement ParametersTable
        {
            get
            {
                // The table is appended to the body when it is created, so it sits after any array
                // tables rendered before its first row.
                if (_parametersTable == null)
                {
                    _parametersTable =
                        Tag.Table
                        .WithAttribute(Attribute.Border("0"))
                        .WithAttribute(Attribute.CellSpacing("0"));

                    _htmlDocument.Body.Add(_parametersTable);
                }

                return _parametersTable;
            }
        }

        public void Close()
        {
            SaveHtmlDocument();
        }

        public void RenderArrayParameter(ParameterName name, string[] values, string units)
        {
            // Order matters here. The staircase of name parts goes into the body first, and then
            // the placeholder goes below it, with the value table in the last cell of the
            // placeholder's single row.
            AddArrayParameterTemplate(name);
            var parameterElement = CreateArrayElementPlaceholder(name);
            var tableElement = CreateArrayTable(name, CompositeValueFormatter.Convert(values), units);
            parameterElement.LastElement.Add(Tag.Td.WithChild(tableElement));

            // Without this reset, later basic rows would land in a table above this array output
            // and break call order.
            _parametersTable = null;
            _htmlDocument.Body.Add(parameterElement);
        }

        public void RenderBasicParameter(ParameterName name, string value, string units)
        {
            var parameterElement = CreateParameterNameRow(name);
            parameterElement.Add(Tag.Td.WithInnerText(value).WithAttribute(Attribute.Width(BasicParameterNameCellWidth)).WithClass("BasicParameter"));
            // A null unit becomes an empty cell, so the row still has the same number of columns.
            parameterElement.Add(Tag.Td.WithInnerText(units ?? string.Empty));

            ParametersTable.Add(parameterElement);
        }

        /// <summary>
        /// Same as the three-argument overload, with an empty units cell.
        /// </summary>
        public void RenderBasicParameter(ParameterName name, string value)
        {
            RenderBasicParameter(name, value, string.Empty);
        }

        public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
        {
            // The fourth argument of AddHeader is always passed as null from this formatter.
            AddHeader(mainHeading, headerTable, additionalText, null);
        }

        public void RenderLogicManagerParameter(
            ParameterName name,
            string logicValue,
            string delayOnText,
            string delayOnValue,
            string delayOffText,
            string delayOffValue,
            string delayUnits)
        {
            // The name row gets a header class. Its logic value spans two columns, so the row
            // lines up with the delay rows below, which have a value cell and a units cell.
            var parameterElement = CreateParameterNameRow(name, "LogicManagerHeader");
            parameterElement.Add(
                Tag.Td
                .WithInnerText(logicValue)
                .WithAttribute(Attribute.Width(BasicParameterNameCellWidth))
                .WithClass("LogicManagerLeftCell")
                .WithAttribute(Attribute.ColSpan("2")));

            ParametersTable.Add(parameterElement);
            // Both delay rows use the same units.
            ParametersTable.Add(CreateLogicManagerDelayRow(delayOnText, delayOnValue, delayUnits));
            ParametersTable.Add(CreateLogicManagerDelayRow(delayOffText, delayOffValue, delayUnits));
        }

        public void RenderLookupTable2DParameter(
            ParameterName indexName,
            string[] indexValues,
            string indexUnits,
            ParameterName outputName,
            string[] outputValues,
            string outputUnits)
        {
            // Follows the same pattern as RenderArrayParameter, with the staircase and placeholder
            // built from the output name.
            AddArrayParameterTemplate(outputName);
            var parameterElement = CreateArrayElementPlaceholder(outputName);

            var tableElement = Create2DLookupTable(
                indexName,
                CompositeValueFormatter.Convert(indexValues),
                indexUnits,
                outputName,
                CompositeValueFormatter.Convert(outputValues),
                outputUnits);

            parameterElement.LastElement.Add(Tag.Td.WithChild(tableElement));

            // Starts a fresh shared table for later basic rows.
            _parametersTable = null;
            _htmlDocument.Body.Add(parameterElement);
        }

        public void RenderLookupTable3DParameter(
            ParameterName vertIndexName,
            string[] vertIndexValues,
            string vertIndexUnits,
            ParameterName horzIndexName,
            string[] horzIndexValues,
            string horzIndexUnits,
            ParameterName outputName,
            string[] outputValues,
            string outputUnits)
        {
            // Follows the same pattern as the 2D case, with the staircase and placeholder keyed on
            // the output name.
            AddArrayParameterTemplate(outputName);
            var parameterElement = CreateArrayElementPlaceholder(outputName);

            var tableElement = Create3DLookupTable(
                vertIndexName,
                CompositeValueFormatter.Convert(vertIndexValues),
                vertIndexUnits,
                horzIndexName,
                CompositeValueFormatter.Convert(horzIndexValues),
                horzIndexUnits,
                outputName,
                CompositeValueFormatter.Convert(outputValues),
                outputUnits);

            parameterElement.LastElement.Add(Tag.Td.WithChild(tableElement));

            // Starts a fresh shared table for later basic rows.
            _parametersTable = null;
            _htmlDocument.Body.Add(parameterElement);
        }

        /// <summary>
        /// Appends the final sub-name after the namespace cells. The optional class is applied only
        /// when it is not blank.
        /// </summary>
        private HtmlElement CreateParameterNameRow(ParameterName name, string parameterNameClass = "")
        {
            var row = CreateParameterNameRowTemplate(name);

            var parameterNameCell = Tag.Td.WithInnerText(name.LastSubName);
            if (!string.IsNullOrWhiteSpace(parameterNameClass))
            {
                parameterNameCell.WithClass(parameterNameClass);
            }

            row.Add(parameterNameCell);

            return row;
        }

        /// <summary>
        /// Example with _maxNamespaceCount 3: parts [A, B] give cells A, B and one blank padding
        /// cell, while parts [A, B, C, D] give four cells and no padding. Padding cells use
        /// BasicParameterNameCellWidth, and name cells use ParameterNameCellWidth.
        /// </summary>
        private HtmlElement CreateParameterNameRowTemplate(ParameterName name)
        {
            HtmlElement row = Tag.Tr;
            IEnumerable<string> names = GetParameterNamespaces(name);
            // Count() and ElementAt enumerate the sequence on every call inside the loop.
            if (names.Count() > _maxNamespaceCount)
            {
                foreach (string n in names)
                {
                    row.Add(Tag.Td.WithInnerText(n).WithAttribute(Attribute.Width(ParameterNameCellWidth)).WithClass("ParameterName"));
                }
            }
            else
            {
                for (int i = 0; i < _maxNamespaceCount; i++)
                {
                    if (names.Count() > i)
                    {
                        row.Add(Tag.Td.WithInnerText(names.ElementAt(i)).WithAttribute(Attribute.Width(ParameterNameCellWidth)).WithClass("ParameterName"));
                    }
                    else
                    {
                        row.Add(Tag.Td.WithAttribute(Attribute.Width(BasicParameterNameCellWidth)));
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Builds a diagonal of name parts in which row i has i blank cells before part i. For
        /// parts [A, B, C], the rows are: A; blank, B; blank, blank, C.
        /// </summary>
        private void AddArrayParameterTemplate(ParameterName name)
        {
            var table = Tag.Table.WithAttribute(Attribute.Border("0")).WithAttribute(Attribute.CellSpacing("0"));

            var parameterNames = GetParameterNamespaces(name);

            for (int i = 0; i < parameterNames.Count(); i++)
            {
                var row = Tag.Tr;

                if (i > 0)
                {
                    for (int j = 0; j < i; j++)
                    {
                        row.Add(Tag.Td.WithAttribute(Attribute.Width(BasicParameterNameCellWidth)));
                    }
                }

                row.Add(
                    Tag.Td
                    .WithAttribute(Attribute.Width(BasicParameterNameCellWidth))
                    .WithClass("ParameterName")
                    .WithInnerText(parameterNames.ElementAt(i)));

                table.Add(row);
            }

            _htmlDocument.Body.Add(table);
        }

        /// <summary>
        /// Returns a table with one row holding one blank cell fewer than the number of entries in
        /// name.AsArray. For example, three entries give two blank cells, so the cell the caller
        /// adds lands in the third column.
        /// </summary>
        private HtmlElement CreateArrayElementPlaceholder(ParameterName name)
        {
            var tableElement = Tag.Table;
            var rowElement = Tag.Tr;

            for (int i = 0; i < name.AsArray.Count() - 1; i++)
            {
                rowElement.Add(Tag.Td.WithAttribute(Attribute.Width(BasicParameterNameCellWidth)));
            }

            tableElement.Add(rowElement);
            return tableElement;
        }

        /// <summary>
        /// Pads with _maxNamespaceCount blank cells, then adds text, value and units cells. This
        /// gives the same column count as a name row plus its two-column logic value, provided the
        /// name did not exceed the padding count.
        /// </summary>
        private HtmlElement CreateLogicManagerDelayRow(string delayText, string delayValue, string delayUnits)
        {
            var row = Tag.Tr;

            for (int i = 0; i < _maxNamespaceCount; i++)
            {
                row.Add(Tag.Td.WithAttribute(Attribute.Width(BasicParameterNameCellWidth)));
            }

            row.Add(
                Tag.Td
                .WithAttribute(Attribute.Width(BasicParameterNameCellWidth))
                .WithAttribute(Attribute.Class("LogicManagerLeftCell"))
                .WithInnerText(delayText));

            row.Add(
                Tag.Td
                .WithAttribute(Attribute.Width(BasicParameterNameCellWidth))
                .WithAttribute(Attribute.Class("LogicManagerRightCell"))
                .WithInnerText(delayValue));

            row.Add(
                Tag.Td
                .WithAttribute(Attribute.Class("LogicManagerLeftCell"))
                .WithInnerText(delayUnits));

            return row;
        }
    }
}
