using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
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
            private readonly object _value;

            public OldParameter(ParameterDescriptor descriptor, object value)
            {
                _descriptor = descriptor;
                _value = value;
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Descriptor", _descriptor);
                info.AddValue("Value", _value);
            }
        }

        /// <summary>Names the types as the old settings assembly did.</summary>
        private class OldNames : SerializationBinder
        {
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly.FullName;
                typeName = serializedType.FullName;
                if (serializedType == typeof(SettingsHeader))
                    typeName = "Obtanix.Settings.SettingsHeader";
                else if (serializedType == typeof(ParameterClassConverter.FloatValue))
                    typeName = "Obtanix.Settings.Parameter.Float32Parameter+FloatValue";
                else if (serializedType == typeof(OldParameter))
                    typeName = "Obtanix.Settings.Parameter.Float32Parameter";
                else
                    return;
                assemblyName = "Settings, Version=1.0.14.0, Culture=neutral, PublicKeyToken=null";
            }

            public override Type BindToType(string assemblyName, string typeName) => null;
        }

        [Fact]
        public void ABinaryFileOfFormatVersion14Opens()
        {
            using (var files = new TestFiles())
            {
                var sid = files.PumpSid(1);
                var path = files.PathOf("old.wset");
                using (var file = new FileStream(path, FileMode.Create))
                using (var formatted = new FormattedStream(file, FormattedStream.FormatTypes.Settings, 14))
                {
                    var formatter = new BinaryFormatter { Binder = new OldNames() };
                    formatter.Serialize(formatted, new SettingsHeader { SidSpecification = sid.Specification, SidIdentifier = sid.Identifier, Notes = "old" });
                    var gain = (ParameterDescriptor)sid.ParameterDescriptors[Name("Motor.Gain")];
                    formatter.Serialize(formatted, new Hashtable { [gain.Name] = new OldParameter(gain, new ParameterClassConverter.FloatValue(2.5f)) });
                }

                var settings = Open(path);

                Assert.Equal(14, settings.Version);
                Assert.Equal("Pump Version-1", settings.SidSpecification);
                Assert.Equal("old", settings.Notes);
                Assert.Equal("2.5", settings.Parameter(Name("Motor.Gain")).TextValue.AsString());
            }
        }
    }
}
