/*
 * Builds an HTML event report. The constructor sets up the document with the event style.
 * RenderHeader and RenderEvents append to the body in the order they are called, and Close writes
 * the file. The events table has a header row built from the attribute names, then one row per
 * event. Rows alternate light and dark classes, and cells that look numeric or like dates get
 * right-aligned classes.
 */
using System;
using System.Collections.Generic;
using HtmlGenerator;
using static HtmlGenerator.HtmlElementExtensions;
using tag = HtmlGenerator.Tag;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataExporter
{
    public class HtmlEventExportFormatter : HtmlFileFormatter
    {
        public HtmlEventExportFormatter(string exportFilePath)
            : base(exportFilePath, HtmlStyle.GetEventExportFileStyle())
        {
        }

        public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
        {
            AddHeader(mainHeading, headerTable, additionalText, "HeaderText");
        }

        public void RenderEvents(ParameterName name, string[] attributes, IList<string[]> events)
        {
            // Every event row is written as given, with no check that its length matches the
            // number of attributes.
            HtmlElement eventTable = tag.Table.WithClass("Table");

            var headerRow = tag.Tr;
            foreach (string attribute in attributes)
            {
                headerRow.Add(tag.Td.WithClass("EventStatusHeader").WithInnerText((HtmlText)attribute));
            }
            eventTable.Add(headerRow);

            // The first event row is light, the second dark, the third light again, and so on.
            bool isLightRow = true;
            foreach (string[] eventResult in events)
            {
                var eventRow = tag.Tr;
                foreach (string eventValue in eventResult)
                {
                    eventRow.Add(tag.Td.WithClass(GetEventStatusCellClass(isLightRow, eventValue)).WithInnerText((HtmlText)eventValue));
                }
                eventTable.Add(eventRow);
                isLightRow = !isLightRow;
            }

            _htmlDocument.Body.Add(eventTable);
        }

        /// <summary>
        /// Only this call writes to disk. Content rendered afterwards reaches the file only if
        /// Close is called again.
        /// </summary>
        public void Close()
        {
            SaveHtmlDocument();
        }

        /// <summary>
        /// Picks one of four CSS classes from two choices: light or dark row, and right-aligned or
        /// plain cell.
        /// </summary>
        private string GetEventStatusCellClass(bool lightRow, string cellValue)
        {
            if (lightRow)
            {
                return IsRAllignEventCell(cellValue) ? "EventStatusLightRAlignCell" : "EventStatusLightCell";
            }
            return IsRAllignEventCell(cellValue) ? "EventStatusDarkRAlignCell" : "EventStatusDarkCell";
        }

        /// <summary>
        /// Parsing uses the current culture. "3.5" or a date string returns true, while text such
        /// as "Open" returns false and gets the plain class.
        /// </summary>
        private bool IsRAllignEventCell(string cellValue)
        {
            float numResult;
            DateTime dateTime;
            if (float.TryParse(cellValue, out numResult) || DateTime.TryParse(cellValue, out dateTime))
            {
                return true;
            }
            return false;
        }
    }
}
