/*
 * Writes each DeviceNamesList as a wrapper object holding its names as an array plus the list's
 * hash code, and rebuilds lists on reading. While reading, lists that carry the same stored hash
 * code share one instance for as long as this converter object lives.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	public class DeviceNamesListJsonConverter : JsonConverter
	{
		[JsonObject(MemberSerialization.OptIn)]
		internal class SerializableDeviceNamesList
		{
			[JsonProperty(PropertyName = "DeviceNamesCollection")]
			public DeviceName[] DeviceNames
			{
				get;
				set;
			}

			[JsonProperty(PropertyName = "HashCode")]
			public int HashCode
			{
				get;
				set;
			}

			[JsonConstructor]
			public SerializableDeviceNamesList()
			{
			}

			public SerializableDeviceNamesList(DeviceNamesList deviceNameList)
			{
				DeviceNames = deviceNameList.ToArray();
				HashCode = deviceNameList.GetHashCode();
			}
		}

		/// <summary>
		/// Keyed by the hash code stored in the JSON, not one computed on read; each new converter
		/// starts empty.
		/// </summary>
		private Dictionary<int, DeviceNamesList> _deviceNamesListMap = new Dictionary<int, DeviceNamesList>();

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DeviceNamesList);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			SerializableDeviceNamesList serializableDeviceNamesList = serializer.Deserialize<SerializableDeviceNamesList>(reader);
			int hashCode = serializableDeviceNamesList.HashCode;
			DeviceName[] deviceNames = serializableDeviceNamesList.DeviceNames;
			DeviceNamesList deviceNamesList = new DeviceNamesList();
			// On a repeat hash the freshly created list is discarded and this entry's names are
			// ignored: two entries both carrying hash 7 yield the same object, filled from the
			// first.
			if (_deviceNamesListMap.ContainsKey(hashCode))
			{
				return _deviceNamesListMap[hashCode];
			}
			deviceNamesList.AddRange(deviceNames);
			_deviceNamesListMap.Add(hashCode, deviceNamesList);
			return deviceNamesList;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			SerializableDeviceNamesList serializableDeviceNamesList = new SerializableDeviceNamesList(value as DeviceNamesList);
			serializer.Serialize(writer, serializableDeviceNamesList);
		}
	}
}
