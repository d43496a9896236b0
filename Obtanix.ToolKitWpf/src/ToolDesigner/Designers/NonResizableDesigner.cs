/*
 * Designer whose selection adorner offers no resize handles; apart from that it adds nothing to
 * the base Designer, passing every constructor argument straight through with
 * ResizeDirection.None.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// A Designer implementation that is not resizable
    /// </summary>
	public class NonResizableDesigner : Designer
	{
		/// <summary>
		/// All arguments are forwarded unchanged; only the resize direction is fixed here.
		/// </summary>
		public NonResizableDesigner(FrameworkElement element, SelectionService selectionService, IContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack, IDragSource dragSource, IServiceProvider serviceProvider) :
			base(element, selectionService, parentDesigner, parentStack, dragSource, serviceProvider, SelectionAdorner.ResizeDirection.None)
		{
		}
	}
}
