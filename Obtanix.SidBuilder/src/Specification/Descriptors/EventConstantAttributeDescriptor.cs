/*
 * Defines the kind of event attribute whose value is fixed for each event. It is always created
 * with the constant flag set, and its data type is exposed as an object so the property grid can
 * use the selector editor.
 */
using System;
using System.ComponentModel;

using Obtanix.Sid;
using System.Drawing.Design;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Describes a constant attribute whose value is defined with each event.
   /// </summary>
   public sealed class EventConstantAttributeDescriptor : EventAttributeDescriptor
   {
      /// <summary>
      /// Leaves the data type null, so the base GetInitialValue and GetDataTypeValue return null
      /// until a type is set.
      /// </summary>
      public EventConstantAttributeDescriptor(string name)
         : this(null, name)
      {
      }

      public EventConstantAttributeDescriptor(IDataTypeDescriptor dataTypeDescriptor, string name)
         : base(dataTypeDescriptor, name, true)
      {
      }

      /// <summary>
      /// Data Type Descriptor of the constant or variable.
      /// </summary>
      [Editor(typeof(EventStatusDefinition.DataTypeDescriptorSelector), typeof(UITypeEditor))]
      [DisplayName("Data Type Descriptor")]
      [Description("The data type of the constant attribute.")]
      public override object DataTypeDescriptorObject
      {
         get
         {
            return DataTypeDescriptor;
         }
         set
         {
            // Assigning an object that is not an IDataTypeDescriptor throws InvalidCastException.
            DataTypeDescriptor = (IDataTypeDescriptor)value;
         }
      }

      public override object Clone()
      {
         // The copy shares the data type descriptor object and copies the name and description.
         return new EventConstantAttributeDescriptor(DataTypeDescriptor, Name) { Description = this.Description  };
      }
   }
}
