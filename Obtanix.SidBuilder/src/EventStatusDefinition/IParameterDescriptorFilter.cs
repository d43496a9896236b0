using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
	/// <summary>
	///	Interface for <see cref="SidParameterDialog"/> parameter filtering.
	/// </summary>
    internal interface IParameterDescriptorFilter
    {
        string DescriptorTypeString  { get; }

        /// <summary>
        /// Returns true when the given parameter passes this filter.
        /// </summary>
        bool Allows(ParameterDescriptor paramDescriptor);
    }
}
