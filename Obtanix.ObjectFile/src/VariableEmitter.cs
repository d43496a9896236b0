/*
 * Walks the variables and hands each one to the listener according to its type. A data item goes
 * out with its decoded initial value. An enumeration is defined once per name before its first
 * use, then goes out with the name of the matching element. A structure is recursed into at each
 * member's offset. An array of basic or enumerated elements goes out whole, with its values
 * reordered so the first index varies fastest. An array of structures is flattened element by
 * element, and a one-dimensional one is also offered as an event status array.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// Hands the variables of an object file to a listener: structures are flattened to dotted
    /// names, arrays of basic items go out whole, and initial values are read from the file's
    /// memory image.
    /// </summary>
    internal sealed class VariableEmitter
    {
        private readonly IObjectFileParserListener _listener;
        private readonly Func<ulong, int, byte[]> _readMemory;
        private readonly bool _littleEndian;
        /// <summary>
        /// Holds the enumeration names already passed to OnEnumerationDefinition during this
        /// emitter's life, so each name is defined once even when several variables or types share
        /// it.
        /// </summary>
        private readonly HashSet<string> _definedEnumerations = new HashSet<string>();

        /// <param name="readMemory">Reads the initial contents of a number of address units at an
        /// address; null where the file holds no contents.</param>
        public VariableEmitter(IObjectFileParserListener listener, Func<ulong, int, byte[]> readMemory, bool littleEndian)
        {
            _listener = listener;
            _readMemory = readMemory;
            _littleEndian = littleEndian;
        }

        /// <summary>
        /// The name of a static variable: the source file's name (its dots doubled) and any
        /// enclosing function, each as one sub-name before the variable's.
        /// </summary>
        public static string StaticName(string sourceFile, string functionName, string name)
        {
            // For sourceFile "src\ctrl.c", function "init" and name "Gain", the backslash becomes
            // '/', GetFileName yields "ctrl.c", the dots are doubled, and the result is
            // "ctrl..c.init.Gain". A null sourceFile gives ".Gain".
            string file = Path.GetFileName((sourceFile ?? string.Empty).Replace('\\', '/')).Replace(".", "..");
            return file + "." + (functionName == null ? string.Empty : functionName + ".") + name;
        }

        public void Emit(IEnumerable<ObjectVariable> variables)
        {
            foreach (ObjectVariable variable in variables)
            {
                // A variable whose type the debug information could not reduce to a VariableType
                // is skipped entirely.
                if (variable.Type != null)
                {
                    Emit(variable.Name, variable.Address, variable.Type);
                }
            }
        }

        private void Emit(string name, ulong address, VariableType type)
        {
            switch (type)
            {
                case DataType dataType:
                    _listener.OnDataItem(name, (uint)address, dataType, ReadValue(address, dataType));
                    break;
                case EnumerationType enumeration:
                    DefineEnumeration(enumeration);
                    string value = ReadValue(address, enumeration.Integer);
                    // Compares each element's invariant decimal value with the decoded text; the
                    // first element with an equal value wins. When ReadValue returned null nothing
                    // matches, so null is passed on as the initial value.
                    string element = enumeration.Elements.FirstOrDefault(e => e.Value.ToString(CultureInfo.InvariantCulture) == value).Key;
                    _listener.OnEnumeration(name, enumeration.Name, enumeration.Integer, (uint)address, element ?? value);
                    break;
                case StructureType structure:
                    foreach (StructureType.Member member in structure.Members)
                    {
                        // Bit fields and members of undescribable type are dropped. An unnamed
                        // member keeps the parent's name, so its own members appear directly as
                        // "name.member".
                        if (member.Type != null && !member.IsBitField)
                        {
                            Emit(member.Name == null ? name : name + "." + member.Name,
                                address + (ulong)member.Offset, member.Type);
                        }
                    }
                    break;
                case ArrayType array:
                    EmitArray(name, address, array);
                    break;
            }
        }

        private void EmitArray(string name, ulong address, ArrayType array)
        {
            int[] sizes = array.DimensionSizes;
            // Enumerated elements are sent as their storing integer, without an enumeration
            // definition.
            DataType elementType = array.ElementType as DataType ?? (array.ElementType as EnumerationType)?.Integer;
            if (elementType != null)
            {
                _listener.OnArray(name, (uint)address, elementType, sizes, ReadArrayValues(address, elementType, array));
                return;
            }

            if (array.ElementType is StructureType structure)
            {
                // Only a one-dimensional array is offered as an event status array, but every
                // structure array is still flattened below.
                if (sizes.Length == 1)
                {
                    EventStatusDefinition.Offer(_listener, name, address, structure);
                }
                int[] indices = new int[sizes.Length];
                for (int element = 0; element < array.ElementCount; element++)
                {
                    // Elements in memory order; the last index varies fastest.
                    StringBuilder elementName = new StringBuilder(name);
                    int rest = element;
                    // Splits the row-major position into indices: for sizes {2, 3}, element 5
                    // gives 5 % 3 = 2, then 1 % 2 = 1, so the name is "[1][2]" and the address is
                    // base + 5 * structure.Size.
                    for (int d = sizes.Length - 1; d >= 0; d--)
                    {
                        indices[d] = rest % sizes[d];
                        rest /= sizes[d];
                    }
                    foreach (int index in indices)
                    {
                        elementName.Append('[').Append(index).Append(']');
                    }
                    Emit(elementName.ToString(), address + (ulong)((long)element * structure.Size), structure);
                }
            }
        }

        private void DefineEnumeration(EnumerationType enumeration)
        {
            // HashSet.Add returns false for a name already defined, which skips the whole block.
            if (_definedEnumerations.Add(enumeration.Name))
            {
                ListDictionary elements = new ListDictionary();
                foreach (KeyValuePair<string, long> element in enumeration.Elements)
                {
                    // ListDictionary.Add throws on a duplicate key, so only the first element of a
                    // repeated name is kept. Values are truncated to int without an overflow
                    // check.
                    if (!elements.Contains(element.Key))
                    {
                        elements.Add(element.Key, unchecked((int)element.Value));
                    }
                }
                _listener.OnEnumerationDefinition(enumeration.Name, elements);
            }
        }

        /// <summary>
        /// One value per element, ordered as the listener expects: first index fastest.
        /// </summary>
        private string[] ReadArrayValues(ulong address, DataType elementType, ArrayType array)
        {
            int[] sizes = array.DimensionSizes;
            int count = array.ElementCount;
            // One read over the whole array yields null unless all of it lies inside a single
            // allocated section, and in that case no value is reported for any element.
            if (_readMemory(address, count * elementType.Size) == null)
            {
                return null;
            }

            string[] values = new string[count];
            for (int element = 0; element < count; element++)
            {
                // element is the memory (row-major) position; listenerIndex puts the first index fastest.
                int rest = element;
                int listenerIndex = 0;
                for (int d = sizes.Length - 1; d >= 0; d--)
                {
                    // For sizes {2, 3}, memory position 1 is [0][1]: the last index adds 1 *
                    // Stride(sizes, 1) = 2 and the first adds 0, so its value lands at listener
                    // index 2.
                    listenerIndex += rest % sizes[d] * Stride(sizes, d);
                    rest /= sizes[d];
                }
                values[listenerIndex] = ReadValue(address + (ulong)((long)element * elementType.Size), elementType);
            }
            return values;
        }

        /// <summary>
        /// Product of the sizes of the dimensions before the given one; it is 1 for dimension 0.
        /// </summary>
        private static int Stride(int[] sizes, int dimension)
        {
            int stride = 1;
            for (int d = 0; d < dimension; d++)
            {
                stride *= sizes[d];
            }
            return stride;
        }

        private string ReadValue(ulong address, DataType type)
        {
            byte[] bytes = _readMemory(address, type.Size);
            // Returns null for a value outside allocated memory or one wider than 8 bytes or 64
            // bits.
            if (bytes == null || bytes.Length > 8 || type.BitCount > 64)
            {
                return null;
            }

            ulong raw = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Little-endian bytes {0x34, 0x12} assemble to 0x1234; in big-endian order the
                // first byte is the most significant.
                int shift = 8 * (_littleEndian ? i : bytes.Length - 1 - i);
                raw |= (ulong)bytes[i] << shift;
            }
            if (type.BitCount < 64)
            {
                // Keeps only the significant bits; an item of BitCount 40 read from 8 bytes loses
                // its upper 24 bits.
                raw &= (1UL << type.BitCount) - 1;
            }

            switch (type.DataTypeEncoding)
            {
                case DataTypeEncodings.Float:
                    if (type.BitCount == 32)
                    {
                        // Reinterprets the 32 bits as a float; "R" formats a string that parses
                        // back to the same value. Float widths other than 32 and 64 yield null.
                        return BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0).ToString("R", CultureInfo.InvariantCulture);
                    }
                    return type.BitCount == 64
                        ? BitConverter.Int64BitsToDouble((long)raw).ToString("R", CultureInfo.InvariantCulture)
                        : null;
                case DataTypeEncodings.Signed:
                    // Sign-extends by shifting the value's top bit to bit 63 and shifting back
                    // arithmetically: with BitCount 16, raw 0xFFFE becomes -2.
                    int unused = 64 - type.BitCount;
                    return (((long)raw << unused) >> unused).ToString(CultureInfo.InvariantCulture);
                default:
                    // Unsigned and any other encodings are reported as the masked unsigned value.
                    return raw.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
