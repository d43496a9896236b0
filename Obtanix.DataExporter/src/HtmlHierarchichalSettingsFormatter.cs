/*
 * Renders parameters as an indented tree in HTML. Each parameter's namespace path is compared with
 * the previously rendered one, kept in PreviousNamespaces, so only the levels that change get new
 * heading rows. Basic and logic-manager parameters share a parameter table that is created lazily
 * and reused across consecutive calls. Array and lookup-table parameters put their headings and
 * nested table straight into the body, then reset that shared table, so the next basic parameter
 * starts a fresh table below them. Each Render method sets PreviousNamespaces last, so call order
 * shapes the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlGenerator;
using static HtmlGenerator.HtmlElementExtensions;
using tag = HtmlGenerator.Tag;
using attribute = HtmlGenerator.Attribute;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.DataAccess.Formatters;

namespace Obtanix.DataExporter
{
    public class HtmlHierarchichalSettingsFormatter : HtmlSettingsFileFormatter, IExportFormatter
    {
        /// <summary>
        /// Null means the next ParametersTable access creates a new table and appends it to the
        /// body.
        /// </summary>
        private HtmlElement _parametersTable;

        public HtmlHierarchichalSettingsFormatter(string exportFilePath)
            : base(exportFilePath, HtmlStyle.GetSettingsFileStyle())
        {
        }

        /// <summary>
        /// The table is created and appended on first access, so it always lands after whatever the
        /// body already holds, such as a preceding array table.
        /// </summary>
        internal HtmlElement ParametersTable
        {
            get
            {
                if(_parametersTable == null)
                {
                    _parametersTable = tag.Table.WithAttribute(attribute.Border("0"));
                    _htmlDocument.Body.Add(_parametersTable);
                }
                return _parametersTable;
            }
        }

        public void Close()
        {
            SaveHtmlDocument();
        }

        /// <summary>
        /// Holds the namespace path of the last rendered parameter. While it is null, every level
        /// of the next name gets a heading row.
        /// </summary>
        public string[] PreviousNamespaces
        {
            get;
            set;
        }

        /// <summary>
        /// The hierarchy is built first because it compares against PreviousNamespaces, which this
        /// method updates only at the end.
        /// </summary>
        public void RenderArrayParameter(ParameterName name, string[] values, string units)
        {
            HtmlElement nameHierarchy = CreateArrayParameterNameHierarchy(name);
            IEnumerable<string> namespaces = GetParameterNamespaces(name);
            HtmlElement arrayTable = CreateArrayTable(name, CompositeValueFormatter.Convert(values), units);
            // The returned table holds only an indent row with one empty cell per namespace level,
            // so the array table sits to the right of those cells.
            nameHierarchy.LastElement.Add(tag.Td.WithChild(arrayTable));

            _htmlDocument.Body.Add(nameHierarchy);
            // Clearing the shared table makes the next basic parameter open a new table after this
            // array, instead of appending to one above it.
            _parametersTable = null;

            PreviousNamespaces = namespaces.ToArray();
        }

        public void RenderBasicParameter(ParameterName name, string value, string units)
        {
            HtmlElement nameHierarchy = CreateParameterNameHierarchy(name);
            IEnumerable<string> namespaces = GetParameterNamespaces(name);

            // The row ends up as the empty indent cells, then the leaf name, then the value, then
            // the units. Null units become an empty cell.
            nameHierarchy.Add(tag.Td.WithInnerText((HtmlText)name.LastSubName));
            nameHierarchy.Add(tag.Td.WithInnerText((HtmlText)value).WithAttribute(attribute.Width(BasicParameterNameCellWidth)).WithClass("BasicParameter"));
            nameHierarchy.Add(tag.Td.WithInnerText((HtmlText)(units == null ? string.Empty : units)));

            ParametersTable.Add(nameHierarchy);

            PreviousNamespaces = namespaces.ToArray();
        }

        public void RenderBasicParameter(ParameterName name, string value)
        {
            RenderBasicParameter(name, value, string.Empty);
        }

        public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
        {
            AddHeader(mainHeading, headerTable, additionalText, "HeaderText");
        }

        /// <summary>
        /// Adds a name row holding the logic value, then two delay rows. Each delay row has the
        /// same number of indent cells, so its text lines up under the leaf name and its value
        /// under the logic value.
        /// </summary>
        public void RenderLogicManagerParameter(ParameterName name, string logicValue, string delayOnText, string delayOnValue, string delayOffText, string delayOffValue, string delayUnits)
        {
            IEnumerable<string> namespaces = GetParameterNamespaces(name);

            HtmlElement nameHierarchy = CreateParameterNameHierarchy(name);
            nameHierarchy.Add(tag.Td.WithInnerText((HtmlText)name.LastSubName));
            nameHierarchy.Add(tag.Td.WithInnerText((HtmlText)logicValue));
            ParametersTable.Add(nameHierarchy);

            ParametersTable.Add(CreateLogicManagerDelayRow(namespaces, delayOnText, delayOnValue, delayUnits));
            ParametersTable.Add(CreateLogicManagerDelayRow(namespaces, delayOffText, delayOffValue, delayUnits));

            PreviousNamespaces = namespaces.ToArray();
        }

        /// <summary>
        /// Follows the same pattern as RenderArrayParameter. The headings and indentation come from
        /// outputName, not indexName.
        /// </summary>
        public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits, ParameterName outputName, string[] outputValues, string outputUnits)
        {
            HtmlElement nameHierarchy = CreateArrayParameterNameHierarchy(outputName);
            IEnumerable<string> namespaces = GetParameterNamespaces(outputName);
            HtmlElement lookupTable = 
                Create2DLookupTable(
                    indexName, CompositeValueFormatter.Convert(indexValues), indexUnits, 
                    outputName, CompositeValueFormatter.Convert(outputValues), outputUnits);
            nameHierarchy.LastElement.Add(tag.Td.WithChild(lookupTable));

            _htmlDocument.Body.Add(nameHierarchy);
            _parametersTable = null;

            PreviousNamespaces = namespaces.ToArray();
        }

        /// <summary>
        /// The headings come from outputName alone. Both index names are passed only to the table
        /// builder.
        /// </summary>
        public void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits, ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits, ParameterName outputName, string[] outputValues, string outputUnits)
        {
            HtmlElement nameHierarchy = CreateArrayParameterNameHierarchy(outputName);
            IEnumerable<string> namespaces = GetParameterNamespaces(outputName);
            HtmlElement lookupTable = 
                Create3DLookupTable(
                    vertIndexName, CompositeValueFormatter.Convert(vertIndexValues), vertIndexUnits, 
                    horzIndexName, CompositeValueFormatter.Convert(horzIndexValues), horzIndexUnits, 
                    outputName, CompositeValueFormatter.Convert(outputValues), outputUnits);
            nameHierarchy.LastElement.Add(tag.Td.WithChild(lookupTable));

            _htmlDocument.Body.Add(nameHierarchy);
            _parametersTable = null;

            PreviousNamespaces = namespaces.ToArray();
        }

        /// <summary>
        /// Emits heading rows into ParametersTable for each changed level. For example, with a
        /// previous path [A,B] and a current path [A,C,D], i=0 matches and adds nothing. At i=1,
        /// "C" gets a row with one empty cell. At i=2, lastRow is already set, so "D" gets a row
        /// with two empty cells. The returned row, with three empty cells, is not yet added; the
        /// caller appends the leaf cells and adds it.
        /// </summary>
        private HtmlElement CreateParameterNameHierarchy(ParameterName name)
        {
            IEnumerable<string> namespaces = GetParameterNamespaces(name);
            HtmlElement lastRow = null;

            // Once a level differs, every deeper level is also treated as new, even where its text
            // matches the previous name's at the same index.
            for (int i = 0; i < namespaces.Count(); i++)
            {
                // The length test stops PreviousNamespaces from being indexed past its end when
                // the current path is deeper than the previous one.
                if(lastRow != null || PreviousNamespaces == null
                    || PreviousNamespaces.Length - 1 < i
                    || !namespaces.ElementAt(i).Equals(PreviousNamespaces[i]))
                {
                    lastRow = tag.Tr;
                    for (int j = 0; j < i; j++)
                    {
                        lastRow.Add(tag.Td.WithAttribute(attribute.Width(BasicParameterNameCellWidth)));
                    }
                    lastRow.Add(tag.Td.WithInnerText((HtmlText)namespaces.ElementAt(i)).WithAttribute(attribute.Width(BasicParameterNameCellWidth)).WithClass("ParameterName"));
                    ParametersTable.Add(lastRow);
                }
            }

            HtmlElement row = tag.Tr;
            foreach (string namespaceName in namespaces)
            {
                row.Add(tag.Td.WithAttribute(attribute.Width(BasicParameterNameCellWidth)));
            }
            return row;
        }

        /// <summary>
        /// Works like CreateParameterNameHierarchy, except that each changed level becomes its own
        /// one-row table appended directly to the body. The returned indent table is left
        /// unattached, and the caller adds it to the body.
        /// </summary>
        private HtmlElement CreateArrayParameterNameHierarchy(ParameterName name)
        {
            IEnumerable<string> namespaces = GetParameterNamespaces(name);
            HtmlElement lastTable = null;

            for (int i = 0; i < namespaces.Count(); i++)
            {
                if(lastTable != null || PreviousNamespaces == null 
                    || PreviousNamespaces.Length - 1 < i 
                    || !namespaces.ElementAt(i).Equals(PreviousNamespaces[i]))
                {
                    lastTable = tag.Table.WithAttribute(attribute.Border("0"));
                    HtmlElement row = tag.Tr;
                    for (int j = 0; j < i; j++)
                    {
                        row.Add(tag.Td.WithAttribute(attribute.Width(BasicParameterNameCellWidth)));
                    }
                    row.Add(tag.Td.WithInnerText((HtmlText)namespaces.ElementAt(i)).WithAttribute(attribute.Width(BasicParameterNameCellWidth)).WithClass("ParameterName"));
                    lastTable.Add(row);
                    // Headings go to the body rather than to ParametersTable, so they follow any
                    // shared table already there.
                    _htmlDocument.Body.Add(lastTable);
                }
            }

            HtmlElement nameHierarchy = tag.Table;
            HtmlElement nameRow = tag.Tr;
            foreach (string namespaceName in namespaces)
            {
                nameRow.Add(tag.Td.WithAttribute(attribute.Width(BasicParameterNameCellWidth)));
            }
            nameHierarchy.Add(nameRow);
            return nameHierarchy;
        }

        /// <summary>
        /// One empty cell per namespace level lines up the delay text with the leaf-name column of
        /// the row above.
        /// </summary>
        private HtmlElement CreateLogicManagerDelayRow(IEnumerable<string> namespaces, string delayText, string delayValue, string delayUnits)
        {
            HtmlElement delayRow = tag.Tr;
            foreach (string namespaceName in namespaces)
            {
                delayRow.Add(tag.Td.WithAttribute(attribute.Width(BasicParameterNameCellWidth)));
            }
            delayRow.Add(tag.Td.WithInnerText((HtmlText)delayText));
            delayRow.Add(tag.Td.WithAttribute(attribute.Width(BasicParameterNameCellWidth)).WithAttribute(attribute.Class("BasicParameter")).WithInnerText((HtmlText)delayValue));
            delayRow.Add(tag.Td.WithInnerText((HtmlText)delayUnits));
            return delayRow;
        }
    }
}
