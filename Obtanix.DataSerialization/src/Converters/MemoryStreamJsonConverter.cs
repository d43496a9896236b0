/*
 * Serializes MemoryStream values as a gzip-compressed byte array, which Json.NET writes as a
 * base64 string, and reverses this on read. WriteJson compresses the stream from its current
 * position and then rewinds it to 0. ReadJson decompresses into a new stream and rewinds it before
 * returning.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Obtanix.DataSerialization.Converters
{
    public class MemoryStreamJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(MemoryStream).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            using (var compressedStream = new MemoryStream(serializer.Deserialize<byte[]>(reader)))
            {
                var decompressed = new MemoryStream();
                // leaveOpen keeps compressedStream usable until the outer using disposes it.
                using (var decompressionStream = new GZipStream(compressedStream, CompressionMode.Decompress, true))
                    decompressionStream.CopyTo(decompressed);

                // CopyTo leaves the position at the end, so without this the caller would read
                // nothing.
                decompressed.Position = 0;
                return decompressed;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var memoryStream = value as MemoryStream;
            try
            {
                using (var compressedStream = new MemoryStream())
                {
                    // The GZipStream must be disposed before ToArray so the gzip trailer is
                    // flushed into compressedStream; leaveOpen lets ToArray still run afterwards.
                    using (var compressionStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
                        memoryStream.CopyTo(compressionStream);

                    serializer.Serialize(writer, compressedStream.ToArray());
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Unable to convert memory stream to JSON object.", ex);
            }
            finally
            {
                // Runs even when compression failed, so the caller's stream is always left
                // rewound.
                memoryStream.Position = 0;
            }
        }
    }
}
