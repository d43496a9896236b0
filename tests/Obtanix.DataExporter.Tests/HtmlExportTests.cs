/*
 * Checks the HTML that the settings, comparison and event formatters write, by reading each output
 * file back with the white space between tags collapsed and then searching for exact markup
 * fragments. The settings test builds a SettingsFile on a test SID from TestFiles and exports it
 * through SettingsFile.Export. The other tests drive a formatter's Render methods directly and
 * call Close before reading the file. Each test owns a TestFiles instance that supplies the file
 * paths and is disposed at the end of its using block.
 */
using System.IO;
using System.Text.RegularExpressions;
using Obtanix.DataExporter;
using Obtanix.Settings;
using Obtanix.Settings.Tests;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.DataExporter.Tests
{
    public class HtmlExportTests
    {
        private static ParameterName Name(string name) => new ParameterName(name);

        /// <summary>The document with its white space between tags removed.</summary>
        private static string Read(string path) => Regex.Replace(File.ReadAllText(path), @">\s+<", "><");

        [Fact]
        public void SettingsAreExportedAsTablesAndAsANameTree()
        {
            using (var files = new TestFiles())
            {
                // FilePath is a full path, yet the page heading asserted below shows only its file
                // name, pump.wset.
                var settings = new SettingsFile(files.PumpSid(1)) { FilePath = files.PathOf("pump.wset"), Notes = "bench" };
                settings.Parameter(Name("Motor.Speed")).WriteValue(new TextValue("250"), null, null);

                // The same settings go through both formatters. The "F1" format gives one decimal
                // place, so the written text "250" shows as 250.0 and the limits as 5.0 and 10.0.
                settings.Export(new HtmlTabularSettingsFormatter(files.PathOf("tabular.htm"), 1), "F1");
                settings.Export(new HtmlHierarchichalSettingsFormatter(files.PathOf("tree.htm")), "F1");

                // Read drops only white space lying wholly between '>' and '<', so "<tr>\n  <td>a
                // b</td>" becomes "<tr><td>a b</td>" and text inside a cell keeps its spaces.
                var tabular = Read(files.PathOf("tabular.htm"));
                Assert.StartsWith("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\"><html lang=", tabular);
                Assert.Contains("<h1>pump.wset</h1>", tabular);
                Assert.Contains("<tr><td>SID Specification</td><td>Pump Version-1</td></tr>", tabular);
                Assert.Contains("<tr><td>Notes</td><td>bench</td></tr>", tabular);
                Assert.Contains("<p>8 Total Settings</p>", tabular);
                // The tabular page splits Motor.Speed into a group cell and a name cell, followed
                // by the value and then the unit.
                Assert.Contains("<tr><td width=\"200\" class=\"ParameterName\">Motor</td><td>Speed</td><td width=\"100\" class=\"BasicParameter\">250.0</td><td>rpm</td></tr>", tabular);
                // A one-dimensional array gets one header cell spanning its elements (colspan 2
                // for two values), while the table on the next line gets one header per named
                // column.
                Assert.Contains("<tr><td class=\"LookupTableHeader\" colspan=\"2\">Limits</td></tr><tr><td class=\"LookupTableCell\">5.0</td><td class=\"LookupTableCell\">10.0</td></tr>", tabular);
                Assert.Contains("<tr><td class=\"LookupTableHeader\">CurveX</td><td class=\"LookupTableHeader\">CurveY</td></tr><tr><td class=\"LookupTableCell\">0.0</td><td class=\"LookupTableCell\">1.0</td></tr>", tabular);

                var tree = Read(files.PathOf("tree.htm"));
                // The tree page puts the group name on a row of its own, and the parameter row
                // under it starts with an empty indent cell.
                Assert.Contains("<tr><td width=\"100\" class=\"ParameterName\">Motor</td></tr>", tree);
                Assert.Contains("<tr><td width=\"100\"></td><td>Speed</td><td width=\"100\" class=\"BasicParameter\">250.0</td><td>rpm</td></tr>", tree);
            }
        }

        [Fact]
        public void ANameTreeRepeatsTheDeeperHeadingsUnderAChangedGroup()
        {
            using (var files = new TestFiles())
            {
                // Trace of the three calls. Inlet to Outlet changes the second level, so Sensor is
                // written again even though it is unchanged. Outlet back to Inlet changes it
                // again, so Sensor is written a third time.
                var formatter = new HtmlHierarchichalSettingsFormatter(files.PathOf("tree.htm"));
                formatter.RenderBasicParameter(Name("Pump.Inlet.Sensor.Offset"), "1", "bar");
                formatter.RenderBasicParameter(Name("Pump.Outlet.Sensor.Offset"), "2", "bar");
                formatter.RenderArrayParameter(Name("Pump.Inlet.Sensor.Limits"), new[] { "0", "9" }, "bar");
                formatter.Close();

                Assert.Equal(3, Regex.Matches(Read(files.PathOf("tree.htm")), "class=\"ParameterName\">Sensor<").Count);
            }
        }

        [Fact]
        public void A3DTableWithoutItsLastRowAndColumnOfOutputsShowsEachOutputOnce()
        {
            using (var files = new TestFiles())
            {
                var formatter = new HtmlHierarchichalSettingsFormatter(files.PathOf("tree.htm"));
                // Speed has 4 indices and Load has 3, but only 6 outputs are given, which is (4 −
                // 1) × (3 − 1). The outputs fill three rows of two: row 0 gets a and b, row 1 gets
                // c and d, row 2 gets e and f. The third column cell of each row stays empty.
                formatter.RenderLookupTable3DParameter(Name("Map.Speed"), new[] { "0", "1", "2", "3" }, "rpm", Name("Map.Load"), new[] { "0", "50", "100" }, "%",
                    Name("Map.Torque"), new[] { "a", "b", "c", "d", "e", "f" }, "Nm");
                formatter.Close();

                // The row for speed index 2 holds the last two outputs and one empty cell, which
                // shows that no output is repeated to fill the gap.
                Assert.Contains("<tr><td class=\"LookupTableIndex\">2</td><td class=\"LookupTableCell\">e</td><td class=\"LookupTableCell\">f</td><td class=\"LookupTableCell\"></td></tr>",
                    Read(files.PathOf("tree.htm")));
            }
        }

        [Fact]
        public void AComparisonIsExportedWithBothFilesValues()
        {
            using (var files = new TestFiles())
            {
                // The two files use different SID versions, so each has parameter names that the
                // other lacks; those names form the Name Differences section.
                var edited = new SettingsFile(files.PumpSid(1)) { FilePath = "edited.wset" };
                edited.Parameter(Name("Motor.Speed")).WriteValue(new TextValue("250"), null, null);
                edited.GetArrayParameter(Name("Limits")).WriteValues(0, new[] { new TextValue("6") }, null, null);
                var reference = new SettingsFile(files.PumpSid(2)) { FilePath = "reference.wset" };

                // The reference is passed first, so it is file 1: its values get
                // File1DifferenceCell and the first header colour. "F0" prints whole numbers, such
                // as 100, 250, 5 and 6.
                new SettingsFileDifference(reference, edited).Export(files.PathOf("differences.htm"), "F0");

                var report = Read(files.PathOf("differences.htm"));
                Assert.Contains("<h1>Settings File Differences</h1>", report);
                // The two value differences are Motor.Speed (100 against 250) and the first Limits
                // element (5 against 6).
                Assert.Contains("<h2>Value Differences (2)</h2>", report);
                Assert.Contains("<td class=\"Name\" bgcolor=\"99FF00\"><h3>reference.wset</h3></td><td class=\"Name\" bgcolor=\"9900FF\" style=\"color:White\"><h3>edited.wset</h3></td>", report);
                Assert.Contains("<tr><td width=\"200\" class=\"Name\">Motor.Speed</td><td class=\"BasicParameterDifference\"><table><tr><td>100</td></tr></table></td><td class=\"BasicParameterDifference\"><table><tr><td>250</td></tr></table></td></tr>", report);
                // A differing array element shows both values stacked in a nested table, while the
                // unchanged element 10 stays a plain cell.
                Assert.Contains("<td class=\"LookupTableCell\"><table><tr><td class=\"File1DifferenceCell\">5</td></tr><tr><td class=\"File2DifferenceCell\">6</td></tr></table></td><td class=\"LookupTableCell\">10</td>", report);
                Assert.Contains("<h2>Name Differences (2)</h2>", report);
                // Each name that exists in only one SID version is listed beside one of the two
                // file names.
                Assert.Contains("<tr><td width=\"200\" class=\"Name\">Motor.Ramp</td><td width=\"200\" class=\"Name\">edited.wset</td></tr>", report);
                Assert.Contains("<tr><td width=\"200\" class=\"Name\">Motor.Gain</td><td width=\"200\" class=\"Name\">reference.wset</td></tr>", report);
            }
        }

        [Fact]
        public void AComparedValueWithAngleBracketsIsShownAsText()
        {
            using (var files = new TestFiles())
            {
                var formatter = new HtmlSettingsFileDifferenceFormatter(files.PathOf("differences.htm"), "F0", 1, "reference.wset", "edited.wset", 0);
                formatter.RenderBasicParameterValueDifference("Pump.Mode", "Auto", "<Off>");
                formatter.Close();

                // The angle brackets are escaped, so the compared value appears as text instead of
                // being read as a tag.
                Assert.Contains("<td class=\"BasicParameterDifference\"><table><tr><td>&lt;Off&gt;</td></tr></table></td>", Read(files.PathOf("differences.htm")));
            }
        }

        [Fact]
        public void AnEventTableAlternatesItsRowsAndAlignsNumbersRight()
        {
            using (var files = new TestFiles())
            {
                var formatter = new HtmlEventExportFormatter(files.PathOf("events.htm"));
                // The two-by-one header array is written as a single row of two cells. The newline
                // in the note becomes a <br>.
                formatter.RenderHeader("Alarms", new[,] { { "Device" }, { "Pump 1" } }, "2 events\nexported");
                formatter.RenderEvents(Name("Events.Alarms"), new[] { "Event", "Count" }, new[] { new[] { "Overspeed", "3" }, new[] { "Low pressure", "12" } });
                formatter.Close();

                var events = Read(files.PathOf("events.htm"));
                Assert.Contains("<h1>Alarms</h1><table><tr><td class=\"HeaderText\">Device</td><td class=\"HeaderText\">Pump 1</td></tr></table><p>2 events<br>exported</p>", events);
                // Data rows alternate between the Light and Dark classes, starting with Light. The
                // Count column uses the RAlign variants.
                Assert.Contains("<table class=\"Table\"><tr><td class=\"EventStatusHeader\">Event</td><td class=\"EventStatusHeader\">Count</td></tr>"
                    + "<tr><td class=\"EventStatusLightCell\">Overspeed</td><td class=\"EventStatusLightRAlignCell\">3</td></tr>"
                    + "<tr><td class=\"EventStatusDarkCell\">Low pressure</td><td class=\"EventStatusDarkRAlignCell\">12</td></tr></table>", events);
                // The style sheet written into the page must define the dark right-aligned class
                // that the rows use.
                Assert.Contains(".EventStatusDarkRAlignCell {", events);
            }
        }
    }
}
