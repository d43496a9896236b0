using System.Collections.Generic;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// The type of a variable as read from debug information, reduced to what a SID can hold.
    /// Sizes and offsets are in address units.
    /// </summary>
    internal abstract class VariableType
    {
        public abstract int Size { get; }
    }

    internal sealed class EnumerationType : VariableType
    {
        public EnumerationType(string name, DataType integer, IList<KeyValuePair<string, long>> elements)
        {
            Name = name;
            Integer = integer;
            Elements = elements;
        }

        public string Name { get; }

        /// <summary>
        /// The integer type that stores the enumeration.
        /// </summary>
        public DataType Integer { get; }

        public IList<KeyValuePair<string, long>> Elements { get; }

        public override int Size => Integer.Size;
    }

    internal sealed class ArrayType : VariableType
    {
        public ArrayType(VariableType elementType, int[] dimensionSizes)
        {
            ElementType = elementType;
            DimensionSizes = dimensionSizes;
        }

        public VariableType ElementType { get; }

        /// <summary>
        /// The sizes in declaration order.
        /// </summary>
        public int[] DimensionSizes { get; }

        public int ElementCount
        {
            get
            {
                int count = 1;
                foreach (int size in DimensionSizes)
                {
                    count *= size;
                }
                return count;
            }
        }

        public override int Size => ElementCount * ElementType.Size;
    }

    /// <summary>
    /// A structure or union. A member without a name (an anonymous structure or union) lends its
    /// members to this one.
    /// </summary>
    internal sealed class StructureType : VariableType
    {
        private readonly int _size;

        public StructureType(int size)
        {
            _size = size;
        }

        public List<Member> Members { get; } = new List<Member>();

        public override int Size => _size;

        internal sealed class Member
        {
            public Member(string name, long offset, VariableType type, bool isBitField)
            {
                Name = name;
                Offset = offset;
                Type = type;
                IsBitField = isBitField;
            }

            public string Name { get; }
            public long Offset { get; }

            /// <summary>
            /// Null for a type a SID cannot describe (pointers, functions, ...).
            /// </summary>
            public VariableType Type { get; }

            public bool IsBitField { get; }
        }
    }

    /// <summary>
    /// A variable with a fixed address, named as the listener expects it.
    /// </summary>
    internal sealed class ObjectVariable
    {
        public ObjectVariable(string name, ulong address, VariableType type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Name { get; }
        public ulong Address { get; }
        public VariableType Type { get; }
    }
}
