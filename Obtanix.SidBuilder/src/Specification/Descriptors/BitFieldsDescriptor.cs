/*
 * Describes an integer whose bits are each given a name. By default it gets one generated name per
 * bit of its size, and it never reports a range constraint.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Encapsulates and internal representation of the specification 
   /// </summary>
   /// <source>
   /// BitFieldsDescriptor.cs
   /// </source>  
   internal class BitFieldsDescriptor : IntegerDescriptor
   {
      private string[] _bitFieldNames;

      /// <summary>
      /// Generates one name per bit from Size, so size 4 gives BitField0, BitField1, BitField2 and
      /// BitField3.
      /// </summary>
      public BitFieldsDescriptor(int size, bool isSigned)
         : base(size, isSigned)
      {
         this.InitializeBitFieldNames();
      }

      /// <summary>
      /// Stores the given array as it is, without checking its length against Size.
      /// </summary>
      public BitFieldsDescriptor(int size, bool isSigned, string[] bitFieldNames)
         : base(size, isSigned)
      {
         _bitFieldNames = bitFieldNames;
      }

      private void InitializeBitFieldNames()
      {
         _bitFieldNames = new string[base.Size];
         for (int i = 0; i < _bitFieldNames.Length; i++)
         {
            _bitFieldNames[i] = "BitField" + i;
         }
      }

      public string[] BitFieldNames
      {
         get
         {
            return _bitFieldNames;
         }
      }

      public override string ToString()
      {
         return "BitFields " + base.Size.ToString();
      }

      /// <summary>
      /// Reports no range constraint, whatever limits are passed.
      /// </summary>
      public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
      {
         return false;
      }
   }
}
