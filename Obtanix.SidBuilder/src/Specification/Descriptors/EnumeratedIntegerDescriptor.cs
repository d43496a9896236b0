using System;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Encapsulates and internal representation of the spec file format for enumerated integers.
   /// </summary>
   /// <source>
   /// EnumeratedIntegerDescriptor.cs
   /// </source>  
   internal class EnumeratedIntegerDescriptor : IntegerDescriptor
   {
      private EnumerationDescriptor _enumeration;

      public EnumeratedIntegerDescriptor(int size, EnumerationDescriptor enumeration, bool isSigned)
         : base(size, isSigned)
      {
         _enumeration = enumeration;
      }


      /// <summary>
      /// Reuses the enumeration already in sidSpecDoc with the same name so one enumeration is
      /// never held as two separate descriptors; only a name not yet present gets a new descriptor.
      /// </summary>
      public EnumeratedIntegerDescriptor(Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor descriptor, SidSpecDocument sidSpecDoc)
         : base(descriptor.Size, descriptor.IsSigned)
      {
         // If an enumeration name exists in the sidSpecDoc already, then this enumeration is probably being updated.
         // We should set it equal to the correct enumeration in sidSpecDoc in this case, because we try not to create the same
         // enumeration descriptor twice.
         // In the case where this enumeration is a new enumeration (not yet created in this specification descriptor doc)
         // let the enumeration descriptor constructor create a new enumeration descriptor.
         if (sidSpecDoc.EnumerationDescriptors.ContainsKey(descriptor.Enumeration.Name))
         {
            _enumeration = sidSpecDoc.EnumerationDescriptors[descriptor.Enumeration.Name];

         }
         else
         {
            _enumeration = new EnumerationDescriptor(descriptor.Enumeration);
         }
      }

      public EnumerationDescriptor Enumeration
      {
         get
         {
            return _enumeration;
         }

         set
         {
            _enumeration = value;
         }
      }

      /// <summary>
      /// The default range comes from the smallest and largest used element values of the
      /// enumeration.
      /// </summary>
      public override RangeLimitDescriptor DefaultMinimumRangeLimit()
      {
         return _enumeration.MinimumRangeLimit;
      }

      public override RangeLimitDescriptor DefaultMaximumRangeLimit()
      {
         return _enumeration.MaximumRangeLimit;
      }

      /// <summary>
      /// Matching is by exact, case-sensitive UserName, not by Name or integer value.
      /// </summary>
      public override bool CanParse(TextValue inputValue)
      {
         foreach (EnumerationDescriptor.EnumerationElement el in _enumeration.Elements.Values)
         {
            if (inputValue.AsString().Equals(el.UserName))
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Returns false both when the matching element is unused and when no element matches.
      /// </summary>
      public bool IsValueUsed(TextValue inputValue)
      {
         foreach (EnumerationDescriptor.EnumerationElement el in _enumeration.Elements.Values)
         {
            if (inputValue.AsString().Equals(el.UserName))
            {
               return el.IsUsed;
            }
         }

         return false;
      }

      public override string ToString()
      {
         if (base.IsSigned)
         {
            return "Int" + base.Size.ToString() + " Enum";
         }
         else
         {
            return "UInt" + base.Size.ToString() + " Enum";
         }
      }
   }
}
