/*
 * ReadVariables walks the symbol table twice and steps over each entry's auxiliary entries. The
 * first pass collects the typedef names of enumerations. The second pass tracks the current source
 * file and function, and turns each external or static data symbol into an ObjectVariable with the
 * symbol's value and type. TypeOf decodes a type word into arrays over a basic, structure, union
 * or enumeration type, and pointers and functions get no type. Tag builds structure, union and
 * enumeration types from the member entries after a tag symbol and caches them by tag index, so
 * each type is built only once.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obtanix.ObjectFile.Coff
{
    /// <summary>
    /// Reads the global and static variables from the symbolic debug entries of a COFF symbol
    /// table: a symbol's type word holds its basic type (4 bits) and up to six derived types
    /// (2 bits each, the outermost first); its auxiliary entry holds the structure, union or
    /// enumeration tag's index and up to four array dimensions. The members of a tag follow it,
    /// up to its end-of-structure entry. Names are kept as the symbol table spells them.
    /// </summary>
    internal sealed class CoffSymbolReader
    {
        // Storage classes
        private const int ClassExternal = 2, ClassStatic = 3, ClassMemberOfStructure = 8, ClassStructureTag = 10,
            ClassMemberOfUnion = 11, ClassUnionTag = 12, ClassTypedef = 13, ClassEnumerationTag = 15,
            ClassMemberOfEnumeration = 16, ClassField = 18, ClassFunction = 101, ClassEndOfStructure = 102, ClassFile = 103;

        // Basic types
        private const int TypeSignedChar = 1, TypeChar = 2, TypeShort = 3, TypeInt = 4, TypeLong = 5, TypeFloat = 6,
            TypeDouble = 7, TypeStruct = 8, TypeUnion = 9, TypeEnum = 10, TypeLongDouble = 11, TypeUnsignedChar = 12,
            TypeUnsignedShort = 13, TypeUnsignedInt = 14, TypeUnsignedLong = 15;

        /// <summary>
        /// Two-bit derived-type codes. TypeOf rejects any other nonzero code, such as 1, so only
        /// plain values and arrays of them get a type.
        /// </summary>
        private const int DerivedNone = 0, DerivedFunction = 2, DerivedArray = 3;

        private readonly CoffFile _file;
        /// <summary>
        /// Types built so far, keyed by tag symbol index. A null entry marks a tag that gives no
        /// type or is still being built.
        /// </summary>
        private readonly Dictionary<int, VariableType> _tags = new Dictionary<int, VariableType>();
        /// <summary>
        /// Filled by the first pass of ReadVariables before any tag is built, so Tag can name an
        /// anonymous enumeration after its typedef. The first typedef found for a tag wins.
        /// </summary>
        private readonly Dictionary<int, string> _typedefNames = new Dictionary<int, string>();

        public CoffSymbolReader(CoffFile file)
        {
            _file = file;
        }

        public List<ObjectVariable> ReadVariables()
        {
            List<ObjectVariable> variables = new List<ObjectVariable>();
            string sourceFile = null, function = null, lastFunction = null;

            // Each step skips the entry's auxiliary entries, which are indexed like symbol entries
            // and follow them directly.
            for (int index = 0; index < _file.SymbolCount; index += 1 + Read(index).AuxiliaryCount)
            {
                Symbol symbol = Read(index);
                if (symbol.Class == ClassTypedef && symbol.Type == TypeEnum && symbol.AuxiliaryCount > 0)
                {
                    int tag = TagIndex(index);
                    if (!_typedefNames.ContainsKey(tag))
                    {
                        _typedefNames[tag] = symbol.Name;
                    }
                }
            }

            for (int index = 0; index < _file.SymbolCount; index += 1 + Read(index).AuxiliaryCount)
            {
                Symbol symbol = Read(index);
                switch (symbol.Class)
                {
                    case ClassFile:
                        // Statics that follow are named under this file. The name comes from the
                        // auxiliary entry when there is one, otherwise from the symbol's own name
                        // field.
                        sourceFile = symbol.AuxiliaryCount > 0 ? FileName(index + 1) : symbol.Name;
                        break;
                    case ClassFunction:
                        // A .bf entry opens the body of the function last seen as a function
                        // symbol. Any other function-class entry clears it, so statics outside a
                        // body are named without a function.
                        function = symbol.Name == ".bf" ? lastFunction : null;
                        break;
                    case ClassExternal:
                    case ClassStatic:
                        // Bits 4 and 5 hold the outermost derived type. A function symbol is only
                        // remembered for the next .bf entry.
                        if (((symbol.Type >> 4) & 3) == DerivedFunction)
                        {
                            lastFunction = symbol.Name;
                        }
                        else if (symbol.Section > 0 && symbol.Type != 0)
                        {
                            // Only symbols with a positive section number and a nonzero type word
                            // get here. An external symbol keeps its name, while a static one is
                            // qualified through VariableEmitter.StaticName.
                            variables.Add(new ObjectVariable(
                                symbol.Class == ClassExternal ? symbol.Name : VariableEmitter.StaticName(sourceFile, function, symbol.Name),
                                symbol.Value,
                                TypeOf(symbol.Type, symbol.AuxiliaryCount > 0 ? index + 1 : -1)));
                        }
                        break;
                }
            }
            return variables;
        }

        private VariableType TypeOf(int type, int auxiliary)
        {
            // Example: int[3][4] has the type word 4 | 3<<4 | 3<<6 = 0xF4. The loop counts 2
            // arrays, bits 8 and 9 are 0, and the element type is int.
            int arrays = 0;
            while (arrays < 6 && ((type >> (4 + 2 * arrays)) & 3) == DerivedArray)
            {
                arrays++;
            }
            // After the leading arrays the next code must be none. The word 0x14, with code 1
            // outermost, returns null here.
            if (arrays < 6 && ((type >> (4 + 2 * arrays)) & 3) != DerivedNone)
            {
                return null; // a pointer or a function, or an array of them
            }

            VariableType element = BasicType(type & 0xf, auxiliary);
            if (arrays == 0 || element == null)
            {
                return element;
            }
            // The auxiliary entry holds at most four dimensions. Five or six array levels, or no
            // auxiliary entry, give no type.
            if (auxiliary < 0 || arrays > 4)
            {
                return null;
            }
            ByteReader reader = _file.Symbol(auxiliary);
            // The dimensions are 16-bit values starting at byte 8 of the auxiliary entry. A zero
            // dimension gives no type.
            reader.Position += 8;
            int[] sizes = new int[arrays];
            for (int i = 0; i < arrays; i++)
            {
                sizes[i] = reader.U16();
                if (sizes[i] == 0)
                {
                    return null;
                }
            }
            return new ArrayType(element, sizes);
        }

        private VariableType BasicType(int basic, int auxiliary)
        {
            switch (basic)
            {
                case TypeStruct:
                case TypeUnion:
                case TypeEnum:
                    // auxiliary - 1 is the owning symbol, and TagIndex reads the tag's index from
                    // that symbol's auxiliary entry.
                    return auxiliary < 0 ? null : Tag(TagIndex(auxiliary - 1));
                default:
                    return Basic(basic);
            }
        }

        /// <summary>
        /// The C types as the TI compilers size them: C2800 and C5400/C5500 have 16-bit chars,
        /// ints and address units and 32-bit doubles; C6000 has a 40-bit long in 8 bytes.
        /// </summary>
        private DataType Basic(int basic)
        {
            // Example: on C2800 an int is 16 bits in one 16-bit unit. On C6000 a long is 40 bits
            // stored in 64, which is 8 byte units. The third value passed to DataType is the
            // storage size in address units.
            bool words = _file.UnitBytes == 2;
            bool c6000 = _file.TargetId == CoffFile.TargetC6000;
            int bits;
            DataTypeEncodings encoding = DataTypeEncodings.Signed;
            switch (basic)
            {
                case TypeSignedChar:
                case TypeChar: bits = words ? 16 : 8; break;
                case TypeUnsignedChar: bits = words ? 16 : 8; encoding = DataTypeEncodings.Unsigned; break;
                case TypeShort: bits = 16; break;
                case TypeUnsignedShort: bits = 16; encoding = DataTypeEncodings.Unsigned; break;
                case TypeInt: bits = words ? 16 : 32; break;
                case TypeUnsignedInt: bits = words ? 16 : 32; encoding = DataTypeEncodings.Unsigned; break;
                case TypeLong: bits = c6000 ? 40 : 32; break;
                case TypeUnsignedLong: bits = c6000 ? 40 : 32; encoding = DataTypeEncodings.Unsigned; break;
                case TypeFloat: bits = 32; encoding = DataTypeEncodings.Float; break;
                case TypeDouble: bits = words ? 32 : 64; encoding = DataTypeEncodings.Float; break;
                case TypeLongDouble:
                    // C5400 and C5500 keep long double at 32 bits. C2800 and the byte-addressed
                    // targets use 64.
                    bits = words && _file.TargetId != CoffFile.TargetC2800 ? 32 : 64;
                    encoding = DataTypeEncodings.Float;
                    break;
                default: return null;
            }
            int unitBits = 8 * _file.UnitBytes;
            int storage = bits == 40 ? 64 : bits;
            return new DataType(encoding, bits, storage / unitBits);
        }

        private VariableType Tag(int tagIndex)
        {
            // Index 0 and indices past the table are not tags.
            if (tagIndex <= 0 || tagIndex >= _file.SymbolCount)
            {
                return null;
            }
            if (_tags.TryGetValue(tagIndex, out VariableType type))
            {
                return type;
            }
            // Set before the members are read, so a member whose type leads back to this tag gets
            // null instead of recursing without end.
            _tags[tagIndex] = null;

            Symbol tag = Read(tagIndex);
            int size = 0;
            if (tag.AuxiliaryCount > 0)
            {
                ByteReader reader = _file.Symbol(tagIndex + 1);
                // The tag's size is the 16-bit value at byte 6 of its auxiliary entry. Without an
                // auxiliary entry it stays 0.
                reader.Position += 6;
                size = reader.U16();
            }

            // An enumeration has no structure, so any structure, union or field member entries
            // under an enumeration tag are dropped by the null-conditional add.
            StructureType structure = tag.Class == ClassEnumerationTag ? null : new StructureType(size);
            List<KeyValuePair<string, long>> elements = new List<KeyValuePair<string, long>>();
            // Members run from after the tag's auxiliary entries up to the end-of-structure entry,
            // or to the end of the table if none comes.
            for (int index = tagIndex + 1 + tag.AuxiliaryCount; index < _file.SymbolCount; index += 1 + Read(index).AuxiliaryCount)
            {
                Symbol member = Read(index);
                if (member.Class == ClassEndOfStructure)
                {
                    break;
                }
                switch (member.Class)
                {
                    case ClassMemberOfStructure:
                    case ClassMemberOfUnion:
                    case ClassField:
                        // The last argument is true only for field-class entries.
                        structure?.Members.Add(new StructureType.Member(member.Name, member.Value,
                            TypeOf(member.Type, member.AuxiliaryCount > 0 ? index + 1 : -1), member.Class == ClassField));
                        break;
                    case ClassMemberOfEnumeration:
                        // The 32-bit value is cast to int before widening, so 0xFFFFFFFF becomes
                        // -1.
                        elements.Add(new KeyValuePair<string, long>(member.Name, (int)member.Value));
                        break;
                }
            }

            if (tag.Class == ClassEnumerationTag)
            {
                DataType integer = Basic(TypeInt);
                // A known size replaces the target's int. For example, size 2 on C2800 gives 2 × 8
                // × 2 = 32 bits in 2 units.
                if (size > 0)
                {
                    integer = new DataType(DataTypeEncodings.Signed, size * 8 * _file.UnitBytes, size);
                }
                // The typedef name is used only when the tag's own name is empty or starts with
                // '.' or '$'.
                string name = _typedefNames.TryGetValue(tagIndex, out string typedefName) && !IsNamed(tag.Name) ? typedefName : tag.Name;
                type = new EnumerationType(name, integer, elements);
            }
            else if (tag.Class == ClassStructureTag || tag.Class == ClassUnionTag)
            {
                type = structure;
            }
            // Any other storage class leaves type null, and that null is cached like a built type.
            _tags[tagIndex] = type;
            return type;
        }

        /// <summary>
        /// Compilers name the tags of anonymous types with a leading '.' or '$' ("$$fake0").
        /// </summary>
        private static bool IsNamed(string tagName)
        {
            return tagName.Length > 0 && tagName[0] != '.' && tagName[0] != '$';
        }

        private int TagIndex(int auxiliaryOwner)
        {
            // The tag index is the first 32-bit value of the owner's auxiliary entry.
            return (int)_file.Symbol(auxiliaryOwner + 1).U32();
        }

        /// <summary>
        /// The file name of a .file entry's auxiliary entry: up to 14 characters, or four zero
        /// bytes and an offset into the string table.
        /// </summary>
        private string FileName(int auxiliary)
        {
            byte[] field = _file.Symbol(auxiliary).Bytes(14);
            // The first eight bytes go to CoffFile.Name, which reads the string-table offset from
            // bytes 4 to 7.
            if (field[0] == 0 && field[1] == 0 && field[2] == 0 && field[3] == 0)
            {
                byte[] name = new byte[8];
                Array.Copy(field, name, 8);
                return _file.Name(name);
            }
            int length = Array.IndexOf(field, (byte)0);
            // Without a zero byte, all 14 bytes form the name.
            return Encoding.ASCII.GetString(field, 0, length < 0 ? field.Length : length);
        }

        private Symbol Read(int index)
        {
            ByteReader reader = _file.Symbol(index);
            // The reads make up one 18-byte entry: 8 bytes of name, 4 of value, 2 of signed
            // section number, 2 of type word, 1 of storage class and 1 of auxiliary count.
            return new Symbol
            {
                Name = _file.Name(reader.Bytes(8)),
                Value = reader.U32(),
                Section = (short)reader.U16(),
                Type = reader.U16(),
                Class = reader.U8(),
                AuxiliaryCount = reader.U8()
            };
        }

        /// <summary>
        /// One decoded symbol entry. Type holds the raw 16-bit type word that TypeOf takes apart.
        /// </summary>
        private struct Symbol
        {
            public string Name;
            public uint Value;
            public short Section;
            public int Type;
            public int Class;
            public int AuxiliaryCount;
        }
    }
}
