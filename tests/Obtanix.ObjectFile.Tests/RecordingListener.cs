/*
 * Implements the parser listener by storing each report in a dictionary keyed by name, with
 * separate collections for plain items, arrays, enumerations, enumeration definitions and event
 * status definitions. Dictionary.Add throws on a repeated key, so a parser that reports the same
 * name twice in one category fails the test.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.ObjectFile.Tests
{
    /// <summary>
    /// Keeps every call the parsers make, keyed by name.
    /// </summary>
    internal sealed class RecordingListener : IObjectFileParserListener
    {
        /// <summary>
        /// Holds whichever fields the reporting call supplies; the rest keep their defaults.
        /// </summary>
        public sealed class Item
        {
            public uint Address;
            public IDataType Type;
            public string Value;
            public int[] Sizes;
            public string[] Values;
            public string EnumName;
        }

        public readonly Dictionary<string, Item> Items = new Dictionary<string, Item>();
        public readonly Dictionary<string, Item> Arrays = new Dictionary<string, Item>();
        public readonly Dictionary<string, Item> Enumerations = new Dictionary<string, Item>();
        public readonly Dictionary<string, ListDictionary> Definitions = new Dictionary<string, ListDictionary>();
        /// <summary>
        /// Kept as a list rather than a dictionary, so every event status definition is kept in
        /// report order, with its address.
        /// </summary>
        public readonly List<KeyValuePair<EventStatusDescriptor, uint>> EventStatus = new List<KeyValuePair<EventStatusDescriptor, uint>>();

        public void OnDataItem(string name, uint address, IDataType type, string initialValue)
        {
            Items.Add(name, new Item { Address = address, Type = type, Value = initialValue });
        }

        public void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues)
        {
            Arrays.Add(name, new Item { Address = address, Type = type, Sizes = dimensionSizes, Values = initialValues });
        }

        /// <summary>
        /// Potential strings are ignored; the tests check character arrays through OnArray instead.
        /// </summary>
        public void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size)
        {
        }

        public void OnEnumerationDefinition(string name, ListDictionary enumerations)
        {
            Definitions.Add(name, enumerations);
        }

        public void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue)
        {
            // Requires each enumeration's definition to be reported before any variable of that
            // type.
            Assert.True(Definitions.ContainsKey(enumName), enumName + " is defined before use");
            Enumerations.Add(name, new Item { Address = address, Type = type, Value = initialValue, EnumName = enumName });
        }

        public void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address)
        {
            EventStatus.Add(new KeyValuePair<EventStatusDescriptor, uint>(eventStatusDescriptor, address));
        }
    }
}
