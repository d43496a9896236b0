using System;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Builds the views of the settings editors' controls: the tool controls as a custom tool
    /// builds them, and the composite settings (arrays, lookup tables, logic managers,
    /// structures) as a line with a button that opens their editor. A settings editor without a
    /// page gives no page view model: the controls are then described without one.
    /// </summary>
    public class WpfPresentationFactory : CustomToolWpfPresentationFactory
    {
        private readonly IServiceProvider _serviceProvider;

        /// <param name="getPageViewModel">The page the controls stand on; null for none.</param>
        /// <param name="toolDocumentProvider">The tool of the page; null for none.</param>
        /// <param name="serviceProvider">The services the views get when the caller gives none.</param>
        public WpfPresentationFactory(Func<PageViewModel> getPageViewModel, IToolDocumentProvider toolDocumentProvider, IServiceProvider serviceProvider)
            : base(getPageViewModel, toolDocumentProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public override FrameworkElement BuildFrameworkElement(IControlDescriptor controlDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction, bool smoothLayout)
        {
            if (controlDescriptor is CompositeTypeDescriptor compositeType)
            {
                return InitializeFrameworkElement(compositeType, compositeType.ViewModel, new CompositeTypeView(), "CompositeType");
            }

            return base.BuildFrameworkElement(controlDescriptor, registry, pollingGroupProvider, serviceProvider ?? _serviceProvider, userInteraction, smoothLayout);
        }
    }
}
