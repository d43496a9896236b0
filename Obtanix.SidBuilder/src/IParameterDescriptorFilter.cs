namespace Obtanix.SidBuilder
{
    /// <summary>
    /// The <see cref="IParameterDescriptorFilter"/> will provide the ability to filter
    /// a parameter descriptor so that the user is restricted from using an incorrect
    /// descriptor in various scenarios.
    /// </summary>
    /// <remarks>Used for Event Descriptor definitions.</remarks>
    public interface IParameterDescriptorFilter
    {
        /// <summary>
        /// Gets the descriptor type name for this filter (i.e. Boolean).
        /// </summary>
        string DescriptorTypeString { get; }

        /// <summary>
        /// Determines if the parameter descriptor is allowed.
        /// </summary>
        /// <param name="paramDescriptor">A reference to the test
        /// <see cref="Obtanix.Sid.Descriptors.ParameterDescriptor"/> object.</param>
        /// <returns><b>true</b> if allowed; <b>false</b> otherwise.</returns>
        bool Allows(Obtanix.Sid.Descriptors.ParameterDescriptor paramDescriptor);
    }
}
