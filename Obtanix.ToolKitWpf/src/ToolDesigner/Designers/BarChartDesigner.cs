/*
 * Lets a bar chart in the tool designer accept dragged parameters and turn each one into a bar.
 * AllowDrop judges the drag payload against the chart's existing bars; CreateHighlightAdorner uses
 * it to outline the chart while a drag hovers, and Drop uses it again before adding bars. After
 * every drop the outline is cleared, whether or not bars were added. The preview and drag-over
 * hooks are empty, so the outline is the only visual feedback.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    public class BarChartDesigner : Designer, IDropTarget
    {
        private readonly BarChartView _element;
        private readonly BarChartDescriptor _barChartDescriptor;
        private ContainerDropTargetAdapter _dropTargetAdapter;
        private HighlightAdorner _highlightAdorner;
        private readonly AdornerLayer _adornerLayer;

        public BarChartDesigner(BarChartView element, SelectionService selectionService, ContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack, IDragSource dragSource, IServiceProvider serviceProvider)
            : base(element, selectionService, parentDesigner, parentStack, dragSource, serviceProvider, SelectionAdorner.ResizeDirection.All)
        {
            _element = element;
            // The view's Tag must hold the chart's BarChartDescriptor, because new bars are added
            // to it; any other value makes this cast throw.
            _barChartDescriptor = (BarChartDescriptor)element.Tag;
            _dropTargetAdapter = new ContainerDropTargetAdapter(DragDropAdorner, this);
            // The adorner layer is looked up once here, and both highlight methods reuse it.
            _adornerLayer = AdornerLayer.GetAdornerLayer(_element);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_dropTargetAdapter != null)
            {
                _dropTargetAdapter.Dispose();
                _dropTargetAdapter = null;
            }
        }

        public bool AllowDrop(IDataObject dataObject)
        {
            // Only payloads stored under this format carry the DragData read below, so anything
            // else is refused.
            if (!dataObject.GetDataPresent("DragDataFormat"))
                return false;

            var dragData = (DragData)dataObject.GetData("DragDataFormat");

            var parameterDescriptors = dragData.ParameterDescriptors;
            // A drop needs a descriptor provider for the new bars and at least one parameter.
            if (dragData.DescriptorProvider == null || parameterDescriptors.Count == 0)
                return false;

            // A chart with no bars accepts any parameter type.
            if (_barChartDescriptor.Bars.Any() && _barChartDescriptor.Bars[0].Descriptor.DataTypeDescriptor is INumericDescriptor
                && parameterDescriptors.Any(descriptorKvp => !(descriptorKvp.Value is ParameterDescriptor parametererDescriptor && parametererDescriptor.DataTypeDescriptor is INumericDescriptor)))
            {
                return false;
            }

            // The same rule applies to Boolean charts. Only the first bar's type is checked, and
            // every dropped value must then be a ParameterDescriptor with a Boolean type.
            if (_barChartDescriptor.Bars.Any() && _barChartDescriptor.Bars[0].Descriptor.DataTypeDescriptor is BooleanDescriptor
                && parameterDescriptors.Any(descriptorKvp => !(descriptorKvp.Value is ParameterDescriptor parametererDescriptor && parametererDescriptor.DataTypeDescriptor is BooleanDescriptor)))
            {
                return false;
            }

            // The whole drop is refused if any dropped parameter's Name matches a bar's
            // ParameterName. For example, dropping X and Y onto a chart that already has a Y bar
            // adds nothing.
            return !parameterDescriptors.Any(descriptorKvp =>
            {
                return _barChartDescriptor.Bars.Any(bar => bar.ParameterName.Equals(descriptorKvp.Value.Name));
            });
        }

        public void CreateDropPreviewAdorner(DragEventArgs e) { }

        public void Drop(DragEventArgs e)
        {
            // The acceptance rules are applied again here, independent of any earlier highlight.
            if (AllowDrop(e.Data))
            {
                var dragData = (DragData)e.Data.GetData("DragDataFormat");
                dragData.SignalDropped?.Invoke(GraphNode);
                foreach (var descriptorKvp in dragData.ParameterDescriptors)
                {
                    // Each entry becomes one bar. Its key is passed to the Bar and also to
                    // DefaultParameterIdentifier, whose result is stored as text.
                    _barChartDescriptor.AddChild(new Bar(descriptorKvp.Key, (ParameterDescriptor)descriptorKvp.Value,
                        dragData.DescriptorProvider, WpfApplicationProperties.Singleton.DefaultParameterIdentifier(descriptorKvp.Key).ToString()));
                }
            }
            // This runs even when the drop was refused, so the outline never outlives the drag.
            RemoveHighlightAdorner();
        }

        public void OnDragOver(object sender, DragEventArgs e) { }

        public void RemoveDropPreviewAdorner() { }

        public void CreateHighlightAdorner(DragEventArgs e)
        {
            // Repeated calls during one drag add at most one highlight.
            if (_highlightAdorner != null)
                return;

            if (!AllowDrop(e.Data))
                return;

            _highlightAdorner = new HighlightAdorner(_element);
            _adornerLayer.Add(_highlightAdorner);
        }

        public void RemoveHighlightAdorner()
        {
            if (_highlightAdorner != null)
            {
                _adornerLayer.Remove(_highlightAdorner);
                _highlightAdorner = null;
            }
        }
    }
}
