/*
 * Packs a data item's type, access mode and address into a 32-bit handle, using one of two bit
 * layouts chosen when the builder is constructed. CreateHandle dispatches on the stored format to
 * Format1Handle or Format2Handle. Each helper combines an access code from AccessType, a type code
 * from the descriptor's runtime type and size, and the address. Format1 keeps a 16-bit address,
 * puts the type in bits 16-23 and the access code from bit 24 up. Format2 keeps 24 address bits, a
 * type code from bit 24 and a write flag in bit 31. The only state is the format field, set once
 * in the constructor; all helpers are static.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using System;

namespace Obtanix.SidBuilder.SidWriter
{
    [Serializable]
    internal sealed class ServlinkHandleBuilder
    {
        /// <summary>
        /// Selects the bit layout; Unspecified makes CreateHandle return 0 for every item.
        /// </summary>
        public enum HandleFormat
        {
            Format1,
            Format2,
            Unspecified,
        }

        //Format #1 Servlink Types
        const UInt32 ServlinkBoolean = 0x01;
        /// <summary>
        /// These codes are shifted into bits 16-23 of a Format1 handle, so each must fit in one
        /// byte.
        /// </summary>
        const UInt32 ServlinkInt8 = 0x82;
        const UInt32 ServlinkInt16 = 0x03;
        const UInt32 ServlinkInt32 = 0x04;
        const UInt32 ServlinkFloat = 0x20;
        const UInt32 ServlinkFixed16x16 = 0x30;
        const UInt32 ServlinkFixed8x8 = 0x32;
        const UInt32 ServlinkTimer = 0x42;
        const UInt32 ServlinkString = 0x50;
        const UInt32 ServlinkUInt8 = 0x02;
        const UInt32 ServlinkUInt16 = 0x83;
        const UInt32 ServlinkUInt32 = 0x84;

        // Servlink Read/Write codes
        const UInt32 ServlinkMonitor = 0x01;
        /// <summary>
        /// Both read/write codes are shifted left by 24 into the top byte of a Format1 handle.
        /// </summary>
        const UInt32 ServlinkTuneable = 0x02;

        /// <summary>
        /// Set only by the constructor and read on each CreateHandle call.
        /// </summary>
        HandleFormat _format;

        public ServlinkHandleBuilder(HandleFormat format)
        {
            _format = format;
        }

        /// <summary>
        /// Returns 0 for Unspecified or any other format value; otherwise the descriptor, address
        /// and access type go unchanged to the layout helper.
        /// </summary>
        public UInt32 CreateHandle(IDataTypeDescriptor dataTypeDescriptor, UInt32? address, AccessType accessType)
        {
            switch(_format)
            {
                case HandleFormat.Format1:
                    return Format1Handle(dataTypeDescriptor, address, accessType);
                    
                case HandleFormat.Format2:
                    return Format2Handle(dataTypeDescriptor, address, accessType);

                default:
                    return 0;
            }
        }

        private static uint Format1Handle(IDataTypeDescriptor dataTypeDescriptor, uint? address, AccessType accessType)
        {
            // Calling .Value on a null address throws InvalidOperationException before the range
            // check; addresses above 0xFFFF would overlap the type code in bits 16-23.
            if(address.Value > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("Format1 handles cannot use more than 16-bits.");
            }

            // For ReadWrite access (Tuneable 0x02), a BooleanDescriptor (0x01) and address 0x0010,
            // the handle is 0x02010010.
            return (ServlinkAccessType(accessType) << 24)
                | (ServlinkType(dataTypeDescriptor) << 16)
                | address.Value;
        }

        

        /// <summary>
        /// HiddenRead and ReadOnly map to Monitor; every other AccessType maps to Tuneable.
        /// </summary>
        private static UInt32 ServlinkAccessType(AccessType accessType)
        {
            switch (accessType)
            {
                case AccessType.HiddenRead:
                case AccessType.ReadOnly:
                    return ServlinkMonitor;

                default:
                    return ServlinkTuneable;
            }
        }

        /// <summary>
        /// Null and array descriptors yield type code 0; an unknown descriptor type, or an integer
        /// size other than 8, 16 or 32, throws.
        /// </summary>
        private static UInt32 ServlinkType(IDataTypeDescriptor dataTypeDescriptor)
        {
            if (dataTypeDescriptor == null)
            {
                return 0;
            }
            else if (dataTypeDescriptor is IntegerDescriptor)
            {
                IntegerDescriptor integerDescriptor = (IntegerDescriptor)dataTypeDescriptor;

                if (integerDescriptor.IsSigned)
                {
                    switch (integerDescriptor.Size)
                    {
                        case 8:
                            return ServlinkInt8;
                        case 16:
                            return ServlinkInt16;
                        case 32:
                            return ServlinkInt32;
                    }
                }
                else
                    switch (integerDescriptor.Size)
                    {
                        case 8:
                            return ServlinkUInt8;
                        case 16:
                            return ServlinkUInt16;
                        case 32:
                            return ServlinkUInt32;
                    }

                throw new Exception("ServlinkHandleBuilder.ConvertDataTypeToServlinkType():  Integer Data Type size "
                    + integerDescriptor.Size + " is not supported.");
            }
            else if (dataTypeDescriptor is BooleanDescriptor)
            {
                return ServlinkBoolean;
            }
            else if (dataTypeDescriptor is FloatDescriptor)
            {
                return ServlinkFloat;
            }
            else if (dataTypeDescriptor is FixedRealDescriptor)
            {
                FixedRealDescriptor fixedRealDescriptor = (FixedRealDescriptor)dataTypeDescriptor;
                // Only a whole size of exactly 8 gives 8x8; any other whole size gives 16x16, and
                // the fraction size is not consulted.
                if (fixedRealDescriptor.WholeSize == 8)
                    return ServlinkFixed8x8;
                else
                    return ServlinkFixed16x16;
            }
            else if (dataTypeDescriptor.GetType() == typeof(StringDescriptor))
            {
                // Matched on exact type, so a subclass of StringDescriptor is not treated as a
                // string here and falls through to the later checks.
                return ServlinkString;
            }
            else if (dataTypeDescriptor is ArrayDescriptor)
            {
                return 0;
            }
            else
            {
                throw new Exception("ServlinkHandleBuilder.ConvertDataTypeToServlinkType():  UnknownDataType.");
            }
        }

        /// <summary>
        /// Codes 0-7 fit in three bits, so after shifting left by 24 they stay clear of the write
        /// flag in bit 31.
        /// </summary>
        enum Format2Type : uint
        {
            Unspecified = 0,
            NullTerminatedString = 1,
            Boolean8 = 2,
            Boolean16 = 3,
            Boolean32 = 4,
            Unspecified8 = 5,
            Unspecified16 = 6,
            Unspecified32 = 7,
        };

        private static uint Format2Handle(IDataTypeDescriptor dataTypeDescriptor, uint? address, AccessType accessType)
        {
            // Keeps the low 24 bits and drops the rest without throwing; for example 0x12345678
            // becomes 0x345678.
            uint addressTruncated = address.Value & 0xFFFFFF;

            // With ReadWrite access, a 16-bit BooleanDescriptor (3) and address 0x12345678, the
            // result is 0x80000000 | 0x03000000 | 0x345678 = 0x83345678.
            return (IsWriteAllowed(accessType) ? 0x80000000u : 0u)
                | ((uint)GetFormat2Type(dataTypeDescriptor) << 24)
                | addressTruncated;
        }

        /// <summary>
        /// Only these four access types set the Format2 write flag; read-only and hidden-read types
        /// leave it clear.
        /// </summary>
        private static bool IsWriteAllowed(AccessType accessType)
        {
            switch(accessType)
            {
                case AccessType.ReadWrite:
                case AccessType.DeviceOnlyWrite:
                case AccessType.HiddenWrite:
                case AccessType.DeviceOnlyHiddenWrite:
                    return true;

                default:
                    return false;
            }
        }

        private static Format2Type GetFormat2Type(IDataTypeDescriptor dataTypeDescriptor)
        {
            // Checked first so the type tests below never see null; arrays get the same code 0 as
            // null.
            if(dataTypeDescriptor == null || dataTypeDescriptor is ArrayDescriptor)
            {
                return Format2Type.Unspecified;
            }
            
            // Uses is, so subclasses of StringDescriptor also count as strings here, unlike the
            // exact type match in the Format1 path.
            if(dataTypeDescriptor is StringDescriptor)  
            {
                return Format2Type.NullTerminatedString;
            }

            if (dataTypeDescriptor is BooleanDescriptor)
            {
                switch (((BooleanDescriptor)dataTypeDescriptor).Size)
                {
                    case 8:
                        return Format2Type.Boolean8;

                    case 16:
                        return Format2Type.Boolean16;

                    case 32:
                        return Format2Type.Boolean32;

                    default:
                        throw new System.FormatException("Unsupported type");
                }
            }

            // Integers and fixed reals are coded only by total bit width, with no sign or layout;
            // a fixed real with 8 whole and 8 fraction bits sums to 16 and gives Unspecified16.
            if(dataTypeDescriptor is IntegerDescriptor || dataTypeDescriptor is FixedRealDescriptor)
            {
                int size;

                if(dataTypeDescriptor is IntegerDescriptor)
                {
                    size = ((IntegerDescriptor)dataTypeDescriptor).Size;
                }
                else
                {
                    FixedRealDescriptor descriptor = (FixedRealDescriptor)dataTypeDescriptor;
                    size = descriptor.WholeSize + descriptor.FractionSize;
                }

                switch(size)
                {
                    case 8:
                        return Format2Type.Unspecified8;

                    case 16:
                        return Format2Type.Unspecified16;

                    case 32:
                        return Format2Type.Unspecified32;

                    default:
                        throw new System.FormatException("Unsupported type");
                }
            }

            // Every float maps to the 32-bit code; the descriptor's size is not consulted.
            if(dataTypeDescriptor is FloatDescriptor)
            {
                return Format2Type.Unspecified32;
            }

            // Reached for any descriptor type not handled above.
            throw new System.FormatException("Unsupported type");
        }
    }

}
