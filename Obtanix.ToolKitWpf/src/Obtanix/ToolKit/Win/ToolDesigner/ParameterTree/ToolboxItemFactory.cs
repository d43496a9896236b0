namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Factory to build Toolbox Items.   Also supplies access to the Service Provider for any services
    /// that need to be resolved when building the items.
    /// </summary>
    public class ToolboxItemFactory : IServiceProvider
    {
        #region Private Fields and Properties

        /// <summary>
        /// Handed to every toolbox item built here, including items built without a parameter
        /// mapping.
        /// </summary>
        private readonly PresentationFactory _presentationFactory;
        /// <summary>
        /// Lookups through GetService go straight to this provider; the factory registers nothing
        /// itself.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxItemFactory"/> class.
        /// </summary>
        /// <param name="descriptorProvider">The descriptor provider.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        public ToolboxItemFactory(IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // Public so the static builders can reach the provider through the factory.
            this.DescriptorProvider = descriptorProvider;
            this._serviceProvider = serviceProvider;
            this._presentationFactory = presentationFactory;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the descriptor provider.
        /// </summary>
        /// <value>
        /// The descriptor provider.
        /// </value>
        public IDescriptorProvider DescriptorProvider { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a Toolbox Item with a one-to-one mapping between a parameter and a Control Descriptor.
        /// </summary>
        /// <param name="toolParameterName">ID of the parameter who's Control Descripotor we are building the item for.</param>
        /// <param name="parameterDescriptor">The parameter descriptor associated with the control descriptor.</param>
        /// <param name="controlDescriptor">The Control Descriptor from which the toolbox item will be made from.</param>
        /// <returns>A fully constructed toolbox item.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed by caller")]
        public ToolKitToolboxItem Build(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IControlDescriptor controlDescriptor)
        {
            // A fresh one-entry map for each item, so items never share mappings.
            Dictionary<ToolParameterName, IParameterDescriptor> dict = new Dictionary<ToolParameterName, IParameterDescriptor>();
            // A null name throws here, since Dictionary keys cannot be null.
            dict.Add(toolParameterName, parameterDescriptor);
            // Always wraps exactly one control descriptor.
            return new ToolKitToolboxItem(new[] { controlDescriptor }, dict, this.DescriptorProvider, this._presentationFactory);
        }

        /// <summary>
        /// Builds a Toolbox Item from a single Control Descriptor, without a parameter mapping.
        /// Descriptor Mapping is null.
        /// </summary>
        /// <param name="controlDescriptor">The Control Descriptor from which the toolbox item will be made from.</param>
        /// <returns>A fully constructed toolbox item.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it's used.")]
        public ToolKitToolboxItem Build(IControlDescriptor controlDescriptor)
        {
            // No parameter map and no descriptor provider, so the item carries only the control
            // descriptor.
            return new ToolKitToolboxItem(new[] { controlDescriptor }, null, null, this._presentationFactory);
        }
        #endregion

        #region Interface Implementations

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service object to get.</param>
        /// <returns>
        /// A service object of type <paramref name="serviceType"/>.
        /// </returns>
        public object GetService(Type serviceType)
        {
            // Whatever the inner provider returns is passed on, null included; callers such as the
            // trend chart builder cast it.
            return this._serviceProvider.GetService(serviceType);
        }
        #endregion
    }
}
