/*
 * Wraps a GridLayoutDescriptor in the container view model, passing the descriptor, registry,
 * polling group provider and service provider straight to the base; Dispose only defers to the
 * base.
 */
using System;

namespace Obtanix.ToolKit.Tool
{
    public class GridLayoutViewModel : ContainerViewModel
    {
        /// <inheritdoc />
        public GridLayoutViewModel(GridLayoutDescriptor descriptor, DataAccess.ParameterDocumentUserRegistry registry, DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {}

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
