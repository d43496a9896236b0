/*
 * Lets a trend chart in the tool designer be resized in every direction and accept parameters
 * dragged from the parameter tree, each becoming a plot backed by a new parameter value log in the
 * chart's data log. AllowDrop gates both the highlight and the drop, so data it rejects gets no
 * highlight and adds nothing. The drop preview hooks and OnDragOver are empty, so the highlight
 * adorner is the only feedback while dragging; Drop and Dispose take it off again. The constructor
 * also builds a ContainerDropTargetAdapter over the base designer's DragDropAdorner and this
 * designer, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using Obtanix.ToolKitWpf.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// Designer of a trend chart: resizable in all directions, and a drop target for parameters
    /// dragged from the parameter tree, each of which becomes a plot of the chart (numeric and
    /// boolean parameters not plotted yet; one undo step for the drop).
    /// </summary>
    public class TrendChartDesigner : Designer, IDropTarget
    {
        private readonly FrameworkElement _element;
        private readonly TrendChartDescriptor _trendChartDescriptor;
        private readonly AdornerLayer _adornerLayer;
        /// <summary>
        /// Not readonly because Dispose sets it to null after disposing it, so a later Dispose
        /// skips it through the null-conditional call.
        /// </summary>
        private ContainerDropTargetAdapter _dropTargetAdapter;
        private HighlightAdorner _highlightAdorner;

        public TrendChartDesigner(FrameworkElement element, SelectionService selectionService, ContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack,
            IDragSource dragSource, IServiceProvider serviceProvider)
            : base(element, selectionService, parentDesigner, parentStack, dragSource, serviceProvider, SelectionAdorner.ResizeDirection.All)
        {
            _element = element;
            // The element's Tag must hold a TrendChartDescriptor, or this cast throws when the
            // designer is built.
            _trendChartDescriptor = (TrendChartDescriptor)element.Tag;
            // GetAdornerLayer can return null when the element has no adorner layer above it;
            // CreateHighlightAdorner then returns early, so RemoveHighlightAdorner never meets a
            // null layer with an adorner set.
            _adornerLayer = AdornerLayer.GetAdornerLayer(_element);
            _dropTargetAdapter = new ContainerDropTargetAdapter(DragDropAdorner, this);
        }

        public override void Dispose()
        {
            // The base designer is disposed first, then the highlight and the adapter are
            // released.
            base.Dispose();
            RemoveHighlightAdorner();
            _dropTargetAdapter?.Dispose();
            _dropTargetAdapter = null;
        }

        public bool AllowDrop(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(DragData.DragDataFormat))
            {
                return false;
            }
            var dragData = (DragData)dataObject.GetData(DragData.DragDataFormat);
            // DescriptorProvider must be set because Drop uses it to localize enumerations, at
            // least one parameter must be dragged, and the chart descriptor's CanParent decides
            // whether the whole set is accepted.
            return dragData.DescriptorProvider != null && dragData.ParameterDescriptors.Count > 0 &&
                   _trendChartDescriptor.CanParent(dragData.ParameterDescriptors);
        }

        /// <summary>
        /// Nothing to show: unlike a parameter group, a chart has no position inside it to preview.
        /// </summary>
        public void CreateDropPreviewAdorner(DragEventArgs e)
        {
        }

        public void CreateHighlightAdorner(DragEventArgs e)
        {
            // The null check keeps repeated calls during one drag from stacking a second highlight
            // on the element.
            if (_highlightAdorner != null || _adornerLayer == null || !AllowDrop(e.Data))
            {
                return;
            }
            _highlightAdorner = new HighlightAdorner(_element);
            _adornerLayer.Add(_highlightAdorner);
        }

        public void OnDragOver(object sender, DragEventArgs e)
        {
        }

        public void Drop(DragEventArgs e)
        {
            if (AllowDrop(e.Data))
            {
                var dragData = (DragData)e.Data.GetData(DragData.DragDataFormat);
                // SignalDropped is told the chart's graph node before any plot is added.
                dragData.SignalDropped?.Invoke(GraphNode);
                // The undo step is named by count: one parameter gives "Add plot", three give "Add
                // plots", and all plots of the drop undo together.
                _trendChartDescriptor.BeginAggregatingChangeOperations("Add plot" + (dragData.ParameterDescriptors.Count > 1 ? "s" : ""));
                // The finally closes the undo step even if adding a plot throws, so later edits
                // are not folded into this step.
                try
                {
                    foreach (var parameter in dragData.ParameterDescriptors)
                    {
                        // Each entry pairs a tool parameter name (Key) with its descriptor
                        // (Value); a Value that is not a ParameterDescriptor makes this cast
                        // throw.
                        var parameterDescriptor = (ParameterDescriptor)parameter.Value;
                        // The log is keyed by the parameter name, labelled with its default
                        // identifier and given the localized enumeration obtained through the
                        // drag's descriptor provider.
                        var parameterValueLog = _trendChartDescriptor.DataLog.AddParameterValueLog(
                            WpfApplicationProperties.Singleton.DefaultParameterIdentifier(parameter.Key), parameter.Key, parameterDescriptor,
                            _trendChartDescriptor.GetLocalizedEnumeration(parameter.Key, parameterDescriptor, dragData.DescriptorProvider));
                        // Each plot takes the chart's next color and earliest original start time,
                        // a number format chosen for the parameter's data type, and the
                        // interpolation, sample and scale-position defaults of the application.
                        _trendChartDescriptor.AddPlot(new Plot(_trendChartDescriptor.GetNextColor(), parameterValueLog, _trendChartDescriptor.EarliestOriginalStartTime,
                            NumericNode.GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor),
                            WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault, WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault,
                            WpfApplicationProperties.Singleton.DefaultPlotScalePosition));
                    }
                }
                finally
                {
                    _trendChartDescriptor.EndAggregatingChangeOperations();
                }
            }
            // Removed whether or not the drop was accepted, so no highlight outlives the drag.
            RemoveHighlightAdorner();
        }

        /// <summary>
        /// Empty because CreateDropPreviewAdorner never makes an adorner.
        /// </summary>
        public void RemoveDropPreviewAdorner()
        {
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
