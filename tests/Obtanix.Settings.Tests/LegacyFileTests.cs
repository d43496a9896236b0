/*
 * Checks that settings files written with BinaryFormatter under format versions 12, 14 and 20
 * still open. Each test writes a file through a FormattedStream that puts the format type and
 * version first. It then serializes a SettingsHeader and a Hashtable of settings keyed by name,
 * reads the file back with Open from SettingsFileTests and compares the values. The private
 * ISerializable classes write a descriptor with either a value or a set of arrays. OldNames gives
 * those classes and several current types the old type names and the old Settings assembly name.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Xunit;
using static Obtanix.Settings.Tests.SettingsFileTests;

namespace Obtanix.Settings.Tests
{
    public class LegacyFileTests
    {
        /// <summary>A setting as the settings assembly of format version 14 wrote it.</summary>
        [Serializable]
        private class OldParameter : ISerializable
        {
            private readonly ParameterDescriptor _descriptor;
            /// <summary>
            /// The setting's value: a FloatValue in the version 14 test, or a TextValue of element
            /// TextValues when built through OldArray.
            /// </summary>
            private readonly object _value;

            public OldParameter(ParameterDescriptor descriptor, object value)
            {
                _descriptor = descriptor;
                _value = value;
            }

            /// <summary>
            /// With ISerializable the formatter stores only the entries added here, so the stream
            /// holds exactly two named values, Descriptor and Value, under the type name OldNames
            /// gives this class.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Descriptor", _descriptor);
                info.AddValue("Value", _value);
            }
        }

        /// <summary>An array setting as the settings assembly of format version 12 wrote it.</summary>
        [Serializable]
        private class OldArray : OldParameter
        {
            /// <summary>
            /// Wraps each string in its own TextValue and all of them in one outer TextValue, which
            /// becomes the base's Value entry; "3", "5", "8" gives one TextValue holding three
            /// elements.
            /// </summary>
            public OldArray(ParameterDescriptor descriptor, params string[] values)
                : base(descriptor, new TextValue(values.Select(value => new TextValue(value)).ToArray()))
            {
            }
        }

        /// <summary>A lookup table as the settings assembly of format version 12 wrote it.</summary>
        [Serializable]
        private class OldLookupTable : ISerializable
        {
            private readonly LookupTableDescriptor _descriptor;
            /// <summary>
            /// Kept in the order the caller passes them; the test passes the index array first and
            /// the output array second.
            /// </summary>
            private readonly OldArray[] _arrays;

            public OldLookupTable(LookupTableDescriptor descriptor, params OldArray[] arrays)
            {
                _descriptor = descriptor;
                _arrays = arrays;
            }

            /// <summary>
            /// Writes the table as a Descriptor entry and an Arrays entry holding an OldArray[], a
            /// type OldNames also renames.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Descriptor", _descriptor);
                info.AddValue("Arrays", _arrays);
            }
        }

        /// <summary>Names the types as the old settings assembly did.</summary>
        private class OldNames : SerializationBinder
        {
            /// <summary>
            /// Sets the names the formatter writes for each serialized type: unlisted types keep
            /// their real assembly and full name, listed ones get an old type name and the old
            /// Settings assembly name.
            /// </summary>
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                // The real names are filled in first, so the early return below leaves unlisted
                // types such as Hashtable and the descriptors under their current names.
                assemblyName = serializedType.Assembly.FullName;
                typeName = serializedType.FullName;
                // Each match replaces only the type name; the shared assembly name is set after
                // the chain, which the final else skips by returning.
                if (serializedType == typeof(SettingsHeader))
                    typeName = "Obtanix.Settings.SettingsHeader";
                else if (serializedType == typeof(ParameterClassConverter.FloatValue))
                    typeName = "Obtanix.Settings.Parameter.Float32Parameter+FloatValue";
                else if (serializedType == typeof(OldParameter))
                    typeName = "Obtanix.Settings.Parameter.Float32Parameter";
                else if (serializedType == typeof(OldArray))
                    typeName = "Obtanix.Settings.Parameter.Integer16ArrayParameter";
                else if (serializedType == typeof(OldArray[]))
                    typeName = "Obtanix.Settings.Parameter.Integer16ArrayParameter[]";
                else if (serializedType == typeof(OldLookupTable))
                    typeName = "Obtanix.Settings.Parameter.LookupTableParameter";
                else if (serializedType == typeof(SettingValueCache))
                    typeName = "Obtanix.Settings.BasicParameterValueCache";
                else if (serializedType == typeof(SettingArrayValueCache))
                    typeName = "Obtanix.Settings.ArrayParameterValueCache";
                else if (serializedType == typeof(LogicManagerParameterValueCache) || serializedType == typeof(StructureParameterValueCache))
                    typeName = "Obtanix.Settings." + serializedType.Name;
                else if (serializedType == typeof(BitFieldParameter))
                    typeName = "Obtanix.DataAccess.BitParameter";
                else if (serializedType == typeof(BitFieldBooleanDescriptor))
                    typeName = "Obtanix.Sid.Descriptors.BitDescriptor";
                else
                    return;
                assemblyName = "Settings, Version=1.0.14.0, Culture=neutral, PublicKeyToken=null";
            }

            /// <summary>
            /// Only writing goes through this binder; returning null here leaves the type lookup on
            /// any read to the formatter's default.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) => null;
        }

        [Fact]
        public void ABinaryFileOfFormatVersion14Opens()
        {
            using (var files = new TestFiles())
            {
                var sid = files.PumpSid(1);
                var path = files.PathOf("old.wset");
                // The FormattedStream starts the file with the Settings format type and version
                // 14, which the opened file later reports as its Version.
                using (var file = new FileStream(path, FileMode.Create))
                using (var formatted = new FormattedStream(file, FormattedStream.FormatTypes.Settings, 14))
                {
                    // Both objects go through this one formatter, so both are written with the old
                    // names.
                    var formatter = new BinaryFormatter { Binder = new OldNames() };
                    // The settings header is serialized first and the table of settings second,
                    // the same order WriteOldFile uses.
                    formatter.Serialize(formatted, new SettingsHeader { SidSpecification = sid.Specification, SidIdentifier = sid.Identifier, Notes = "old" });
                    var gain = (ParameterDescriptor)sid.ParameterDescriptors[Name("Motor.Gain")];
                    // The table is keyed by the descriptor's name; the value is an OldParameter
                    // holding 2.5f as a FloatValue, written as the old Float32Parameter and its
                    // nested FloatValue.
                    formatter.Serialize(formatted, new Hashtable { [gain.Name] = new OldParameter(gain, new ParameterClassConverter.FloatValue(2.5f)) });
                }

                var settings = Open(path);

                Assert.Equal(14, settings.Version);
                // The specification comes from the SID passed to the header, PumpSid(1).
                Assert.Equal("Pump Version-1", settings.SidSpecification);
                Assert.Equal("old", settings.Notes);
                // The float 2.5f is expected back as the text 2.5.
                Assert.Equal("2.5", settings.Parameter(Name("Motor.Gain")).TextValue.AsString());
            }
        }

        /// <summary>An old file: the format header, then the settings header and the settings, each by BinaryFormatter.</summary>
        private static void WriteOldFile(string path, int version, SidDocument sid, Hashtable settings)
        {
            using (var file = new FileStream(path, FileMode.Create))
            using (var formatted = new FormattedStream(file, FormattedStream.FormatTypes.Settings, version))
            {
                var formatter = new BinaryFormatter { Binder = new OldNames() };
                // Unlike the version 14 test, this header carries no Notes.
                formatter.Serialize(formatted, new SettingsHeader { SidSpecification = sid.Specification, SidIdentifier = sid.Identifier });
                formatter.Serialize(formatted, settings);
            }
        }

        [Fact]
        public void ALookupTableOfABinaryFileOfFormatVersion12Opens()
        {
            using (var files = new TestFiles())
            {
                var sid = files.PumpSid(1);
                var path = files.PathOf("table.wset");
                var table = (LookupTableDescriptor)sid.LookupTableDescriptors[Name("CurveY")];
                // The version 12 table has index array 0, 40, 90 and output array 3, 5, 8, each
                // written as an OldArray that OldNames names Integer16ArrayParameter.
                WriteOldFile(path, 12, sid, new Hashtable
                {
                    [table.Name] = new OldLookupTable(table, new OldArray(table.IndexArrayDescriptors[0], "0", "40", "90"), new OldArray(table.OutputArrayDescriptor, "3", "5", "8"))
                });

                var curve = Open(path).GetTableParameter(Name("CurveY"));

                Assert.Equal(new[] { "0", "40", "90" }, curve.IndexArrays[0].TextValue.Elements.Select(e => e.AsString()));
                Assert.Equal(new[] { "3", "5", "8" }, curve.OutputArray.TextValue.Elements.Select(e => e.AsString()));
                // Assert.IsType checks the exact type, so the output array must come back as an
                // ArrayParameter and not as a subtype of it.
                Assert.IsType<ArrayParameter>(curve.OutputArray);
            }
        }

        [Fact]
        public void ABasicSettingOfABinaryFileOfFormatVersion20Opens()
        {
            using (var files = new TestFiles())
            {
                var sid = files.PumpSid(1);
                var path = files.PathOf("basic.wset");
                var speed = (ParameterDescriptor)sid.ParameterDescriptors[Name("Motor.Speed")];
                // Version 20 files hold the current BasicParameter directly; only its
                // SettingValueCache is renamed, to BasicParameterValueCache.
                WriteOldFile(path, 20, sid, new Hashtable { [speed.Name] = new BasicParameter(new SettingValueCache(speed, new TextValue("321")), speed, null) });

                var settings = Open(path);

                Assert.Equal(20, settings.Version);
                var read = settings.Parameter(Name("Motor.Speed"));
                Assert.Equal("321", read.TextValue.AsString());
                // The read setting must belong to the opened SettingsFile object itself, not only
                // carry its value.
                Assert.Same(settings, read.ParameterDocument);
            }
        }

        [Fact]
        public void ABinaryFileHoldingATypeThatSettingsFilesDoNotHoldIsRefused()
        {
            using (var files = new TestFiles())
            {
                var sid = files.PumpSid(1);
                var path = files.PathOf("other.wset");
                // A StringBuilder is written under the setting's name where a settings object
                // would be; OldNames leaves it under its real name.
                WriteOldFile(path, 20, sid, new Hashtable { [Name("Motor.Speed")] = new System.Text.StringBuilder("321") });

                // Open waits with GetAwaiter().GetResult(), so the SerializationException reaches
                // Assert.Throws unwrapped.
                Assert.Throws<SerializationException>(() => Open(path));
            }
        }

        [Fact]
        public void ArraysBitFieldsStructuresAndLogicManagersOfABinaryFileOfFormatVersion20Open()
        {
            using (var files = new TestFiles())
            {
                // The SID adds a logic manager, a structure, an array Limits from "5 10", and an
                // 8-bit unsigned Status whose bit field Fault sits at position 3.
                var sid = files.Sid("Pump Version-1", LogicManagerDifferencesTests.Inputs + LogicManagerDifferencesTests.Logic("Pump.Logic")
                    + StructureDifferencesTests.Structure("Pump.Config") + TestFiles.Array("Limits", "5 10", 2)
                    + TestFiles.Setting("Status", "<BitFields Size=\"8\" IsSigned=\"false\"><Field Name=\"Fault\" Position=\"3\" /></BitFields>", "1"));
                var path = files.PathOf("compound.wset");
                var status = (ParameterDescriptor)sid.ParameterDescriptors[Name("Status")];
                var fault = (ParameterDescriptor)sid.ParameterDescriptors[Name("Status-Fault")];
                var limits = (ParameterDescriptor)sid.ArrayDescriptors[Name("Limits")];
                var logic = (LogicManagerDescriptor)sid.LogicManagerDescriptors[Name("Pump.Logic")];
                var config = sid.StructureParameterDescriptors[Name("Pump.Config")];
                // The same statusSetting object is the Status entry and the base of the Fault bit
                // field below, so Fault takes its bit from Status's value.
                var statusSetting = new BasicParameter(new SettingValueCache(status, new TextValue("8")), status, null);
                WriteOldFile(path, 20, sid, new Hashtable
                {
                    [status.Name] = statusSetting,
                    [fault.Name] = new BitFieldParameter(fault, statusSetting),
                    [limits.Name] = new ArrayParameter(new SettingArrayValueCache(limits, new TextValue(new[] { new TextValue("6"), new TextValue("11") })), limits, null),
                    [logic.Name] = new LogicManagerParameter(new LogicManagerParameterValueCache(logic, new LogicManagerValue(logic.InitialValue, logic) { DelayOn = 250 }), logic, null),
                    [config.Name] = new StructureParameter(new StructureParameterValueCache(config, new TextValue(new[] { new TextValue("3"), new TextValue("-7") })), config, null)
                });

                var settings = Open(path);

                // Status is 8, which sets only the bit of weight 8, bit 3, so Fault at position 3
                // reads True.
                Assert.Equal("True", settings.Parameter(Name("Status-Fault")).TextValue.AsString());
                Assert.Equal(new[] { "6", "11" }, settings.GetArrayParameter(Name("Limits")).TextValue.Elements.Select(e => e.AsString()));
                // DelayOn is compared as the unsigned value 250.
                Assert.Equal(250u, settings.GetLogicManagerParameter(Name("Pump.Logic")).Value.DelayOn);
                Assert.Equal(new[] { "3", "-7" }, settings.GetStructureParameter(Name("Pump.Config")).TextValue.Elements.Select(e => e.AsString()));
            }
        }
    }
}
