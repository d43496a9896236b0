using Obtanix.SidBuilder.Specification.Descriptors;
using System.Collections.Generic;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
  	/// <summary>
	///	Interfaces controls contained on the <see cref="EventStatusForm"/>.
	/// </summary>
    public interface IEventStatusDetail
    {
        /// <summary>
        /// Gets all constant attribute data for this object.
        /// </summary>
        List<EventConstantAttributeDescriptor> GetConstantAttributes { get; }
        /// <summary>
        /// Remove the constant entry represented by the given attributeDescriptor
        /// from the control.
        /// </summary>
        /// <param name="attributeDescriptor">The attribute description to be removed from the constant data.</param>
        void RemoveConstantEntry(EventConstantAttributeDescriptor attributeDescriptor);
        /// <summary>
        /// Add the given constant attribute descriptor if it doesn't already exist.
        /// </summary>
        void AddChangeConstantEntry(EventConstantAttributeDescriptor attributeDesciptor);
        /// <summary>
        /// Add the given event descriptor if it doesn't already exist.
        /// </summary>
        /// <param name="eventDescriptor">The <see cref="EventDescriptor"/> that serves as the mapping for constant attributes for the device.</param>
        void AddChangeConstantEntry(EventDescriptor eventDescriptor);
        /// <summary>
        /// Some devices have constant attributes that stem from booleans and therefore use
        /// the boolean constants TRUE or FALSE. EDPs, however, care about the actual value
        /// of the enumeration. This method is used to determine if the constant assigned is 
        /// a boolean type that needs to change to the enum type.
        /// </summary>
        /// <param name="attributeDescriptor">The attribute to change the constant type assigned to.</param>
        void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor);
    }
}
