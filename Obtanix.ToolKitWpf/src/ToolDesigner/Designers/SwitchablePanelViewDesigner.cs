/*
 * Keeps a switchable panel's view model in design mode for as long as this designer exists. The
 * constructor hands every argument to the base designer and turns IsDesigning on. Dispose runs the
 * base cleanup first and only then turns the flag off.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;

    using ToolKit;
    using ToolKit.Tool;
    using ToolKit.ToolGraph;
    using Tool;

    public class SwitchablePanelViewDesigner : NodeSwitchingContainerDesigner
    {
        private SwitchablePanelViewModel _viewModel;

        public SwitchablePanelViewDesigner(
            Panel               element, 
            SwitchablePanelViewModel viewModel,
            SelectionService    selectionService,
            ContainerDesigner   parentDesigner,
            Stack<IToolGraphNode> parentStack,
            WpfPresentationFactoryBase presentationFactory, 
            IServiceProvider    serviceProvider,
            IUserInteraction    userInteraction)
            : base(element, viewModel, selectionService, parentDesigner, parentStack, presentationFactory, serviceProvider, userInteraction)
        {
            _viewModel = viewModel;

            _viewModel.IsDesigning = true;
        }

        public override void Dispose()
        {
            base.Dispose();

            // This pairs with the constructor, so the view model stays in design mode until this
            // designer is disposed.
            _viewModel.IsDesigning = false;
        }
    }
}
