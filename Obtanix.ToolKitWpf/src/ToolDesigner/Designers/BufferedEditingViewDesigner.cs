/*
 * Designs a buffered editing view as a container. It loads the view model's container node as soon
 * as it is built and narrows which controls may be placed inside it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    public class BufferedEditingViewDesigner : ContainerDesigner
    {
        private IContainerViewModel _viewModel;

        public BufferedEditingViewDesigner(Panel element, IContainerViewModel viewModel, SelectionService selectionService, ContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack, WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction) 
            : base(element, viewModel, selectionService, parentDesigner, parentStack, presentationFactory, serviceProvider, userInteraction)
        {
            _viewModel = viewModel;

            LoadContainerNode(_viewModel.ContainerNode, parentStack);
        }

        protected override bool CanParent(IControlDescriptor[] descriptors)
        {
            bool canParent = true;
            // The graph node, read as a container descriptor, must accept each descriptor. The
            // loop stops at the first refusal, and an empty array leaves the decision to the base
            // check.
            foreach(IControlDescriptor node in descriptors)
            {
                if (!(GraphNode as IContainerControlDescriptor).CanParent(node))
                {
                    canParent = false;
                    break;
                }
            }
            return base.CanParent(descriptors) && canParent;
        }
    }
}
