/*
 * Base class for the HTML exporters. It holds the target path and a single in-memory document. The
 * constructor builds that document with a head containing a UTF-8 content-type meta element and
 * the given CSS text, plus an empty body. Subclasses append to _htmlDocument.Body.
 * SaveHtmlDocument serializes the whole document and writes it to the path. AddHeader supplies a
 * shared block of heading, label/value table and paragraph.
 */
using System;
using System.IO;
using HtmlGenerator;
using static HtmlGenerator.HtmlElementExtensions;
using tag = HtmlGenerator.Tag;
using attribute = HtmlGenerator.Attribute;
using Obtanix.Sid;
using System.Globalization;

namespace Obtanix.DataExporter
{
    public abstract class HtmlFileFormatter
    {
        private string _exportFilePath;
        protected HtmlDocument _htmlDocument;

        internal HtmlFileFormatter(string exportFilePath, string htmlFileStyle)
        {
            _exportFilePath = exportFilePath;
            _htmlDocument = CreateHtmlDocument(htmlFileStyle);
        }

        private HtmlDocument CreateHtmlDocument(string htmlFileStyle)
        {
            // The lang attribute follows the current culture's name, for example en-US.
            _htmlDocument = new HtmlDocument().WithAttribute(attribute.Lang(CultureInfo.CurrentCulture.ToString()));
            _htmlDocument.AddHead();
            _htmlDocument.AddBody();

            _htmlDocument.Doctype = new HtmlDoctype("DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\"");
            HtmlMetaElement headMeta = new HtmlMetaElement().WithAttribute(new HtmlAttribute("http-equiv", "Content-Type")).WithAttribute(attribute.Content("text/html; charset=UTF-8"));
            HtmlStyleElement headStyle = new HtmlStyleElement().WithAttribute(new HtmlAttribute("type", "text/css")).WithInnerText((HtmlText)htmlFileStyle);
            _htmlDocument.Head.Add(headMeta);
            _htmlDocument.Head.Add(headStyle);

            return _htmlDocument;
        }

        /// <summary>
        /// File.WriteAllText replaces any existing file, so each save writes out the whole document
        /// as it stands.
        /// </summary>
        protected internal void SaveHtmlDocument()
        {
            string serializedDoc = _htmlDocument.Serialize();
            File.WriteAllText(_exportFilePath, serializedDoc);
        }

        protected internal void AddHeader(string mainHeading, string[,] headerTable, string additionalText, string headerClassName)
        {
            if(mainHeading != null)
            {
                _htmlDocument.Body.Add(Tag.H1.WithInnerText((HtmlText)mainHeading));
            }

            HtmlElement headerVebTable = Tag.Table;

            // headerTable is read as [0,i] for the label and [1,i] for the value, so its first
            // dimension must be 2. Length / 2 is then the column count: a [2,3] array has Length 6
            // and yields 3 rows.
            for (int i = 0; i < headerTable.Length / 2; i++)
            {
                HtmlElement row = Tag.Tr;
                HtmlElement firstColumn = Tag.Td.WithInnerText((HtmlText)headerTable[0, i]);
                // The class goes on both cells only when a non-blank name is given. Otherwise the
                // cells carry no class.
                if (!string.IsNullOrWhiteSpace(headerClassName))
                {
                    firstColumn.WithClass(headerClassName);
                }
                row.Add(firstColumn);
                HtmlElement secondColumn = Tag.Td.WithInnerText((HtmlText)headerTable[1, i]);
                if (!string.IsNullOrWhiteSpace(headerClassName))
                {
                    secondColumn.WithClass(headerClassName);
                }
                row.Add(secondColumn);
                headerVebTable.Add(row);
            }
            _htmlDocument.Body.Add(headerVebTable);

            if (additionalText != null)
            {
                // Environment.NewLine is replaced first, so on Windows a CRLF pair becomes one
                // break instead of leaving a stray carriage return. The bare "\n" pass then
                // handles text with Unix line endings.
                string additionalTextWithBreaks = additionalText.Replace(Environment.NewLine, "<br>").Replace("\n", "<br>");
                _htmlDocument.Body.Add(tag.P.WithInnerText((HtmlText)additionalTextWithBreaks));
            }
        }
    }
}
