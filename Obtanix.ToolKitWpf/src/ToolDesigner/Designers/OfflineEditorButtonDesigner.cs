/*
 * Gives offline editor buttons design-time behaviour with resizing in all directions. The designer
 * reads its OfflineEditorButtonDescriptor from the element's Tag. It wraps each button text change
 * in an aggregate, opened on the parent designer when the text starts changing and closed once it
 * has changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    public class OfflineEditorButtonDesigner : Designer
    {
		private OfflineEditorButtonDescriptor _descriptor;

		//*****************************************************************************
		public OfflineEditorButtonDesigner(FrameworkElement element, SelectionService selectionService, IContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack, IDragSource dragSource, IServiceProvider serviceProvider) :
			base(element, selectionService, parentDesigner, parentStack, dragSource, serviceProvider, SelectionAdorner.ResizeDirection.All)
		{
			// The element's Tag must hold an OfflineEditorButtonDescriptor; any other type makes
			// this cast throw.
			_descriptor = (OfflineEditorButtonDescriptor)element.Tag;
			_descriptor.ButtonTextChanging += ButtonTextChanging;
			_descriptor.ButtonTextChanged += ButtonTextChanged;
		}

		//*****************************************************************************
		public override void Dispose()
        {
			// The same descriptor stored at construction is unhooked, so its events stop reaching
			// this designer after disposal.
			base.Dispose();
			_descriptor.ButtonTextChanging -= ButtonTextChanging;
			_descriptor.ButtonTextChanged -= ButtonTextChanged;
		}

		//*****************************************************************************
		private void ButtonTextChanged()
		{
			ParentDesigner.EndAggregatingChangeOperations();
		}

		//*****************************************************************************
		private void ButtonTextChanging()
		{
			// Opened here and closed in ButtonTextChanged, so the edits made between the two
			// events form one aggregate.
			ParentDesigner.BeginAggregatingChangeOperations("Changed offline editor button text");
		}

		//*****************************************************************************
	}
}
