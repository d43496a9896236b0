using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Obtanix.ObjectFile.Coff
{
    /// <summary>
    /// The headers, sections and symbol table of a TI COFF file (COFF0, COFF1 and COFF2, as laid
    /// out in TI's "Common Object File Format" application report), and the initial memory
    /// contents from its initialized sections and .cinit records.
    /// </summary>
    internal sealed class CoffFile
    {
        public const int SymbolEntrySize = 18;
        private const uint SectionBss = 0x80, SectionCopy = 0x10, SectionDummy = 0x01, SectionNoLoad = 0x02;

        private readonly byte[] _data;
        private readonly int _stringTable;
        private readonly Dictionary<ulong, byte[]> _autoInitialized = new Dictionary<ulong, byte[]>();

        public CoffFile(byte[] data)
        {
            _data = data;
            if (data.Length < 20)
            {
                throw new InvalidDataException("The file is too short for a COFF header.");
            }

            // The header is in the target's byte order. COFF1 and COFF2 start with a version word;
            // COFF0 starts with the target ID (0x0090 to 0x00a1 for TI's targets).
            int littleWord = data[0] | data[1] << 8, bigWord = data[0] << 8 | data[1];
            bool hasVersion = littleWord == 0xc1 || littleWord == 0xc2 || bigWord == 0xc1 || bigWord == 0xc2;
            LittleEndian = hasVersion ? littleWord == 0xc1 || littleWord == 0xc2 : littleWord >= 0x90 && littleWord <= 0xa1;
            ByteReader reader = new ByteReader(data, LittleEndian);
            ushort version = reader.U16();
            int sectionCount = reader.U16();
            reader.U32(); // time stamp
            long symbolTable = reader.U32();
            SymbolCount = (int)reader.U32();
            int optionalHeaderSize = reader.U16();
            reader.U16(); // flags
            TargetId = hasVersion ? reader.U16() : version;

            UnitBytes = TargetId == TargetC2800 || TargetId == TargetC5400 || TargetId == TargetC5500 ? 2 : 1;
            SymbolTableOffset = symbolTable;
            _stringTable = (int)(symbolTable + SymbolCount * SymbolEntrySize);

            reader.Position += optionalHeaderSize;
            for (int i = 0; i < sectionCount; i++)
            {
                Sections.Add(ReadSection(reader, version == 0xc2));
            }
            ReadAutoInitialization();
        }

        public const ushort TargetC5400 = 0x0098, TargetC6000 = 0x0099, TargetC5500 = 0x009c, TargetC2800 = 0x009d;

        public bool LittleEndian { get; }

        public ushort TargetId { get; }

        /// <summary>
        /// Bytes per address unit: 2 on C2800 and C5400/C5500, whose addresses and section sizes
        /// count 16-bit words.
        /// </summary>
        public int UnitBytes { get; }

        public long SymbolTableOffset { get; }

        public int SymbolCount { get; }

        public List<CoffSection> Sections { get; } = new List<CoffSection>();

        private CoffSection ReadSection(ByteReader reader, bool coff2)
        {
            CoffSection section = new CoffSection { Name = Name(reader.Bytes(8)) };
            reader.U32(); // physical address
            section.Address = reader.U32();
            section.Size = reader.U32();
            section.DataOffset = reader.U32();
            reader.U32(); // relocation entries
            if (coff2)
            {
                reader.U32(); // line number entries
                reader.U32(); // relocation count
                reader.U32(); // line number count
                section.Flags = reader.U32();
                reader.U16(); // reserved
                reader.U16(); // memory page
            }
            else
            {
                reader.U32(); // line number entries
                reader.U16(); // relocation count
                reader.U16(); // line number count
                section.Flags = reader.U16();
                reader.U8(); // reserved
                reader.U8(); // memory page
            }
            return section;
        }

        /// <summary>
        /// An 8-byte name field: the name itself, or four zero bytes and an offset into the string table.
        /// </summary>
        public string Name(byte[] field)
        {
            if (field[0] == 0 && field[1] == 0 && field[2] == 0 && field[3] == 0)
            {
                long offset = new ByteReader(field, LittleEndian, 4).U32();
                return ByteReader.StringAt(_data, _stringTable + offset);
            }
            int length = Array.IndexOf(field, (byte)0);
            return Encoding.ASCII.GetString(field, 0, length < 0 ? field.Length : length);
        }

        public ByteReader Symbol(int index)
        {
            return new ByteReader(_data, LittleEndian, SymbolTableOffset + (long)index * SymbolEntrySize);
        }

        /// <summary>
        /// The contents of a section in bytes; null for one without contents.
        /// </summary>
        public byte[] Contents(CoffSection section)
        {
            if (section.DataOffset == 0 || (section.Flags & SectionBss) != 0)
            {
                return null;
            }
            long length = Math.Min((long)section.Size * UnitBytes, _data.Length - section.DataOffset);
            return new ByteReader(_data, LittleEndian, section.DataOffset).Bytes(Math.Max(0, length));
        }

        public byte[] Contents(string sectionName)
        {
            CoffSection section = Sections.FirstOrDefault(s => s.Name == sectionName);
            return section == null ? null : Contents(section);
        }

        /// <summary>
        /// The initial contents of a number of address units: from a .cinit record that
        /// initializes them, or from the loaded section that holds them; null if neither does.
        /// </summary>
        public byte[] ReadMemory(ulong address, int units)
        {
            int length = units * UnitBytes;
            foreach (KeyValuePair<ulong, byte[]> record in _autoInitialized)
            {
                if (address >= record.Key && (address - record.Key) * (ulong)UnitBytes + (ulong)length <= (ulong)record.Value.Length)
                {
                    return Slice(record.Value, (long)(address - record.Key) * UnitBytes, length);
                }
            }
            foreach (CoffSection section in Sections)
            {
                if ((section.Flags & (SectionBss | SectionCopy | SectionDummy | SectionNoLoad)) == 0 &&
                    address >= section.Address && address + (ulong)units <= (ulong)section.Address + section.Size)
                {
                    byte[] contents = Contents(section);
                    if (contents != null && (long)(address - section.Address) * UnitBytes + length <= contents.Length)
                    {
                        return Slice(contents, (long)(address - section.Address) * UnitBytes, length);
                    }
                }
            }
            return null;
        }

        private static byte[] Slice(byte[] data, long offset, int length)
        {
            byte[] slice = new byte[length];
            Array.Copy(data, offset, slice, 0, length);
            return slice;
        }

        /// <summary>
        /// The .cinit records that the C run-time copies into variables at start-up. On C2800 and
        /// C5400/C5500 a record is a word count (negative for program memory), a 32-bit address
        /// and the data words; on C6000 and the byte-addressed targets it is a byte count, a 32-bit
        /// address and the data, each record aligned to 8 bytes. A zero count ends the table.
        /// </summary>
        private void ReadAutoInitialization()
        {
            byte[] cinit = Contents(".cinit");
            if (cinit == null)
            {
                return;
            }
            ByteReader reader = new ByteReader(cinit, LittleEndian);
            try
            {
                while (reader.Position < reader.Length)
                {
                    long length;
                    ulong address;
                    if (UnitBytes == 2)
                    {
                        length = Math.Abs((short)reader.U16()) * 2L;
                        if (length == 0)
                        {
                            break;
                        }
                        // A 32-bit field is stored as two words, the less significant first.
                        ulong low = reader.U16();
                        address = (low | (ulong)reader.U16() << 16) & 0x3fffff;
                        _autoInitialized[address] = reader.Bytes(length);
                    }
                    else
                    {
                        length = reader.U32();
                        if (length == 0)
                        {
                            break;
                        }
                        address = reader.U32();
                        _autoInitialized[address] = reader.Bytes(length);
                        reader.Position = (reader.Position + 7) / 8 * 8;
                    }
                }
            }
            catch (InvalidDataException)
            {
                // A table that runs past the section's end keeps the records read so far.
            }
        }
    }

    internal sealed class CoffSection
    {
        public string Name;
        public uint Address;

        /// <summary>
        /// In address units.
        /// </summary>
        public uint Size;

        public long DataOffset;
        public uint Flags;
    }
}
