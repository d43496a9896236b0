namespace Obtanix.ToolKit
{
    /// <summary>
    /// Provides an interface to access the <see cref="CompatibleParameterDescriptorsFactory"/> class.
    /// </summary>
    internal interface ICompatibleParameterDescriptorsFactoryProvider
    {
        #region Properties
        /// <summary>
        /// Gives access to the factory that builds compatible parameter descriptor lists.
        /// </summary>
        CompatibleParameterDescriptorsFactory CompatibleParameterDescriptorListFactory { get; }
        #endregion
    }
}
