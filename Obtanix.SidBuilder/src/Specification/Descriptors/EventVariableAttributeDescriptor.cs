/*
 * Describes an event attribute whose value varies per event, passing false as the constant flag to
 * the base class. A null data type is rejected with ArgumentNullException. The grid shows the data
 * type read-only, and Clone copies the data type, name and description.
 */
using System;

using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
	#region EventVariableAttributeDescriptor

	public sealed class EventVariableAttributeDescriptor : EventAttributeDescriptor
	{
		#region constructor

		public EventVariableAttributeDescriptor(IDataTypeDescriptor dataTypeDescriptor, String name)
			: base(dataTypeDescriptor, name, false)
		{
			if (dataTypeDescriptor == null)
			{
				throw new ArgumentNullException("dataTypeDescriptor", "Value can not be null.");
			}
		}

		#endregion constructor

		#region public accessor

		[System.ComponentModel.DisplayName("Data Type Descriptor")]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.Description("The data type of the variable attribute.")]
		public override object DataTypeDescriptorObject
		{
			get
			{
				return DataTypeDescriptor;
			}
			// Assignments are ignored, so the grid cannot change the type; Clone reuses the same
			// data type instance.
			set { } // Read-only property
		}

		#endregion public accessor
		#region clone support

		public override object Clone()
		{
			EventVariableAttributeDescriptor cloned = new EventVariableAttributeDescriptor(DataTypeDescriptor, Name);
			cloned.Description = this.Description;
			return cloned;
		}

		#endregion
	}

	#endregion EventVariableAttributeDescriptor
}
