/*
 * A read-only JSON converter that is active for TrendChartDescriptor only when the format version
 * given at construction is one of 2 through 10. It loads the whole object as a JObject and passes
 * it, with the serializer and that version, to a TrendChartDescriptor constructor. For any other
 * version CanRead is false and Json.NET reads the type normally. This converter never writes.
 */
namespace Obtanix.ToolKitCore.ToolOptions.Converters
{
	using System;
	using System.Collections.Generic;
	using Obtanix.ToolKit.Tool;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	internal class TrendChartDescriptorJsonConverter : JsonConverter
	{
		private readonly int _version;
		private readonly List<Int32> _versionsRequiredConversion = new List<Int32>() { 2, 3, 4, 5, 6, 7, 8, 9, 10};

		public TrendChartDescriptorJsonConverter(int version)
		{
			this._version = version;
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(TrendChartDescriptor);
		}

		public override bool CanRead
		{
			get
			{
				if (this._versionsRequiredConversion.Contains(this._version))
				{
					return true;
				}

				return false;
			}
		}

		public override bool CanWrite => false;

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			// JObject.Load consumes the entire object token from the reader before the descriptor
			// is built.
			return new TrendChartDescriptor(JObject.Load(reader), serializer, _version);
		}

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			throw new System.NotSupportedException();
		}
	}
}
