using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// An application file to load into a device: a memory image in Motorola S-record form. The
    /// header record (S0) names the product the application is for; the data records (S1, S2, S3:
    /// 16, 24 and 32 bit addresses) give the bytes to write, which are joined into contiguous
    /// segments in address order; count (S5, S6) and start address (S7, S8, S9) records are
    /// checked and skipped. Each record's checksum must hold.
    /// </summary>
    public class ApplicationFile
    {
        /// <summary>A run of consecutive bytes to write from Address on.</summary>
        public class Segment
        {
            public Segment(uint address, byte[] data)
            {
                Address = address;
                Data = data;
            }

            public uint Address { get; }

            public byte[] Data { get; }
        }

        private ApplicationFile(string productIdentifier, List<Segment> segments)
        {
            ProductIdentifier = productIdentifier;
            Segments = segments.AsReadOnly();
        }

        /// <summary>The product named by the header record; empty when the file names none.</summary>
        public string ProductIdentifier { get; }

        public IList<Segment> Segments { get; }

        public long TotalByteCount => Segments.Sum(segment => (long)segment.Data.Length);

        /// <exception cref="FormatException">The file is not an application file.</exception>
        /// <exception cref="IOException">The file cannot be read.</exception>
        public static ApplicationFile Read(string path)
        {
            string productIdentifier = string.Empty;
            var records = new SortedDictionary<uint, byte[]>();
            int lineNumber = 0;
            foreach (var rawLine in File.ReadLines(path))
            {
                lineNumber++;
                var line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                byte[] bytes = ParseRecord(line, lineNumber);
                char type = line[1];
                switch (type)
                {
                    case '0':
                        productIdentifier = Encoding.ASCII.GetString(bytes, 3, bytes.Length - 4).TrimEnd('\0', ' ');
                        break;
                    case '1':
                    case '2':
                    case '3':
                        int addressLength = type - '0' + 1;
                        uint address = 0;
                        for (int i = 1; i <= addressLength; i++)
                        {
                            address = (address << 8) | bytes[i];
                        }
                        var data = bytes.Skip(1 + addressLength).Take(bytes.Length - 2 - addressLength).ToArray();
                        if (records.ContainsKey(address))
                        {
                            throw new FormatException(string.Format("Line {0} writes address 0x{1:X8} a second time.", lineNumber, address));
                        }
                        records.Add(address, data);
                        break;
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        break;
                    default:
                        throw new FormatException(string.Format("Line {0} is no S-record of a known type.", lineNumber));
                }
            }
            if (records.Count == 0)
            {
                throw new FormatException("The file holds no data to load.");
            }
            return new ApplicationFile(productIdentifier, JoinSegments(records));
        }

        /// <summary>The bytes of the record after its type (count, address, data, checksum), checked.</summary>
        private static byte[] ParseRecord(string line, int lineNumber)
        {
            if (line.Length < 4 || line[0] != 'S' || (line.Length % 2) != 0)
            {
                throw new FormatException(string.Format("Line {0} is no S-record.", lineNumber));
            }
            var bytes = new byte[(line.Length - 2) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(2 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException(string.Format("Line {0} holds a character that is no hexadecimal digit.", lineNumber));
                }
            }
            if (bytes[0] != bytes.Length - 1)
            {
                throw new FormatException(string.Format("The byte count of line {0} does not match its length.", lineNumber));
            }
            int sum = 0;
            for (int i = 0; i < bytes.Length - 1; i++)
            {
                sum += bytes[i];
            }
            if ((byte)~sum != bytes[bytes.Length - 1])
            {
                throw new FormatException(string.Format("The checksum of line {0} is wrong.", lineNumber));
            }
            int minimumLength = line[1] == '2' || line[1] == '8' ? 5 : line[1] == '3' || line[1] == '7' ? 6 : 4;
            if (bytes.Length < minimumLength)
            {
                throw new FormatException(string.Format("Line {0} is too short for its type.", lineNumber));
            }
            return bytes;
        }

        private static List<Segment> JoinSegments(SortedDictionary<uint, byte[]> records)
        {
            var segments = new List<Segment>();
            uint start = 0;
            var data = new List<byte>();
            foreach (var record in records)
            {
                if (data.Count > 0 && record.Key < start + (uint)data.Count)
                {
                    throw new FormatException(string.Format("The data at 0x{0:X8} overlaps the data before it.", record.Key));
                }
                if (data.Count > 0 && record.Key != start + (uint)data.Count)
                {
                    segments.Add(new Segment(start, data.ToArray()));
                    data.Clear();
                }
                if (data.Count == 0)
                {
                    start = record.Key;
                }
                data.AddRange(record.Value);
            }
            segments.Add(new Segment(start, data.ToArray()));
            return segments;
        }
    }
}
