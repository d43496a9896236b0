/*
 * Builds SID documents from XML fragments for the settings tests and keeps them in a temporary
 * folder unique to each instance. Sid wraps a body in the root element and writes it compressed
 * through FormattedFile. It then loads the file back as a SidDocument. The static helpers return
 * XML fragments that callers concatenate into a body. PumpSid combines them into the pump
 * application used across the tests, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Text;
using Obtanix.Sid;
using Obtanix.Tests;
using Obtanix.Utility;

namespace Obtanix.Settings.Tests
{
    /// <summary>Hand-made SIDs (gzip'd XML in a formatted stream, as the SID builder writes them) in a folder of the test's own.</summary>
    internal sealed class TestFiles : IDisposable
    {
        public const string Float = "<Float Precision=\"PrecisionHigh\" />";
        public const string Int16 = "<Integer Size=\"16\" IsSigned=\"true\" />";

        /// <summary>
        /// A new GUID per instance keeps parallel tests out of each other's files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));

        public TestFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        public string PathOf(string fileName) => Path.Combine(Folder, fileName);

        public SidDocument Sid(string specification, string body, bool strictConversion = false, string fileName = null)
        {
            // The Identifier is fixed at 5418-1000, matching the identifier the loopback node in
            // DeviceSettingsTests is built with. Only Specification, the strict-conversion policy
            // and the body vary.
            var xml = "<?xml version=\"1.0\"?><ServiceInterfaceDefinition Specification=\"" + specification + "\" Identifier=\"5418-1000\" ApplicationDescription=\"Test application\">"
                + "<SettingsPolicies StrictConversion=\"" + (strictConversion ? "true" : "false") + "\" />" + body + "</ServiceInterfaceDefinition>";
            // Without a file name, each call writes a new randomly named .sid in the folder. A
            // name given by the caller is used as it stands, not combined with the folder.
            var path = fileName ?? PathOf(Guid.NewGuid().ToString("N") + ".sid");
            FormattedFile.Write(path, xml, FormattedStream.FormatTypes.Compress);
            return new SidDocument(path);
        }

        /// <summary>A setting (a data item of non-volatile group 1) in a namespace.</summary>
        public static string Setting(string name, string type, string initialValue, string units = null)
        {
            // Every setting gets Handle 1. The Units and InitialValue elements are left out when
            // their argument is null.
            return "<DataItem Name=\"" + name + "\" Access=\"ReadWrite\">" + type + "<CommunicationProperties Handle=\"1\" />"
                + (units == null ? "" : "<Units>" + units + "</Units>")
                + (initialValue == null ? "" : "<InitialValue>" + initialValue + "</InitialValue>") + "<NonVolatileGroupId>1</NonVolatileGroupId></DataItem>";
        }

        public static string Namespace(string name, params string[] items) => "<Namespace Name=\"" + name + "\">" + string.Concat(items) + "</Namespace>";

        public static string Array(string name, string initialValue, int size, bool isSetting = true)
        {
            var elements = new StringBuilder();
            for (int i = 0; i < size; i++)
                elements.Append("<MultiParamArrayElement><CommunicationProperties Handle=\"1\" />" + Int16 + (isSetting ? "<NonVolatileGroupId>1</NonVolatileGroupId>" : "") + "</MultiParamArrayElement>");
            // Each element is a signed 16-bit value with Handle 1, in non-volatile group 1 only
            // when isSetting is true. The array itself has Handle 0 and takes its initial value as
            // space-separated elements, for example "5 10" for size 2.
            return "<DataItem Name=\"" + name + "\" Access=\"ReadWrite\"><MultiParamArray>" + elements + "</MultiParamArray><CommunicationProperties Handle=\"0\" /><InitialValue>" + initialValue + "</InitialValue></DataItem>";
        }

        /// <summary>
        /// A pump application: speed, gain and mode, a status of two bits, a limits array and a
        /// speed curve (a lookup table). Version 2 drops the gain and adds a ramp.
        /// </summary>
        public SidDocument PumpSid(int version, bool strictConversion = false)
        {
            return Sid("Pump Version-" + version,
                "<Enumeration Name=\"ModeEnum\"><Element Name=\"Off\" Value=\"0\" /><Element Name=\"Run\" Value=\"2\" /></Enumeration>"
                + Namespace("Motor",
                    Setting("Speed", Int16, "100", "rpm"),
                    version == 1 ? Setting("Gain", Float, "1.5") : Setting("Ramp", Float, "2"),
                    Setting("Mode", "<Integer Enumeration=\"ModeEnum\" Size=\"16\" IsSigned=\"false\" />", "Run"),
                    Setting("Status", "<BitFields Size=\"8\" IsSigned=\"false\"><Field Name=\"Ready\" Position=\"0\" /><Field Name=\"Fault\" Position=\"3\" /></BitFields>", "1"))
                + Array("Limits", "5 10", 2)
                + Array("CurveX", "0 50 100", 3)
                + Array("CurveY", "1 2 3", 3, isSetting: false)
                + "<LookupTable OutputArray=\"CurveY\"><Index Name=\"CurveX\" Input=\"Motor.Speed\" /></LookupTable>",
                strictConversion);
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a file still open elsewhere does not fail the
            // test. Any other exception propagates.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
