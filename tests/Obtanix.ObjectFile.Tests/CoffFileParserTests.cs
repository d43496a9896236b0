/*
 * Builds small TI COFF2 images in memory and checks what CoffFileParser reports for them through a
 * RecordingListener. CoffBuilder collects sections and symbol entries as they are added. Build
 * then lays out the header, the section headers, the raw data, the symbol table and the string
 * table in one pass. Symbol returns the index each entry got, and later auxiliary entries use that
 * index as a tag. Parse writes the image to a temporary file because the parser opens a path. One
 * test describes variables with COFF symbolic debug entries; the other stores gcc's DWARF
 * sections, copied from a compiled ELF, in a C6000 COFF file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.ObjectFile.Coff;
using Xunit;

namespace Obtanix.ObjectFile.Tests
{
    /// <summary>
    /// Parses TI COFF2 files written byte by byte here, laid out as TI's COFF application report
    /// describes them.
    /// </summary>
    public class CoffFileParserTests
    {
        /// <summary>
        /// These are the two target identifiers written into the file header. CoffBuilder also
        /// checks for TargetC2800 to choose two-byte address units; any other target gets one-byte
        /// units.
        /// </summary>
        private const ushort TargetC2800 = 0x009d, TargetC6000 = 0x0099;

        /// <summary>
        /// A C2800 file (16-bit address units) with COFF symbolic debug entries and .cinit records.
        /// </summary>
        [Fact]
        public void ReadsVariablesFromCoffDebugSymbols()
        {
            CoffBuilder coff = new CoffBuilder(TargetC2800);
            // .ebss has no data, so its size of 0x40 units is given directly. Variables in it
            // without a .cinit record are expected with a null initial value, as _DeviceMode and
            // _calls are below.
            coff.Section(".ebss", 0x8000, 0x40, 0x80, null);
            // As written here, each .cinit record is a word count, a two-word address with the low
            // word first, then that many data words; a zero count closes the list. Read as signed
            // 16 bits, 0xffd6 is 65494 - 65536 = -42. Taken low word first, 0x5678 and 0x1234 give
            // 0x12345678 = 305419896.
            coff.Section(".cinit", 0x3000, 0, 0x40, Words(
                1, 0x8000, 0, 0xffd6,                 // _Counter = -42
                2, 0x8002, 0, 0x5678, 0x1234,         // _Long32 = 0x12345678
                3, 0x8010, 0, 1000, 0x0000, 0x3e80,   // _Motor1 = { 1000, 0.25f }
                0));
            // These six words at 0x9000 are _Table's elements in memory order. They are expected
            // back as 1, 4, 2, 5, 3, 6 because values are listed with the first index varying
            // fastest.
            coff.Section(".econst", 0x9000, 0, 0x40, Words(1, 2, 3, 4, 5, 6));

            coff.Symbol(".file", 0, -2, 0, 103, Encoding.ASCII.GetBytes("src/ctrl.c"));
            // The auxiliary entry takes the index after its main entry, so a symbol with one uses
            // two indexes. The returned tags let the .eos entries and the variables below refer
            // back to the structure and enumeration definitions.
            int motorTag = coff.Symbol("_Motor", 0, -2, 8, 10, Aux(size: 4));
            coff.Symbol("_speed", 0, -2, 4, 8);
            // _gain's value 1 is its offset in address units, so inside _Motor1 at 0x8010 it lands
            // at 0x8011, as the assertions check.
            coff.Symbol("_gain", 1, -2, 6, 8);
            // _bits is expected to be left out of the flattened members.
            coff.Symbol("_bits", 48, -2, 14, 18, Aux(size: 3));
            coff.Symbol(".eos", 0, -2, 0, 102, Aux(tag: motorTag, size: 4));
            int modeTag = coff.Symbol("$$fake0", 0, -2, 10, 15, Aux(size: 1));
            coff.Symbol("_OFF", 0, -2, 0, 16);
            coff.Symbol("_ON", 5, -2, 0, 16);
            // -1 as an unsigned value is 0xFFFFFFFF, and the _Mode definition is expected to hold
            // it as -1.
            coff.Symbol("_FAULT", unchecked((uint)-1), -2, 0, 16);
            coff.Symbol(".eos", 0, -2, 0, 102, Aux(tag: modeTag, size: 1));
            coff.Symbol("_Mode", 0, -2, 10, 13, Aux(tag: modeTag, size: 1));
            coff.Symbol(".text", 0, 1, 0, 3, new byte[18]);
            coff.Symbol("_Counter", 0x8000, 1, 4, 2);
            coff.Symbol("_Long32", 0x8002, 1, 5, 2);
            // The third .cinit record supplies 1000 for _speed, then 0x0000 and 0x3e80 for _gain.
            // Low word first these form 0x3e800000, the IEEE single-precision pattern of 0.25.
            coff.Symbol("_Motor1", 0x8010, 1, 8, 3, Aux(tag: motorTag, size: 4));
            // The auxiliary entry gives size 6 and dimensions 2 and 3, matching the six .econst
            // words at 0x9000.
            coff.Symbol("_Table", 0x9000, 3, 14 | 3 << 4 | 3 << 6, 2, Aux(size: 6, dimensions: new ushort[] { 2, 3 }));
            coff.Symbol("_DeviceMode", 0x8020, 1, 10, 2, Aux(tag: modeTag, size: 1));
            coff.Symbol("_Pointer", 0x8021, 1, 4 | 1 << 4, 2);
            coff.Symbol("_Tick", 0x100, 2, 4 | 2 << 4, 2, new byte[18]);
            coff.Symbol(".bf", 0x100, 2, 0, 101, new byte[18]);
            coff.Symbol("_calls", 0x8022, 1, 4, 3);
            coff.Symbol(".ef", 0x110, 2, 0, 101, new byte[18]);

            RecordingListener listener = Parse(coff.Build());

            var counter = listener.Items["_Counter"];
            Assert.Equal(0x8000u, counter.Address);
            Assert.Equal(16, counter.Type.BitCount);
            Assert.Equal("-42", counter.Value);
            Assert.Equal("305419896", listener.Items["_Long32"].Value);
            Assert.Equal(32, listener.Items["_Long32"].Type.BitCount);

            // The keys for _Motor1's members start with the file name from the .file entry,
            // stripped of its directory.
            Assert.Equal("1000", listener.Items["ctrl..c._Motor1._speed"].Value);
            var gain = listener.Items["ctrl..c._Motor1._gain"];
            Assert.Equal(0x8011u, gain.Address);
            Assert.Equal(DataTypeEncodings.Float, gain.Type.DataTypeEncoding);
            Assert.Equal("0.25", gain.Value);
            Assert.False(listener.Items.ContainsKey("ctrl..c._Motor1._bits"));
            // _calls sits between .bf and .ef after _Tick, so it is keyed under the file and the
            // function. It has no .cinit record, so its value is null.
            Assert.Null(listener.Items["ctrl..c._Tick._calls"].Value);

            var table = listener.Arrays["_Table"];
            Assert.Equal(new[] { 2, 3 }, table.Sizes);
            Assert.Equal(DataTypeEncodings.Unsigned, table.Type.DataTypeEncoding);
            Assert.Equal(new[] { "1", "4", "2", "5", "3", "6" }, table.Values);
            // Element [1][2] is 1 * 3 + 2 = 5 elements in, and each 16-bit element is one address
            // unit, so its address is 0x9000 + 5 = 0x9005.
            Assert.Equal(0x9005u, table.Type.CalculateArrayAddress(table.Address, new[] { 1, 2 }, table.Sizes));

            var mode = listener.Enumerations["_DeviceMode"];
            Assert.Equal("_Mode", mode.EnumName);
            Assert.Equal(16, mode.Type.BitCount);
            Assert.Null(mode.Value);
            // The definition keeps 0, 5 and -1 in the order of its member entries.
            Assert.Equal(new object[] { 0, 5, -1 }, listener.Definitions["_Mode"].Values.Cast<object>().ToArray());

            Assert.DoesNotContain(listener.Items.Keys, name => name.Contains("Pointer") || name.Contains(".text") || name == "_Tick");
        }

        /// <summary>
        /// A C6000 file whose debug information is DWARF, as TI's compilers write by default: the
        /// sections of a gcc-linked program put in a COFF file.
        /// </summary>
        [Fact]
        public void ReadsVariablesFromDwarfSectionsInCoff()
        {
            // Builds a linked DWARF 4 program. Its section addresses are copied into the COFF
            // section headers so that the addresses in the debug information match.
            string elf = ElfParserTests.Compile("-gdwarf-4 -no-pie");
            string directory = Path.GetDirectoryName(elf);
            CoffBuilder coff = new CoffBuilder(TargetC6000);
            foreach (string name in new[] { ".data", ".debug_info", ".debug_abbrev", ".debug_str" })
            {
                // objdump -h lines are split on spaces. On the row whose second field is the
                // section name, the fourth field is the VMA, read as hex.
                string headers = ElfParserTests.Run(directory, "objdump", "-h ctrl.elf");
                string[] fields = headers.Split('\n').Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .First(f => f.Length > 3 && f[1] == name);
                // objcopy writes the section's raw bytes to section.bin, which is overwritten for
                // each name.
                ElfParserTests.Run(directory, "objcopy", "--dump-section " + name + "=section.bin ctrl.elf");
                byte[] contents = File.ReadAllBytes(Path.Combine(directory, "section.bin"));
                // On C6000 one unit is one byte, so the section size is the byte count of the
                // contents.
                coff.Section(name, Convert.ToUInt32(fields[3], 16), 0, name == ".data" ? 0x40u : 0x10u, contents);
            }

            RecordingListener listener = Parse(coff.Build());

            // The ELF parse of the same program gives the reference address for Counter.
            RecordingListener fromElf = ElfParserTests.Parse(elf);
            Assert.Equal(fromElf.Items["Counter"].Address, listener.Items["Counter"].Address);
            Assert.Equal("-42", listener.Items["Counter"].Value);
            Assert.Equal("1.5", listener.Items["ctrl..c.Gain"].Value);
            Assert.Equal("0.25", listener.Items["Motor1.gain"].Value);
            Assert.Equal(new[] { "1", "4", "2", "5", "3", "6" }, listener.Arrays["Matrix"].Values);
            Assert.Equal("Mode", listener.Enumerations["DeviceMode"].EnumName);
            Assert.Equal("MODE_ON", listener.Enumerations["DeviceMode"].Value);
        }

        private static RecordingListener Parse(byte[] coff)
        {
            // The parser opens a path, so the image goes to a uniquely named temporary file, which
            // is deleted once the parser is closed.
            string path = Path.Combine(Path.GetTempPath(), "objectfile-" + Guid.NewGuid().ToString("N") + ".out");
            File.WriteAllBytes(path, coff);
            RecordingListener listener = new RecordingListener();
            CoffFileParser parser = new CoffFileParser(path, listener);
            parser.Parse();
            parser.Close();
            File.Delete(path);
            return listener;
        }

        private static byte[] Words(params int[] words)
        {
            // Each value becomes two bytes, low byte first, keeping only the low 16 bits; 0xffd6
            // becomes d6 ff.
            return words.SelectMany(w => new[] { (byte)w, (byte)(w >> 8) }).ToArray();
        }

        /// <summary>
        /// An auxiliary entry: tag index (bytes 0-3), size (6-7), dimensions (8-15).
        /// </summary>
        private static byte[] Aux(int tag = 0, int size = 0, ushort[] dimensions = null)
        {
            // Dimensions take two bytes each from byte 8, so four of them fit before byte 16.
            byte[] aux = new byte[18];
            BitConverter.GetBytes(tag).CopyTo(aux, 0);
            BitConverter.GetBytes((ushort)size).CopyTo(aux, 6);
            for (int i = 0; dimensions != null && i < dimensions.Length; i++)
            {
                BitConverter.GetBytes(dimensions[i]).CopyTo(aux, 8 + 2 * i);
            }
            return aux;
        }

        /// <summary>
        /// Writes a little-endian COFF2 file: file header, section headers, raw data, symbol
        /// table and string table.
        /// </summary>
        private sealed class CoffBuilder
        {
            private readonly ushort _target;
            private readonly int _unitBytes;
            /// <summary>
            /// Each section is stored as name, address, size in address units, flags and raw data.
            /// The data is null for a section with no bytes in the file.
            /// </summary>
            private readonly List<Tuple<string, uint, uint, uint, byte[]>> _sections = new List<Tuple<string, uint, uint, uint, byte[]>>();
            /// <summary>
            /// The symbol entries and the string table grow as symbols and long names are added, so
            /// Build only copies them.
            /// </summary>
            private readonly MemoryStream _symbols = new MemoryStream();
            private readonly MemoryStream _strings = new MemoryStream();
            /// <summary>
            /// Auxiliary entries are counted too, because both the tags and the header's symbol
            /// count include them.
            /// </summary>
            private int _symbolCount;

            public CoffBuilder(ushort target)
            {
                _target = target;
                // C2800 addresses 16-bit units, so a section's size in units is its byte count
                // halved.
                _unitBytes = target == TargetC2800 ? 2 : 1;
                // The string table begins with a four-byte length, reserved here and filled in by
                // Build, so the first string lands at offset 4.
                _strings.Write(new byte[4], 0, 4);
            }

            public void Section(string name, uint address, uint units, uint flags, byte[] data)
            {
                // When data is given, the units argument is ignored and the size comes from the
                // data: .econst's 12 bytes on C2800 are 6 units.
                _sections.Add(Tuple.Create(name, address, data == null ? units : (uint)(data.Length / _unitBytes), flags, data));
            }

            /// <returns>The symbol's index.</returns>
            public int Symbol(string name, uint value, short section, int type, byte storageClass, byte[] aux = null)
            {
                // Each main entry is 18 bytes: name 8, value 4, section 2, type 2, storage class 1
                // and auxiliary count 1.
                int index = _symbolCount;
                Write(_symbols, Name(name));
                Write(_symbols, BitConverter.GetBytes(value));
                Write(_symbols, BitConverter.GetBytes(section));
                Write(_symbols, BitConverter.GetBytes((ushort)type));
                _symbols.WriteByte(storageClass);
                _symbols.WriteByte((byte)(aux == null ? 0 : 1));
                _symbolCount++;
                if (aux != null)
                {
                    byte[] entry = new byte[18];
                    // An auxiliary entry is padded or cut to exactly 18 bytes.
                    Array.Copy(aux, entry, Math.Min(18, aux.Length));
                    Write(_symbols, entry);
                    _symbolCount++;
                }
                return index;
            }

            public byte[] Build()
            {
                MemoryStream file = new MemoryStream();
                // The file header is 22 bytes and each section header 48, and raw data starts
                // right after them. With three sections it starts at 22 + 144 = 166.
                long dataOffset = 22 + 48 * _sections.Count;
                // The symbol table follows all raw data; sections without data add nothing to its
                // offset.
                long symbolTable = dataOffset + _sections.Sum(s => s.Item5 == null ? 0 : s.Item5.Length);
                Write(file, BitConverter.GetBytes((ushort)0xc2));
                Write(file, BitConverter.GetBytes((ushort)_sections.Count));
                Write(file, BitConverter.GetBytes(0));
                Write(file, BitConverter.GetBytes((uint)symbolTable));
                Write(file, BitConverter.GetBytes(_symbolCount));
                Write(file, BitConverter.GetBytes((ushort)0));
                Write(file, BitConverter.GetBytes((ushort)0x0102)); // little endian, executable
                Write(file, BitConverter.GetBytes(_target));
                foreach (var section in _sections)
                {
                    Write(file, Name(section.Item1));
                    Write(file, BitConverter.GetBytes(section.Item2));
                    Write(file, BitConverter.GetBytes(section.Item2));
                    Write(file, BitConverter.GetBytes(section.Item3));
                    // A section without data gets a data pointer of 0. dataOffset advances only
                    // past sections with data, in the same order the data is written below.
                    Write(file, BitConverter.GetBytes(section.Item5 == null ? 0u : (uint)dataOffset));
                    Write(file, new byte[16]);
                    Write(file, BitConverter.GetBytes(section.Item4));
                    Write(file, new byte[4]);
                    dataOffset += section.Item5 == null ? 0 : section.Item5.Length;
                }
                // Raw data is written in section order, matching the offsets in the headers.
                foreach (var section in _sections.Where(s => s.Item5 != null))
                {
                    Write(file, section.Item5);
                }
                Write(file, _symbols.ToArray());
                byte[] strings = _strings.ToArray();
                // The length field counts its own four bytes.
                BitConverter.GetBytes(strings.Length).CopyTo(strings, 0);
                Write(file, strings);
                return file.ToArray();
            }

            private byte[] Name(string name)
            {
                byte[] field = new byte[8];
                byte[] text = Encoding.ASCII.GetBytes(name);
                // Names of up to eight bytes are stored in the field itself, padded with zeros and
                // with no terminator at eight. Longer names such as _DeviceMode go to the string
                // table, with zeros in bytes 0-3 and the string's offset in bytes 4-7.
                if (text.Length <= 8)
                {
                    text.CopyTo(field, 0);
                }
                else
                {
                    // The length is taken before the string is added, so it is the offset where
                    // the string starts.
                    BitConverter.GetBytes((int)_strings.Length).CopyTo(field, 4);
                    Write(_strings, text);
                    _strings.WriteByte(0);
                }
                return field;
            }

            private static void Write(Stream stream, byte[] bytes)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
