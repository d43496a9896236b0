using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// A factory of toolbox items.
    /// </summary>
    public class ToolboxItemFactory : IServiceProvider
    {
        /// <summary>
        /// Stores the PresentationFactory used to create toolbox items.
        /// </summary>
        private readonly PresentationFactory _presentationFactory;

        /// <summary>
        /// Stores the object used to get services from the design time.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxItemFactory"/> class.
        /// </summary>
        public ToolboxItemFactory(IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // The descriptor provider is kept public so callers can reach it, while the service
            // provider and presentation factory stay private.
            DescriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;
        }

        /// <summary>
        /// Gets the descriptor provider.
        /// </summary>
        public IDescriptorProvider DescriptorProvider { get; private set; }

        /// <summary>
        /// Builds a toolbox item for the given tool parameter name with descriptors.
        /// </summary>
        public ToolKitToolboxItem Build(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IControlDescriptor controlDescriptor)
        {
            // A new dictionary per call keeps each toolbox item bound to exactly one parameter;
            // Add cannot hit a duplicate key here because the dictionary starts empty.
            var parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>();
            parameterDescriptors.Add(toolParameterName, parameterDescriptor);
            // The control descriptor is wrapped in a one-element array, so each toolbox item
            // carries exactly one control.
            return new ToolKitToolboxItem(new[] {controlDescriptor}, parameterDescriptors, DescriptorProvider, _presentationFactory);
        }

        /// <summary>
        /// Builds a toolbox item for the given control descriptor only.
        /// </summary>
        public ToolKitToolboxItem Build(IControlDescriptor controlDescriptor)
        {
            // For controls bound to no parameter, the parameter map and descriptor provider are
            // passed as null, so the toolbox item has no parameter to resolve.
            return new ToolKitToolboxItem(new[] {controlDescriptor}, null, null, _presentationFactory);
        }

        #region IServiceProvider Members

        ///<summary>
        ///Gets the service object of the specified type.
        ///</summary>
        ///
        ///<returns>
        ///A service object of type <paramref name="serviceType"/>.
        ///-or-
        ///null if there is no service object of type <paramref name="serviceType"/>.
        ///</returns>
        ///
        ///<param name="serviceType">An object that specifies the type of service object to get. </param>
        public object GetService(Type serviceType)
        {
            // Every lookup is forwarded to the design-time service provider, so this factory
            // answers exactly what that provider answers, including null for unknown types.
            return _serviceProvider.GetService(serviceType);
        }

        #endregion
    }
}
