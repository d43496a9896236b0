/*
 * Turns a byte image into Motorola S-record lines. Record adds each line's count and checksum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obtanix.Tests
{
    internal static class SRecordWriter
    {
        /// <summary>The image as Motorola S-records: an S0 header naming the product, S3 data records of 32 bytes, an S7 end.</summary>
        public static string[] SRecords(string product, uint address, byte[] image)
        {
            // The header body is a zero 16-bit address followed by the product name in ASCII.
            var lines = new List<string> { Record('0', new byte[] { 0, 0 }.Concat(Encoding.ASCII.GetBytes(product)).ToArray()) };
            for (int offset = 0; offset < image.Length; offset += 32)
            {
                // Each record starts 32 bytes further on, and the last may be shorter: a 70-byte
                // image gives records of 32, 32 and 6 bytes at offsets 0, 32 and 64.
                uint at = address + (uint)offset;
                // The address is written as four bytes, most significant first.
                var addressBytes = new[] { (byte)(at >> 24), (byte)(at >> 16), (byte)(at >> 8), (byte)at };
                lines.Add(Record('3', addressBytes.Concat(image.Skip(offset).Take(32)).ToArray()));
            }
            lines.Add(Record('7', new byte[4]));
            return lines.ToArray();
        }

        private static string Record(char type, byte[] body)
        {
            // The count covers the body plus the checksum byte.
            var bytes = new[] { (byte)(body.Length + 1) }.Concat(body).ToArray();
            // The checksum is the ones' complement of the low byte of the sum of count and body:
            // for body {0, 0}, the count is 3, the sum is 3, and the checksum is 0xFC.
            byte checksum = (byte)~bytes.Aggregate(0, (sum, b) => sum + b);
            return "S" + type + string.Concat(bytes.Concat(new[] { checksum }).Select(b => b.ToString("X2")));
        }
    }
}
