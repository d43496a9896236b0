/*
 * Holds the CSS class names that formatters put on HTML elements and builds the style sheet text
 * that defines those classes. Each of the three public builders returns a shared base sheet plus
 * its own rules. The event sheet adds the event status classes, and the settings sheet adds the
 * lookup table, parameter, logic manager and structure classes. The differences sheet appends
 * comparison classes on top of the whole settings sheet. Every rule goes through the
 * AppendHtmlStyleLine extension, and each builder trims its trailing line break before parts are
 * joined with Environment.NewLine.
 */
using System.Text;

namespace Obtanix.DataExporter
{
    public static class HtmlStyle
    {
        /// <summary>
        /// Each style name value must equal a class selector defined by one of the builders below,
        /// without the leading dot, or elements using it get no rule. ParameterName and
        /// BasicParameter are defined in the settings sheet, while HeaderText and Table are defined
        /// in the base sheet.
        /// </summary>
        public const string ParameterNameStyleName = "ParameterName";
        public const string BasicParameterStyleName = "BasicParameter";
        public const string HeaderTextStyleName = "HeaderText";
        public const string TableStyleName = "Table";

        /// <summary>
        /// Classes used by the lookup tables in HtmlSettingsFileFormatter. LookupTableIndex paints
        /// axis value cells steel blue, and LookupTableCell gives data cells no background colour.
        /// </summary>
        public const string LookupTableHeaderStyleName = "LookupTableHeader";
        public const string LookupTableCellStyleName = "LookupTableCell";
        public const string LookupTableIndexStyleName = "LookupTableIndex";

        /// <summary>
        /// Event sheet classes. The Dark variants differ from the Light ones only by a light grey
        /// background, and the RAlign variants differ only by right alignment.
        /// </summary>
        public const string EventStatusHeaderStyleName = "EventStatusHeader";
        public const string EventStatusLightCellStyleName = "EventStatusLightCell";
        public const string EventStatusLightRAlignCellStyleName = "EventStatusLightRAlignCell";
        public const string EventStatusDarkCellStyleName = "EventStatusDarkCell";
        public const string EventStatusDarkRAlignCellStyleName = "EventStatusDarkRAlignCell";

        /// <summary>
        /// The constant names put Left or Right before Cell, but the values follow the selector
        /// spelling, such as LogicManagerLeftCell, and the value is what has to match.
        /// </summary>
        public const string LogicManagerHeaderStyleName = "LogicManagerHeader";
        public const string LogicManagerCellLeftStyleName = "LogicManagerLeftCell";
        public const string LogicManagerCellRightStyleName = "LogicManagerRightCell";
        public const string LogicManagerWideCellStyleName = "LogicManagerWideCell";

        /// <summary>
        /// The values StructureLeftCell and StructureRightCell match the selectors in the settings
        /// sheet, whatever order the constant names use.
        /// </summary>
        public const string StructureHeaderStyleName = "StructureHeader";
        public const string StructureCellLeftStyleName = "StructureLeftCell";
        public const string StructureCellRightStyleName = "StructureRightCell";

        /// <summary>
        /// Comparison classes are defined only in the differences sheet. The two header constants
        /// carry the values File1DifferenceHeader and File2DifferenceHeader, which differ from
        /// their names.
        /// </summary>
        public const string File1DifferenceCell = "File1DifferenceCell";
        public const string File2DifferenceCell = "File2DifferenceCell";
        public const string File1HeaderDifferenceCell = "File1DifferenceHeader";
        public const string File2HeaderDifferenceCell = "File2DifferenceHeader";
        public const string BasicParameterDifference = "BasicParameterDifference";
        public const string TableGridCell = "TableGridCell";
        public const string NameSpaceName = "NameSpaceName";
        public const string Name = "Name";

        /// <summary>
        /// Bare six-digit hex colours without the leading '#', which the differences sheet adds
        /// when it interpolates them. File 2 cells and headers pair this background with white
        /// text.
        /// </summary>
        public const string File1BackgroundColor = "99FF00";
        public const string File2BackgroundColor = "9900FF";

        /// <summary>
        /// Returns the base sheet, a line break, then the event rules with the trailing line break
        /// after the last rule trimmed off.
        /// </summary>
        public static string GetEventExportFileStyle()
        {
            var style = new StringBuilder();

            // Event file
            style.AppendHtmlStyleLine(".EventStatusHeader {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;background-color: aqua;text-align: left;valign: center;}");
            style.AppendHtmlStyleLine(".EventStatusLightCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: left;}");
            style.AppendHtmlStyleLine(".EventStatusLightRAlignCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: right;}");
            style.AppendHtmlStyleLine(".EventStatusDarkCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;background-color: lightgrey;font-family: Arial;text-align: left;}");
            style.AppendHtmlStyleLine(".EventStatusDarkRAlignCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;background-color: lightgrey;font-family: Arial;text-align: right;}");

            return GetBaseStyle() + System.Environment.NewLine + style.ToString().TrimEnd();
        }

        /// <summary>
        /// The differences sheet reuses this whole output, so a rule removed or changed here also
        /// changes the differences sheet.
        /// </summary>
        public static string GetSettingsFileStyle()
        {
            var style = new StringBuilder();
            
            // Parameter table
            style.AppendHtmlStyleLine(".LookupTableHeader {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;background-color: silver;text-align: center;valign: center;}");
            style.AppendHtmlStyleLine(".LookupTableIndex {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;background-color: steelblue;text-align: right;}");
            style.AppendHtmlStyleLine(".LookupTableCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: right;}");
            style.AppendHtmlStyleLine(".BasicParameter {font-family: Arial;font-size: 10pt;text-align: right;}");
            style.AppendHtmlStyleLine(".ParameterName {font-family: Arial;font-size: 10pt;font-weight: bold;text-align: left;}");

            // Logic manager export
            style.AppendHtmlStyleLine(".LogicManagerHeader {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;background-color: silver;text-align: left;valign: center;}");
            style.AppendHtmlStyleLine(".LogicManagerRightCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: right;}");
            style.AppendHtmlStyleLine(".LogicManagerLeftCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: left;}");
            style.AppendHtmlStyleLine(".LogicManagerWideCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: left;}");

            // Structure exports
            style.AppendHtmlStyleLine(".StructureHeader {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;background-color: silver;text-align: left;valign: center;}");
            style.AppendHtmlStyleLine(".StructureRightCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: right;}");
            style.AppendHtmlStyleLine(".StructureLeftCell {padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-size: 10pt;font-family: Arial;text-align: left;}");

            return GetBaseStyle() + System.Environment.NewLine + style.ToString().TrimEnd();
        }

        /// <summary>
        /// Starts from GetSettingsFileStyle, which already contains the base sheet, and appends the
        /// comparison rules. The strings are interpolated only to insert the colour constants, so
        /// every literal CSS brace is doubled as {{ or }}.
        /// </summary>
        public static string GetSettingsDifferencesFileStyle()
        {
            var style = new StringBuilder();

            style.AppendHtmlStyleLine($".NameSpaceName {{font-family: Arial;font-size: 10pt;font-weight: bold;text-align: left;border-right: black 1px solid;border-left: black 1px solid;border-top: black 1px solid;border-bottom: black 1px solid;}}");
            style.AppendHtmlStyleLine($".Name {{font-family: Arial;font-size: 10pt;text-align: left;border-right: black 1px solid;border-left: black 1px solid;border-top: black 1px solid;border-bottom: black 1px solid;}}");

            style.AppendHtmlStyleLine($".File1DifferenceCell {{width: 1%;padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;font-size: 10pt;font-family: Arial;text-align: left;background-color: #{File1BackgroundColor};}}");
            style.AppendHtmlStyleLine($".File2DifferenceCell {{width: 1%;padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;font-size: 10pt;font-family: Arial;text-align: left;color: #FFFFFF;background-color: #{File2BackgroundColor}}}");

            style.AppendHtmlStyleLine($".File1DifferenceHeader {{padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;background-color: #{File1BackgroundColor};text-align: center;valign: center;}}");
            style.AppendHtmlStyleLine($".File2DifferenceHeader {{padding-right: 2px;padding-left: 2px;padding-bottom: 2px;padding-top: 2px;border-right: gray 1px solid;border-top: gray 1px solid;border-left: gray 1px solid;border-bottom: gray 1px solid;font-family: Arial;font-size: 10pt;color: #FFFFFF;background-color: #{File2BackgroundColor};text-align: center;valign: center;}}");

            style.AppendHtmlStyleLine($".BasicParameterDifference {{font-family: Arial;font-size: 10pt;text-align: right;border-right: black 1px solid;border-left: black 1px solid;border-top: black 1px solid;border-bottom: black 1px solid;}}");
            style.AppendHtmlStyleLine($".TableGridCell {{border-right: black 1px solid;border-left: black 1px solid;border-top: black 1px solid;border-bottom: black 1px solid;}}");

            return GetSettingsFileStyle() + System.Environment.NewLine + style.ToString().TrimEnd();
        }

        /// <summary>
        /// Private extension used by every builder in this class: it prefixes six spaces so each
        /// rule is indented in the emitted text, and AppendLine ends each rule with a line break.
        /// </summary>
        private static void AppendHtmlStyleLine(this StringBuilder sb, string text)
        {
            sb.AppendLine("      " + text);
        }

        /// <summary>
        /// Shared rules for the plain H1, P, TH and TD elements, plus the Table and HeaderText
        /// classes that every sheet needs.
        /// </summary>
        private static string GetBaseStyle()
        {
            var style = new StringBuilder();

            // This leading empty line survives because only the end is trimmed, so every sheet's
            // text starts with a line break before its first rule.
            style.AppendLine();

            style.AppendHtmlStyleLine("H1 {font-weight: bold; font-family: Arial; text-decoration: none;}");
            style.AppendHtmlStyleLine("P {font-size: 10pt; font-family: Arial; text-decoration: none;}");
            style.AppendHtmlStyleLine("TH {font-size: 10pt; font-family: Arial; text-decoration: none;}");
            style.AppendHtmlStyleLine("TD {font-size: 10pt; font-family: Arial; text-decoration: none;}");

            // Table rows
            style.AppendHtmlStyleLine(".Table {border-collapse: collapse;border: black 1px solid;font-size: 10pt;font-family: Arial;page-break-before: auto;page-break-after: auto;}");

            // CompositeValue info
            style.AppendHtmlStyleLine(".HeaderText {font-family: Arial;font-size: 10pt;text-align: left;}");

            // TrimEnd removes the line break after the last rule; callers insert their own
            // Environment.NewLine before appending further rules.
            return style.ToString().TrimEnd();
        }
    }
}
