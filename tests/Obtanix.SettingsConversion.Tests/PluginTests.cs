/*
 * Checks each settings-conversion plugin against the specifications it should accept. Six plugin
 * assemblies define the same fully qualified type name, so each is reached through its own extern
 * alias. For each plugin the test checks the target specification and that every listed source is
 * accepted only as written exactly. It then converts from the last listed source into a recording
 * access object and expects no writes.
 */
extern alias DVP401V36;
extern alias DVP502V46;
extern alias DVP502V40;
extern alias DVP501V34;
extern alias DVP501CV35;
extern alias DVP503V48;

using System;
using System.Collections.Generic;
using Obtanix.SettingsConversion;
using Xunit;

namespace Obtanix.SettingsConversion.Tests
{
    /// <summary>
    /// The original file's values by name; records every write to the converted file.
    /// </summary>
    public class RecordingSettingsAccess : ISettingsAccess1
    {
        /// <summary>
        /// The indexer throws KeyNotFoundException for a name that was never added. With Original
        /// left empty, any read by a conversion fails the test.
        /// </summary>
        public Dictionary<string, object> Original { get; } = new Dictionary<string, object>();

        public List<KeyValuePair<string, object>> Writes { get; } = new List<KeyValuePair<string, object>>();

        public string GetOriginalEnumeratedValue(string settingName) => (string)Original[settingName];

        public float GetOriginalFloat32Value(string settingName) => (float)Original[settingName];

        /// <summary>
        /// Writes are recorded in call order as name and value pairs, so a test can check both
        /// which settings were set and in what order.
        /// </summary>
        public void SetValue(string settingName, float value) => Writes.Add(new KeyValuePair<string, object>(settingName, value));

        public void SetEnumeratedValue(string settingName, string value) => Writes.Add(new KeyValuePair<string, object>(settingName, value));
    }

    public class PluginTests
    {
        [Theory]
        [InlineData(typeof(DVP401V36::Obtanix.DVPServiceToolSettingsConversionLibrary), "DVP401ServiceTool_SID Version-36", "DVP300ServiceTool_SID Version-40|DVP400ServiceTool_SID Version-39")]
        [InlineData(typeof(DVP502V46::Obtanix.DVPServiceToolSettingsConversionLibrary), "DVP502ServiceTool_SID Version-46", "DVP500ServiceTool_SID Version-27|DVP501ServiceTool_SID Version-34|DVP501CServiceTool_SID Version-35|DVP502ServiceTool_SID Version-40")]
        [InlineData(typeof(DVP502V40::Obtanix.DVPServiceToolSettingsConversionLibrary), "DVP502ServiceTool_SID Version-40", "DVP500ServiceTool_SID Version-27|DVP501ServiceTool_SID Version-34|DVP501CServiceTool_SID Version-35")]
        [InlineData(typeof(DVP501V34::Obtanix.DVPServiceToolSettingsConversionLibrary), "DVP501ServiceTool_SID Version-34", "DVP500ServiceTool_SID Version-27")]
        [InlineData(typeof(DVP501CV35::Obtanix.DVPServiceToolSettingsConversionLibrary), "DVP501CServiceTool_SID Version-35", "DVP500ServiceTool_SID Version-27|DVP501ServiceTool_SID Version-34")]
        [InlineData(typeof(DVP503V48::Obtanix.DVPServiceToolSettingsConversionLibrary), "DVP503ServiceTool_SID Version-48", "DVP500ServiceTool_SID Version-27|DVP501ServiceTool_SID Version-34|DVP501CServiceTool_SID Version-35|DVP502ServiceTool_SID Version-46")]
        public void EachPluginConvertsExactlyItsListedSpecificationsIntoItsTarget(Type type, string target, string sources)
        {
            var library = (ISettingsConversionLibrary1)Activator.CreateInstance(type);

            Assert.Equal(target, library.Specification);
            foreach (var source in sources.Split('|'))
            {
                Assert.True(library.CanConvertFrom(source), source);
                // Upper-casing the source or adding a trailing space must both be rejected, so
                // matching is exact, case- and whitespace-sensitive.
                Assert.False(library.CanConvertFrom(source.ToUpperInvariant()), source);
                Assert.False(library.CanConvertFrom(source + " "), source);
            }
            // A plugin does not claim to convert its own target, and null is rejected, not thrown
            // on.
            Assert.False(library.CanConvertFrom(target));
            Assert.False(library.CanConvertFrom(null));

            // Apart from DVP300 Version-40 into DVP401, no source needs values moved.
            var access = new RecordingSettingsAccess();
            // The last listed source is used. For the DVP502 Version-46 row that is
            // "DVP502ServiceTool_SID Version-40", index 3 of 4.
            library.Convert(sources.Split('|')[sources.Split('|').Length - 1], access, null);
            Assert.Empty(access.Writes);
        }
    }
}
