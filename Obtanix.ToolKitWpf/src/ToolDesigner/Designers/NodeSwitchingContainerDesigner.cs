using System;
using System.Collections.Generic;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// A ContainerDesigner for use with container views that can switch the container node they represent
    /// and thus need to listen for this change and refresh their design-time representation of their child controls
    /// </summary>
    public class NodeSwitchingContainerDesigner : ContainerDesigner
    {
		//*****************************************************************************

		IContainerViewModel _viewModel;

        //*****************************************************************************
        public NodeSwitchingContainerDesigner(System.Windows.Controls.Panel element,
            IContainerViewModel viewModel,
			SelectionService selectionService,
			ContainerDesigner parentDesigner,
			Stack<IToolGraphNode> parentStack,
            WpfPresentationFactoryBase presentationFactory,
			IServiceProvider serviceProvider,
			IUserInteraction userInteraction) :
			base(element, viewModel, selectionService, parentDesigner, parentStack, presentationFactory, serviceProvider, userInteraction)
		{
            // The view model is kept so the handler can be detached in Dispose.
            _viewModel = viewModel;
            // Subscribing before the first load means a node switch raised during loading still
            // refreshes the children.
            _viewModel.ContainerNodeChanged += OnContainerNodeChanged;
            // The initial load uses the stack passed in; later switches rebuild it from a copy of
            // this designer's own parent stack.
            LoadContainerNode(_viewModel.ContainerNode, parentStack);
        }

        //*****************************************************************************
        public override void Dispose()
        {
            base.Dispose();

            // note - have to include the conditional here as Dispose can be called multiple times
            // on the same designer due to the increased complexity around page switching and focus
            if (_viewModel != null)
            {
                // Clearing the field after unsubscribing makes a second Dispose do nothing here.
                _viewModel.ContainerNodeChanged -= OnContainerNodeChanged;
                _viewModel = null;
            }
        }

        //*****************************************************************************
        protected virtual void OnContainerNodeChanged(IToolGraphNode newGraphNode)
        {
            // A copy is passed so loading the new node cannot alter the stack this designer holds.
            LoadContainerNode(newGraphNode, GetParentStackCopy(false));
        }

        //*****************************************************************************
    }
}
