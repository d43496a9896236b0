/*
 * Parses the DWARF units in .debug_info into a tree of entries, then walks each unit's root to
 * produce an ObjectVariable for every named, non-declaration variable whose location is a single
 * fixed address. ReadVariables drives two passes. First, ReadUnit decodes each unit with its
 * cached abbreviation table and registers every entry in _dies by section offset. Then
 * CollectVariables descends through subprograms and lexical blocks, and TypeOf turns referenced
 * type entries into VariableType objects, memoised in _types. The section arrays are loaded at the
 * start of ReadVariables and shared by all later steps, so every other method relies on it having
 * run first.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// Reads the variables with a fixed address (globals and statics) from DWARF debug information,
    /// versions 2 to 5. Sizes and member offsets are taken in address units.
    /// </summary>
    internal sealed class DwarfReader
    {
        // Tags
        private const int TagArrayType = 0x01, TagClassType = 0x02, TagEnumerationType = 0x04, TagLexicalBlock = 0x0b,
            TagMember = 0x0d, TagStructureType = 0x13, TagTypedef = 0x16, TagUnionType = 0x17, TagSubrangeType = 0x21,
            TagBaseType = 0x24, TagConstType = 0x26, TagEnumerator = 0x28, TagSubprogram = 0x2e, TagVariable = 0x34,
            TagVolatileType = 0x35, TagRestrictType = 0x37, TagAtomicType = 0x47;

        // Attributes
        private const int AtLocation = 0x02, AtName = 0x03, AtByteSize = 0x0b, AtBitOffset = 0x0c, AtBitSize = 0x0d,
            AtConstValue = 0x1c, AtLowerBound = 0x22, AtUpperBound = 0x2f, AtAbstractOrigin = 0x31, AtCount = 0x37,
            AtDataMemberLocation = 0x38, AtDeclaration = 0x3c, AtEncoding = 0x3e, AtExternal = 0x3f,
            AtSpecification = 0x47, AtType = 0x49, AtDataBitOffset = 0x6b, AtStrOffsetsBase = 0x72, AtAddrBase = 0x73;

        // Base type encodings
        private const int AteBoolean = 0x02, AteFloat = 0x04, AteSigned = 0x05, AteSignedChar = 0x06,
            AteUnsigned = 0x07, AteUnsignedChar = 0x08, AteUtf = 0x10;

        /// <summary>
        /// Location expression opcodes. A fixed address comes only from a lone address opcode or an
        /// address-index opcode. OpPlusUconst is the only block form of member location that
        /// Structure accepts.
        /// </summary>
        private const byte OpAddr = 0x03, OpPlusUconst = 0x23, OpAddrx = 0xa1, OpGnuAddrIndex = 0xfb;

        private readonly Func<string, byte[]> _section;
        private readonly bool _littleEndian;
        private readonly int _unitBits;
        /// <summary>
        /// Abbreviation tables keyed by their offset in .debug_abbrev, so units that share a table
        /// parse it only once.
        /// </summary>
        private readonly Dictionary<long, Dictionary<ulong, Abbreviation>> _abbreviationTables =
            new Dictionary<long, Dictionary<ulong, Abbreviation>>();
        /// <summary>
        /// Every entry of every unit, keyed by its offset in .debug_info. References are resolved
        /// through this map, which is why all units are read before any variable is collected.
        /// </summary>
        private readonly Dictionary<long, Die> _dies = new Dictionary<long, Die>();
        /// <summary>
        /// Built types keyed by entry offset. A null value marks an entry that is still being built
        /// or that yields no type.
        /// </summary>
        private readonly Dictionary<long, VariableType> _types = new Dictionary<long, VariableType>();
        /// <summary>
        /// Set by ReadVariables; the optional sections stay null when the object file lacks them.
        /// </summary>
        private byte[] _info, _abbrev, _str, _lineStr, _strOffsets, _addr;

        /// <param name="section">The contents of a debug section by name (".debug_info", ...), null if absent.</param>
        /// <param name="unitBits">The bits of one address unit (8, or 16 on TI C2000).</param>
        public DwarfReader(Func<string, byte[]> section, bool littleEndian, int unitBits)
        {
            _section = section;
            _littleEndian = littleEndian;
            _unitBits = unitBits;
        }

        public List<ObjectVariable> ReadVariables()
        {
            List<ObjectVariable> variables = new List<ObjectVariable>();
            // Without both the entry and abbreviation sections there is nothing to decode, so an
            // empty list is returned.
            _info = _section(".debug_info");
            _abbrev = _section(".debug_abbrev");
            if (_info == null || _abbrev == null)
            {
                return variables;
            }
            // These may be null; GetString and IndexedAddress return null instead of reading a
            // missing offsets or address table.
            _str = _section(".debug_str");
            _lineStr = _section(".debug_line_str");
            _strOffsets = _section(".debug_str_offsets");
            _addr = _section(".debug_addr");

            // All units are parsed before collecting, since a variable in one unit may refer to an
            // entry of a later unit through a section-relative reference.
            List<Die> roots = new List<Die>();
            ByteReader reader = new ByteReader(_info, _littleEndian);
            while (reader.Position < reader.Length)
            {
                // ReadUnit always leaves the reader at the unit's end and returns null for a unit
                // it skips, so the loop advances on every pass.
                Die root = ReadUnit(reader);
                if (root != null)
                {
                    roots.Add(root);
                }
            }

            foreach (Die root in roots)
            {
                // The root's name is passed as the source file used to qualify the names of
                // non-external variables.
                CollectVariables(root, GetString(root, AtName), null, variables);
            }
            return variables;
        }

        #region Reading units and entries

        /// <summary>
        /// Decodes one unit header and its entries into a tree of Die objects. Returns the first
        /// top-level entry, or null when the unit is skipped or holds no entries.
        /// </summary>
        private Die ReadUnit(ByteReader reader)
        {
            // Offset is the unit's start, including its length field. The unit-relative reference
            // forms add it to their operand.
            Unit unit = new Unit { Offset = reader.Position, OffsetSize = 4 };
            ulong length = reader.U32();
            // An initial length of all ones marks the 64-bit format: an 8-byte length follows, and
            // section offsets in the unit become 8 bytes wide.
            if (length == 0xffffffff)
            {
                length = reader.Unsigned(8);
                unit.OffsetSize = 8;
            }
            // end counts from just after the length field; for example, a 32-bit unit at offset
            // 0x100 with length 0x50 ends at 0x154.
            long end = reader.Position + (long)length;
            unit.Version = reader.U16();
            long abbreviationOffset;
            // Version 5 puts unit type and address size before the abbreviation offset, while
            // earlier versions put the abbreviation offset first.
            if (unit.Version >= 5)
            {
                int unitType = reader.U8();
                unit.AddressSize = reader.U8();
                abbreviationOffset = (long)reader.Unsigned(unit.OffsetSize);
                if (unitType != 1 && unitType != 3) // only full and partial compilation units hold variables
                {
                    reader.Position = end;
                    return null;
                }
            }
            else
            {
                abbreviationOffset = (long)reader.Unsigned(unit.OffsetSize);
                unit.AddressSize = reader.U8();
            }
            // Versions outside 2 to 5 are skipped whole by jumping to end. The header fields read
            // above are then discarded.
            if (unit.Version < 2 || unit.Version > 5)
            {
                reader.Position = end;
                return null;
            }

            Dictionary<ulong, Abbreviation> abbreviations = ReadAbbreviations(abbreviationOffset);
            Die root = null;
            Stack<Die> parents = new Stack<Die>();
            // Entries arrive in preorder. An entry with children is pushed as the parent of those
            // that follow, and a zero code closes the innermost parent.
            while (reader.Position < end)
            {
                long offset = reader.Position;
                ulong code = reader.ULeb128();
                if (code == 0)
                {
                    // A zero code with no open parent is ignored.
                    if (parents.Count > 0)
                    {
                        parents.Pop();
                    }
                    continue;
                }
                // An unknown code stops decoding, since the size of each attribute is known only
                // from the abbreviation.
                if (!abbreviations.TryGetValue(code, out Abbreviation abbreviation))
                {
                    throw new InvalidDataException("Unknown DWARF abbreviation " + code + " at offset " + offset + ".");
                }

                Die die = new Die { Offset = offset, Tag = abbreviation.Tag, Unit = unit };
                foreach (AttributeSpecification specification in abbreviation.Attributes)
                {
                    // Attributes must be read in the abbreviation's order and forms to keep the
                    // reader aligned; a repeated attribute keeps its last value.
                    die.Attributes[specification.Attribute] = ReadForm(reader, unit, specification.Form, specification.ImplicitConstant);
                }
                // Keyed by the offset of its abbreviation code, which is the value reference
                // attributes hold.
                _dies[offset] = die;
                if (parents.Count > 0)
                {
                    parents.Peek().Children.Add(die);
                }
                else if (root == null)
                {
                    // Only the first top-level entry becomes the root. Any later top-level entry
                    // is stored in _dies but not linked into the tree.
                    root = die;
                    unit.Root = die;
                }
                if (abbreviation.HasChildren)
                {
                    parents.Push(die);
                }
            }
            // Resets to end even if the last entry read past it, so the next unit starts at the
            // declared boundary.
            reader.Position = end;
            return root;
        }

        /// <summary>
        /// Parses the abbreviation table at offset into a map from code to tag, child flag and
        /// attribute list, caching it per offset.
        /// </summary>
        private Dictionary<ulong, Abbreviation> ReadAbbreviations(long offset)
        {
            if (_abbreviationTables.TryGetValue(offset, out Dictionary<ulong, Abbreviation> table))
            {
                return table;
            }
            table = new Dictionary<ulong, Abbreviation>();
            ByteReader reader = new ByteReader(_abbrev, _littleEndian, offset);
            while (true)
            {
                // A zero code ends the table.
                ulong code = reader.ULeb128();
                if (code == 0)
                {
                    break;
                }
                Abbreviation abbreviation = new Abbreviation
                {
                    Tag = (int)reader.ULeb128(),
                    HasChildren = reader.U8() != 0
                };
                // A pair of zeros ends an abbreviation's attribute list.
                while (true)
                {
                    int attribute = (int)reader.ULeb128();
                    int form = (int)reader.ULeb128();
                    if (attribute == 0 && form == 0)
                    {
                        break;
                    }
                    // Only form 0x21 carries its value in the abbreviation, as a signed LEB128
                    // right after the form. ReadForm then reads no bytes from the entry for it.
                    long implicitConstant = form == 0x21 ? reader.SLeb128() : 0;
                    abbreviation.Attributes.Add(new AttributeSpecification(attribute, form, implicitConstant));
                }
                table[code] = abbreviation;
            }
            _abbreviationTables[offset] = table;
            return table;
        }

        /// <summary>
        /// Reads one attribute value in the given form and advances the reader past it. Forms this
        /// reader does not use are still skipped by their size so later attributes stay aligned. An
        /// unknown form throws, because its size cannot be known.
        /// </summary>
        private Value ReadForm(ByteReader reader, Unit unit, int form, long implicitConstant)
        {
            switch (form)
            {
                // Addresses take the unit's address size.
                case 0x01: return Value.Of(ValueKind.Address, reader.Unsigned(unit.AddressSize));
                case 0x03: return Value.OfBlock(reader.Bytes(reader.U16()));
                case 0x04: return Value.OfBlock(reader.Bytes(reader.U32()));
                // Fixed-size data keeps its width, so AsInteger can sign-extend it later when the
                // owning type is signed.
                case 0x05: return Value.Constant(reader.Unsigned(2), 2);
                case 0x06: return Value.Constant(reader.Unsigned(4), 4);
                case 0x07: return Value.Constant(reader.Unsigned(8), 8);
                case 0x08: return Value.OfText(reader.CString());
                case 0x09: return Value.OfBlock(reader.Bytes((long)reader.ULeb128()));
                case 0x0a: return Value.OfBlock(reader.Bytes(reader.U8()));
                case 0x0b: return Value.Constant(reader.Unsigned(1), 1);
                case 0x0c: return Value.Constant(reader.U8(), 1);
                case 0x0d: return Value.SignedConstant(reader.SLeb128());
                // The operand is an offset into the string section, as wide as the unit's offsets.
                case 0x0e: return Value.OfText(ByteReader.StringAt(_str, (long)reader.Unsigned(unit.OffsetSize)));
                // LEB128 data records size 0, which AsInteger never sign-extends.
                case 0x0f: return Value.Constant(reader.ULeb128(), 0);
                // Section-relative reference, already a .debug_info offset. Version 2 units encode
                // it with the address size, later ones with the offset size.
                case 0x10: return Value.Of(ValueKind.Reference, reader.Unsigned(unit.Version <= 2 ? unit.AddressSize : unit.OffsetSize));
                // Unit-relative references add the unit's start to match the keys of _dies; for
                // example, operand 0x2a in a unit at 0x100 gives 0x12a.
                case 0x11: return Value.Of(ValueKind.Reference, (ulong)unit.Offset + reader.Unsigned(1));
                case 0x12: return Value.Of(ValueKind.Reference, (ulong)unit.Offset + reader.Unsigned(2));
                case 0x13: return Value.Of(ValueKind.Reference, (ulong)unit.Offset + reader.Unsigned(4));
                case 0x14: return Value.Of(ValueKind.Reference, (ulong)unit.Offset + reader.Unsigned(8));
                case 0x15: return Value.Of(ValueKind.Reference, (ulong)unit.Offset + reader.ULeb128());
                // The indirect form names the real form in a LEB128, and the value follows in that
                // form.
                case 0x16: return ReadForm(reader, unit, (int)reader.ULeb128(), implicitConstant);
                case 0x17: return Value.Constant(reader.Unsigned(unit.OffsetSize), unit.OffsetSize);
                case 0x18: return Value.OfBlock(reader.Bytes((long)reader.ULeb128()));
                // This form has no data; its presence alone means true.
                case 0x19: return Value.Constant(1, 1);
                case 0x1a: return Value.Of(ValueKind.StringIndex, reader.ULeb128());
                case 0x1b: return Value.Of(ValueKind.AddressIndex, reader.ULeb128());
                // Operands this reader does not need are stepped over by their fixed size and
                // yield a None value.
                case 0x1c: return Value.Skipped(reader, 4);
                case 0x1d: return Value.Skipped(reader, unit.OffsetSize);
                case 0x1e: return Value.Skipped(reader, 16);
                case 0x1f: return Value.OfText(ByteReader.StringAt(_lineStr, (long)reader.Unsigned(unit.OffsetSize)));
                case 0x20: return Value.Skipped(reader, 8);
                // The value comes from the abbreviation, not from the entry.
                case 0x21: return Value.SignedConstant(implicitConstant);
                case 0x22:
                // LEB128 operands of forms this reader ignores are consumed and discarded.
                case 0x23: reader.ULeb128(); return default(Value);
                case 0x24: return Value.Skipped(reader, 8);
                // String and address index forms keep the raw index; GetString and IndexedAddress
                // resolve it against the unit's base.
                case 0x25: return Value.Of(ValueKind.StringIndex, reader.Unsigned(1));
                case 0x26: return Value.Of(ValueKind.StringIndex, reader.Unsigned(2));
                case 0x27: return Value.Of(ValueKind.StringIndex, reader.Unsigned(3));
                case 0x28: return Value.Of(ValueKind.StringIndex, reader.Unsigned(4));
                case 0x29: return Value.Of(ValueKind.AddressIndex, reader.Unsigned(1));
                case 0x2a: return Value.Of(ValueKind.AddressIndex, reader.Unsigned(2));
                case 0x2b: return Value.Of(ValueKind.AddressIndex, reader.Unsigned(3));
                case 0x2c: return Value.Of(ValueKind.AddressIndex, reader.Unsigned(4));
                // These forms are read as indexes, in the same way as the LEB128 index forms
                // above.
                case 0x1f01: return Value.Of(ValueKind.AddressIndex, reader.ULeb128());
                case 0x1f02: return Value.Of(ValueKind.StringIndex, reader.ULeb128());
                case 0x1f20:
                case 0x1f21: return Value.Skipped(reader, unit.OffsetSize);
                default:
                    throw new InvalidDataException("Unknown DWARF form 0x" + form.ToString("x") + ".");
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Walks a scope's children depth first. Variables are added; subprograms and lexical
        /// blocks are descended into, and every other tag is left unvisited. A subprogram's name,
        /// when found, becomes the function for variables below it, and a nameless one keeps the
        /// enclosing function.
        /// </summary>
        private void CollectVariables(Die scope, string sourceFile, string function, List<ObjectVariable> variables)
        {
            foreach (Die child in scope.Children)
            {
                switch (child.Tag)
                {
                    case TagVariable:
                        AddVariable(child, sourceFile, function, variables);
                        break;
                    case TagSubprogram:
                        // GetString follows specification and abstract origin links, so a concrete
                        // subprogram without its own name can take the name of its declaration.
                        CollectVariables(child, sourceFile, GetString(child, AtName) ?? function, variables);
                        break;
                    case TagLexicalBlock:
                        CollectVariables(child, sourceFile, function, variables);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a variable only if it has a name, no declaration flag of its own, and a block
        /// location that reduces to a fixed address. For example, a local on the stack has a
        /// non-address location and is dropped.
        /// </summary>
        private void AddVariable(Die die, string sourceFile, string function, List<ObjectVariable> variables)
        {
            string name = GetString(die, AtName);
            // AtDeclaration is checked on this entry only, so a definition that points to its
            // declaration through a specification is still kept.
            if (die.Attributes.ContainsKey(AtDeclaration) || name == null ||
                !die.Attributes.TryGetValue(AtLocation, out Value location) || location.Block == null)
            {
                return;
            }
            ulong? address = Address(die.Unit, location.Block);
            if (address == null)
            {
                return;
            }
            // External and type are looked up through the specification chain too, since a
            // definition may carry only its location and a link to the declaration.
            bool external = Find(die, AtExternal, out Value flag) && flag.Number != 0;
            Die typeDie = Find(die, AtType, out Value type) ? Reference(type) : null;
            // External variables keep their plain name; others get a name from
            // VariableEmitter.StaticName built from source file, enclosing function (null at file
            // scope) and name. A variable whose type cannot be resolved gets a null type.
            variables.Add(new ObjectVariable(
                external ? name : VariableEmitter.StaticName(sourceFile, function, name),
                address.Value,
                typeDie == null ? null : TypeOf(typeDie)));
        }

        /// <summary>
        /// The address of a location that is a single DW_OP_addr (or DW_OP_addrx); null for any
        /// other location (registers, stack, thread-local storage).
        /// </summary>
        private ulong? Address(Unit unit, byte[] expression)
        {
            // An empty expression has no opcode.
            if (expression.Length == 0)
            {
                return null;
            }
            // The reader starts at 1, just past the opcode.
            ByteReader reader = new ByteReader(expression, _littleEndian, 1);
            // The address opcode must be followed by exactly one address and nothing else. With
            // 4-byte addresses the block must be 5 bytes, so a longer expression, such as an
            // address plus an offset, is rejected.
            if (expression[0] == OpAddr && expression.Length == 1 + unit.AddressSize)
            {
                return reader.Unsigned(unit.AddressSize);
            }
            // The index opcodes must be followed by one LEB128 index and nothing more; the index
            // is then resolved in the address table.
            if (expression[0] == OpAddrx || expression[0] == OpGnuAddrIndex)
            {
                ulong index = reader.ULeb128();
                return reader.Position == expression.Length ? IndexedAddress(unit, index) : null;
            }
            return null;
        }

        #endregion

        #region Types

        /// <summary>
        /// Memoises types by entry offset, so every typedef or qualifier that leads to the same
        /// entry returns the same object.
        /// </summary>
        private VariableType TypeOf(Die die)
        {
            // A hit returns the cached type. That type is null while the entry is still being
            // built, so a type that leads back to itself gets null there instead of recursing
            // without end.
            if (_types.TryGetValue(die.Offset, out VariableType type))
            {
                return type;
            }
            _types[die.Offset] = null; // guards against cycles
            type = BuildType(die);
            _types[die.Offset] = type;
            return type;
        }

        /// <summary>
        /// Maps an entry's tag to a type. Typedefs and qualifiers are looked through to their
        /// target, and any other tag yields null, so a variable of such a type has a null type.
        /// </summary>
        private VariableType BuildType(Die die)
        {
            switch (die.Tag)
            {
                case TagBaseType:
                    return BaseType(die);
                case TagTypedef:
                    Die target = Inner(die);
                    // The named enumeration is stored in _types before TypeOf(target) runs, so
                    // that call returns it. This happens only if the enumeration has not been
                    // built yet; an earlier nameless build keeps its plain integer.
                    if (target != null && target.Tag == TagEnumerationType && GetString(target, AtName) == null &&
                        !_types.ContainsKey(target.Offset))
                    {
                        // typedef enum { ... } Name: the enumeration takes the typedef's name.
                        _types[target.Offset] = Enumeration(target, GetString(die, AtName));
                    }
                    return target == null ? null : TypeOf(target);
                case TagConstType:
                case TagVolatileType:
                case TagRestrictType:
                case TagAtomicType:
                    Die inner = Inner(die);
                    return inner == null ? null : TypeOf(inner);
                case TagEnumerationType:
                    return Enumeration(die, GetString(die, AtName));
                case TagArrayType:
                    return Array(die);
                case TagStructureType:
                case TagUnionType:
                case TagClassType:
                    return Structure(die);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds an integer or float from size and encoding; either attribute missing gives null.
        /// </summary>
        private DataType BaseType(Die die)
        {
            if (!die.Attributes.TryGetValue(AtByteSize, out Value byteSize) ||
                !die.Attributes.TryGetValue(AtEncoding, out Value encoding))
            {
                return null;
            }
            int size = (int)byteSize.Number;
            // Bits default to size times unit bits, unless an explicit bit size is present. For
            // example, a 2-unit int on a 16-bit-unit target gives 32 bits.
            int bits = die.Attributes.TryGetValue(AtBitSize, out Value bitSize) ? (int)bitSize.Number : size * _unitBits;
            switch ((int)encoding.Number)
            {
                case AteFloat:
                    // Only 32- and 64-bit floats are kept; other widths give null.
                    return bits == 32 || bits == 64 ? new DataType(DataTypeEncodings.Float, bits, size) : null;
                case AteSigned:
                case AteSignedChar:
                    // Integers wider than 64 bits give null. Boolean, unsigned char and UTF
                    // encodings all become unsigned integers below.
                    return bits <= 64 ? new DataType(DataTypeEncodings.Signed, bits, size) : null;
                case AteBoolean:
                case AteUnsigned:
                case AteUnsignedChar:
                case AteUtf:
                    return bits <= 64 ? new DataType(DataTypeEncodings.Unsigned, bits, size) : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An enumeration without a name is kept as its integer.
        /// </summary>
        private VariableType Enumeration(Die die, string name)
        {
            // Without a size there is no storage width, so no type.
            if (!die.Attributes.TryGetValue(AtByteSize, out Value byteSize))
            {
                return null;
            }
            int size = (int)byteSize.Number;
            // An underlying integer type, when present, fixes signedness; otherwise it is inferred
            // from the values after they are read.
            Die underlying = Inner(die);
            bool? signed = null;
            if (underlying != null && TypeOf(underlying) is DataType integer)
            {
                signed = integer.DataTypeEncoding == DataTypeEncodings.Signed;
            }

            List<KeyValuePair<string, long>> elements = new List<KeyValuePair<string, long>>();
            foreach (Die child in die.Children)
            {
                if (child.Tag == TagEnumerator && child.Attributes.TryGetValue(AtConstValue, out Value value))
                {
                    // Values are read unsigned while signedness is unknown. A 1-byte constant 0xff
                    // stays 255 then, but becomes -1 when the underlying type is signed.
                    elements.Add(new KeyValuePair<string, long>(GetString(child, AtName), value.AsInteger(signed ?? false)));
                }
            }
            if (signed == null)
            {
                // Only constants that are already negative, which come from signed forms, can make
                // the storage signed here.
                signed = elements.Exists(element => element.Value < 0);
            }

            // Storage spans the whole size; for example, 4 units of 8 bits give 32 bits.
            DataType storage = new DataType(signed.Value ? DataTypeEncodings.Signed : DataTypeEncodings.Unsigned,
                size * _unitBits, size);
            return name == null ? (VariableType)storage : new EnumerationType(name, storage, elements);
        }

        /// <summary>
        /// Builds an array from the element type and its subrange children, one dimension each, in
        /// order. A dimension of unknown or out-of-range size makes the whole array null.
        /// </summary>
        private VariableType Array(Die die)
        {
            Die elementDie = Inner(die);
            VariableType element = elementDie == null ? null : TypeOf(elementDie);
            if (element == null)
            {
                return null;
            }

            List<int> sizes = new List<int>();
            foreach (Die child in die.Children)
            {
                if (child.Tag != TagSubrangeType)
                {
                    continue;
                }
                long count;
                // A count takes precedence over bounds.
                if (child.Attributes.TryGetValue(AtCount, out Value countValue) && countValue.IsConstant)
                {
                    count = countValue.AsInteger(false);
                }
                else if (child.Attributes.TryGetValue(AtUpperBound, out Value upper) && upper.IsConstant)
                {
                    // The lower bound defaults to 0. Upper 9 with no lower bound gives 10
                    // elements, while lower 1 and upper 9 give 9.
                    long lower = child.Attributes.TryGetValue(AtLowerBound, out Value lowerValue) ? lowerValue.AsInteger(true) : 0;
                    // The upper bound is read as signed only if its own form is signed; a signed
                    // -1 with lower 0 gives a count of 0, which is rejected below.
                    count = upper.AsInteger(upper.IsSigned) - lower + 1;
                }
                else
                {
                    return null; // unknown size, as in "extern int a[];"
                }
                if (count <= 0 || count > int.MaxValue)
                {
                    return null;
                }
                sizes.Add((int)count);
            }
            if (sizes.Count == 0)
            {
                return null;
            }
            // An element that is itself an array is flattened, with its dimensions following this
            // one's. An array of 3 whose element is int[4] becomes one array of int with sizes {3,
            // 4}.
            if (element is ArrayType inner)
            {
                sizes.AddRange(inner.DimensionSizes);
                element = inner.ElementType;
            }
            return new ArrayType(element, sizes.ToArray());
        }

        /// <summary>
        /// Builds a struct, union or class layout from its size and data members. A declaration, or
        /// a type without a size, gives null.
        /// </summary>
        private VariableType Structure(Die die)
        {
            if (die.Attributes.ContainsKey(AtDeclaration) || !die.Attributes.TryGetValue(AtByteSize, out Value byteSize))
            {
                return null;
            }
            StructureType structure = new StructureType((int)byteSize.Number);
            foreach (Die child in die.Children)
            {
                // Member entries marked as declarations, and children that are not members, are
                // skipped.
                if (child.Tag != TagMember || child.Attributes.ContainsKey(AtDeclaration))
                {
                    continue;
                }
                // A member without a location is placed at offset 0.
                long offset = 0;
                if (child.Attributes.TryGetValue(AtDataMemberLocation, out Value location))
                {
                    if (location.Block != null)
                    {
                        // A block location is accepted only when it starts with the plus-uconst
                        // opcode, whose LEB128 operand is the offset. Any other expression skips
                        // the member.
                        if (location.Block.Length == 0 || location.Block[0] != OpPlusUconst)
                        {
                            continue;
                        }
                        offset = (long)new ByteReader(location.Block, _littleEndian, 1).ULeb128();
                    }
                    else
                    {
                        // A constant location is the offset itself.
                        offset = location.AsInteger(false);
                    }
                }
                // Bit fields are only flagged; their bit size and position are not stored in the
                // member.
                bool bitField = child.Attributes.ContainsKey(AtBitSize) || child.Attributes.ContainsKey(AtBitOffset) ||
                                child.Attributes.ContainsKey(AtDataBitOffset);
                Die memberType = Inner(child);
                structure.Members.Add(new StructureType.Member(GetString(child, AtName), offset,
                    memberType == null ? null : TypeOf(memberType), bitField));
            }
            return structure;
        }

        #endregion

        #region Attribute access

        /// <summary>
        /// The entry named by AtType; null when the attribute is absent or its target was never
        /// parsed.
        /// </summary>
        private Die Inner(Die die)
        {
            return die.Attributes.TryGetValue(AtType, out Value type) ? Reference(type) : null;
        }

        private Die Reference(Value value)
        {
            // Only reference values resolve. Offsets not in _dies, such as entries of a skipped
            // unit, give null.
            return value.Kind == ValueKind.Reference && _dies.TryGetValue((long)value.Number, out Die die) ? die : null;
        }

        /// <summary>
        /// An attribute of the entry or, failing that, of the declaration it completes.
        /// </summary>
        private bool Find(Die die, int attribute, out Value value)
        {
            // Looks at the entry itself and at most three linked entries, which also bounds the
            // walk if the links form a loop. A specification is followed in preference to an
            // abstract origin.
            for (int depth = 0; die != null && depth < 4; depth++)
            {
                if (die.Attributes.TryGetValue(attribute, out value))
                {
                    return true;
                }
                Die origin = null;
                if (die.Attributes.TryGetValue(AtSpecification, out Value specification))
                {
                    origin = Reference(specification);
                }
                else if (die.Attributes.TryGetValue(AtAbstractOrigin, out Value abstractOrigin))
                {
                    origin = Reference(abstractOrigin);
                }
                die = origin;
            }
            value = default(Value);
            return false;
        }

        /// <summary>
        /// Returns the text of a string attribute, resolving string indexes through the unit's
        /// string offsets table.
        /// </summary>
        private string GetString(Die die, int attribute)
        {
            if (!Find(die, attribute, out Value value))
            {
                return null;
            }
            // If the offsets section is missing, an index value falls through to Text, which is
            // null for it.
            if (value.Kind == ValueKind.StringIndex && _strOffsets != null)
            {
                Unit unit = die.Unit;
                // The base comes from the root's string offsets base attribute; without one, it is
                // 2 × OffsetSize, which is 8 for 32-bit units.
                long @base = unit.Root != null && unit.Root.Attributes.TryGetValue(AtStrOffsetsBase, out Value b)
                    ? (long)b.Number
                    : 2 * unit.OffsetSize; // just past the header of the first table
                // For example, base 8, index 3 and 4-byte offsets give an entry at 20, whose
                // 4-byte value is the offset into the string section.
                long entry = @base + (long)value.Number * unit.OffsetSize;
                long offset = (long)new ByteReader(_strOffsets, _littleEndian, entry).Unsigned(unit.OffsetSize);
                return ByteReader.StringAt(_str, offset);
            }
            return value.Text;
        }

        /// <summary>
        /// Looks up an address-table entry by index; returns null without an address section.
        /// </summary>
        private ulong? IndexedAddress(Unit unit, ulong index)
        {
            if (_addr == null)
            {
                return null;
            }
            long @base = unit.Root != null && unit.Root.Attributes.TryGetValue(AtAddrBase, out Value b)
                ? (long)b.Number
                : 2 * unit.OffsetSize;
            // The base works as in GetString; base 8, index 2 and 8-byte addresses read the
            // address at 24.
            return new ByteReader(_addr, _littleEndian, @base + (long)index * unit.AddressSize).Unsigned(unit.AddressSize);
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Header facts shared by every entry of a unit. Root is set when the first top-level entry
        /// is read and supplies the string offsets and address bases.
        /// </summary>
        private sealed class Unit
        {
            public long Offset;
            public int Version;
            public int OffsetSize;
            public int AddressSize;
            public Die Root;
        }

        /// <summary>
        /// A decoded entry. Offset is its position in .debug_info and its key in _dies and _types;
        /// Children is filled only when the abbreviation has children.
        /// </summary>
        private sealed class Die
        {
            public long Offset;
            public int Tag;
            public Unit Unit;
            public readonly Dictionary<int, Value> Attributes = new Dictionary<int, Value>();
            public readonly List<Die> Children = new List<Die>();
        }

        /// <summary>
        /// A table entry: the tag, whether entries using it have children, and their ordered
        /// attribute and form pairs.
        /// </summary>
        private sealed class Abbreviation
        {
            public int Tag;
            public bool HasChildren;
            public readonly List<AttributeSpecification> Attributes = new List<AttributeSpecification>();
        }

        /// <summary>
        /// ImplicitConstant is used only by the implicit constant form and is 0 for every other
        /// form.
        /// </summary>
        private struct AttributeSpecification
        {
            public AttributeSpecification(int attribute, int form, long implicitConstant)
            {
                Attribute = attribute;
                Form = form;
                ImplicitConstant = implicitConstant;
            }

            public readonly int Attribute;
            public readonly int Form;
            public readonly long ImplicitConstant;
        }

        /// <summary>
        /// None is what skipped forms and default values carry, so such attributes are present but
        /// hold nothing usable.
        /// </summary>
        private enum ValueKind
        {
            None,
            Constant,
            Address,
            Reference,
            Block,
            Text,
            StringIndex,
            AddressIndex
        }

        /// <summary>
        /// An attribute value. A constant keeps the size of its data form (0 for LEB128), since the
        /// sign of a fixed-size constant depends on the type it belongs to.
        /// </summary>
        private struct Value
        {
            public ValueKind Kind;
            public ulong Number;
            /// <summary>
            /// Width in bytes of a fixed-size data form; 0 for LEB128 data and for every
            /// non-constant value.
            /// </summary>
            public int DataSize;
            /// <summary>
            /// True for the signed forms, whose Number already holds the sign-extended value.
            /// </summary>
            public bool IsSigned;
            public byte[] Block;
            public string Text;

            public bool IsConstant => Kind == ValueKind.Constant;

            public static Value Of(ValueKind kind, ulong number) => new Value { Kind = kind, Number = number };

            public static Value Constant(ulong number, int size) => new Value { Kind = ValueKind.Constant, Number = number, DataSize = size };

            public static Value SignedConstant(long number) => new Value { Kind = ValueKind.Constant, Number = (ulong)number, IsSigned = true };

            public static Value OfBlock(byte[] block) => new Value { Kind = ValueKind.Block, Block = block };

            public static Value OfText(string text) => new Value { Kind = ValueKind.Text, Text = text };

            /// <summary>
            /// Advances past a fixed-size operand this reader does not need.
            /// </summary>
            public static Value Skipped(ByteReader reader, int size)
            {
                reader.Position += size;
                return default(Value);
            }

            /// <summary>
            /// Sign-extends a fixed-size constant when the caller asks for signed. Signed forms,
            /// LEB128 data and 8-byte data are returned as stored.
            /// </summary>
            public long AsInteger(bool signed)
            {
                if (IsSigned || !signed || DataSize == 0 || DataSize == 8)
                {
                    return (long)Number;
                }
                // For example, DataSize 2 and Number 0xfffe shift left by 48, then arithmetic
                // right by 48, giving -2.
                int unused = 64 - 8 * DataSize;
                return ((long)Number << unused) >> unused;
            }
        }

        #endregion
    }
}
