using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELFSharp.ELF;
using ELFSharp.ELF.Sections;

namespace Obtanix.ObjectFile.ELF
{
    /// <summary>
    /// Reads the global and static variables of an ELF file (executable or relocatable object) from
    /// its DWARF debug information, with initial values from its data sections. The sections and
    /// symbols are read with ELFSharp. In a relocatable object the allocated sections are laid out
    /// one after the other from address 0, as a linker would place them, and the relocations of the
    /// debug sections are applied (x86-64 and i386).
    /// </summary>
    public class ElfParser
    {
        private const ulong SectionFlagTls = 0x400, SectionFlagCompressed = 0x800;

        private readonly Stream _stream;

        /// <param name="stream">A seekable stream; the caller closes it.</param>
        public ElfParser(Stream stream)
        {
            _stream = stream;
        }

        public void Parse(IObjectFileParserListener listener)
        {
            IELF elf = ELFReader.Load(_stream, false);
            Image image = elf.Class == Class.Bit64 ? Image.Read((ELF<ulong>)elf) : Image.Read((ELF<uint>)elf);

            DwarfReader dwarf = new DwarfReader(image.DebugSection, image.LittleEndian, 8 * image.UnitBytes);
            new VariableEmitter(listener, image.ReadMemory, image.LittleEndian).Emit(dwarf.ReadVariables());
        }

        /// <summary>
        /// The parts of an ELF file that the debug information refers to.
        /// </summary>
        private sealed class Image
        {
            private List<Section> _sections;
            private ulong[] _symbolValues;
            private Machine _machine;
            private bool _is64;
            private bool _relocatable;

            public bool LittleEndian { get; private set; }

            /// <summary>
            /// Bytes per address unit: 2 on TI C2000 and C5500, whose addresses count 16-bit words.
            /// </summary>
            public int UnitBytes { get; private set; }

            public static Image Read<T>(ELF<T> elf) where T : struct
            {
                Image image = new Image
                {
                    _machine = elf.Machine,
                    _is64 = elf.Class == Class.Bit64,
                    _relocatable = elf.Type == FileType.Relocatable,
                    LittleEndian = elf.Endianess == ELFSharp.Endianess.LittleEndian,
                    UnitBytes = elf.Machine == Machine.TIC2000 || elf.Machine == Machine.TIC5500 ? 2 : 1
                };

                image._sections = elf.Sections.Select((s, index) => new Section
                {
                    Name = s.Name,
                    Type = s.Type,
                    Flags = Convert.ToUInt64(s.RawFlags),
                    Address = Convert.ToUInt64(s.LoadAddress),
                    Size = Convert.ToUInt64(s.Size),
                    Alignment = Math.Max(1UL, Convert.ToUInt64(s.Alignment)),
                    Source = s
                }).ToList();

                if (image._relocatable)
                {
                    // Place the allocated sections; the others keep address 0, so that a
                    // relocation against a debug section yields an offset within it.
                    ulong next = 0;
                    foreach (Section section in image._sections.Where(s => s.IsAllocated))
                    {
                        next = (next + section.Alignment - 1) / section.Alignment * section.Alignment;
                        section.Address = next;
                        next += section.Size;
                    }

                    SymbolTable<T> symbols = elf.GetSections<SymbolTable<T>>().FirstOrDefault(t => t.Type == SectionType.SymbolTable);
                    image._symbolValues = symbols == null
                        ? new ulong[0]
                        : symbols.Entries.Select(symbol => image.SymbolValue(symbol)).ToArray();
                }
                return image;
            }

            private ulong SymbolValue<T>(SymbolEntry<T> symbol) where T : struct
            {
                ulong value = Convert.ToUInt64(symbol.Value);
                if (symbol.IsPointedIndexSpecial)
                {
                    return symbol.SpecialPointedSectionIndex == SpecialSectionIndex.Absolute ? value : 0;
                }
                int index = symbol.PointedSectionIndex;
                return index < _sections.Count ? _sections[index].Address + value : value;
            }

            /// <summary>
            /// A section's contents by name, with its relocations applied in a relocatable object.
            /// </summary>
            public byte[] DebugSection(string name)
            {
                Section section = _sections.FirstOrDefault(s => s.Name == name && s.Type == SectionType.ProgBits);
                if (section == null || (section.Flags & SectionFlagCompressed) != 0)
                {
                    return null;
                }
                byte[] contents = (byte[])section.Source.GetContents().Clone();
                if (_relocatable)
                {
                    foreach (Section relocations in _sections.Where(s =>
                        (s.Type == SectionType.RelocationAddends && s.Name == ".rela" + name) ||
                        (s.Type == SectionType.Relocation && s.Name == ".rel" + name)))
                    {
                        Relocate(contents, relocations);
                    }
                }
                return contents;
            }

            private void Relocate(byte[] contents, Section relocations)
            {
                bool withAddends = relocations.Type == SectionType.RelocationAddends;
                int wordSize = _is64 ? 8 : 4;
                int entrySize = wordSize * (withAddends ? 3 : 2);
                ByteReader reader = new ByteReader(relocations.Source.GetContents(), LittleEndian);
                while (reader.Position + entrySize <= reader.Length)
                {
                    long offset = (long)reader.Unsigned(wordSize);
                    ulong info = reader.Unsigned(wordSize);
                    long addend = withAddends ? (long)reader.Unsigned(wordSize) : 0;
                    if (!_is64)
                    {
                        addend = (int)addend;
                    }
                    ulong symbolIndex = _is64 ? info >> 32 : info >> 8;
                    uint type = (uint)(_is64 ? info & 0xffffffff : info & 0xff);

                    int size = RelocationSize(type);
                    if (size == 0 || symbolIndex >= (ulong)_symbolValues.Length || offset + size > contents.Length)
                    {
                        continue;
                    }
                    if (!withAddends)
                    {
                        addend = (long)new ByteReader(contents, LittleEndian, offset).Unsigned(size);
                    }
                    Write(contents, offset, size, _symbolValues[symbolIndex] + (ulong)addend);
                }
            }

            /// <summary>
            /// The size of the absolute relocations that debug sections use: R_X86_64_64,
            /// R_X86_64_32 and R_X86_64_32S, R_386_32. Others are not applied.
            /// </summary>
            private int RelocationSize(uint type)
            {
                switch (_machine)
                {
                    case Machine.AMD64:
                        return type == 1 ? 8 : type == 10 || type == 11 ? 4 : 0;
                    case Machine.Intel386:
                        return type == 1 ? 4 : 0;
                    default:
                        return 0;
                }
            }

            private void Write(byte[] contents, long offset, int size, ulong value)
            {
                for (int i = 0; i < size; i++)
                {
                    contents[offset + (LittleEndian ? i : size - 1 - i)] = (byte)(value >> (8 * i));
                }
            }

            /// <summary>
            /// The initial contents of <paramref name="units"/> address units, zeros in a section
            /// without contents (.bss), null outside the allocated sections.
            /// </summary>
            public byte[] ReadMemory(ulong address, int units)
            {
                foreach (Section section in _sections)
                {
                    ulong sizeInUnits = section.Size / (ulong)UnitBytes;
                    if (!section.IsAllocated || (section.Flags & SectionFlagTls) != 0 ||
                        address < section.Address || address + (ulong)units > section.Address + sizeInUnits)
                    {
                        continue;
                    }
                    byte[] bytes = new byte[units * UnitBytes];
                    if (section.Type != SectionType.NoBits)
                    {
                        Array.Copy(section.Contents, (long)(address - section.Address) * UnitBytes, bytes, 0, bytes.Length);
                    }
                    return bytes;
                }
                return null;
            }
        }

        private sealed class Section
        {
            private byte[] _contents;

            public string Name;
            public SectionType Type;
            public ulong Flags;
            public ulong Address;
            public ulong Size;
            public ulong Alignment;
            public ISection Source;

            public bool IsAllocated => (Flags & 0x2) != 0 && Type != SectionType.Null;

            public byte[] Contents => _contents ?? (_contents = Source.GetContents());
        }
    }
}
