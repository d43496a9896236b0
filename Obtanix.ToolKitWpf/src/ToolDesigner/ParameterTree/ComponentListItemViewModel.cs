/*
 * A component-list entry that offers one template control descriptor for dragging onto the design
 * surface. Each drag builds a new descriptor from the template and puts it alone in the drag data.
 * Trend charts and data grids are rebuilt with copies of the application's default legend or
 * column configuration, and other types go through DeepCopy.
 */
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class ComponentListItemViewModel : IDragSource
    {
        public ComponentListItemViewModel(string componentName, string imageResourceKey, IControlDescriptor componentDescriptor)
        {
            _componentDescriptor = componentDescriptor;
            ComponentName = componentName;
            ImageResourceKey = imageResourceKey;
        }

        public string ComponentName { get; }

        public string ImageResourceKey { get; }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Copy; }
        }

        public bool CaptureMouse()
        {
            return false;
        }

        public void DragFailed(IDataObject draggedDataObject)
        {
            
        }

        public IDataObject GetDraggableObject(Point dragStartPoint, FrameworkElement elementDragged)
        {
            DataObject dataObject = new DataObject();
            var descriptorForDataObject = _componentDescriptor;
            // The specific types are checked before the fallback, so they get the application
            // default configuration as it stands when the drag starts.
            if (_componentDescriptor is TrendChartDescriptor)
            {
                var trendChart = (TrendChartDescriptor) _componentDescriptor;
                descriptorForDataObject = new TrendChartDescriptor(trendChart, trendChart.DataLog, WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration.DeepCopy());
            }
            else if (_componentDescriptor is DataGridDescriptor)
            {
                var dataGrid = (DataGridDescriptor) _componentDescriptor;
                descriptorForDataObject = new DataGridDescriptor(dataGrid, WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration.DeepCopy());
            }
            else
            {
                // Every other descriptor type must implement IToolGraphNode, or this cast throws
                // InvalidCastException when the drag starts.
                descriptorForDataObject = ((IToolGraphNode)_componentDescriptor).DeepCopy<IControlDescriptor>();
            }

            // Unlike the tree nodes, this passes no parameter descriptors and no provider, sets
            // the multiple-parameters flag to false, and uses the single descriptor as the first
            // one too.
            dataObject.SetData("DragDataFormat", new DragData(new IControlDescriptor[] { descriptorForDataObject }, null, new Point(0, 0), false, descriptorForDataObject, null));
            return dataObject;
        }

        public bool IsDraggable(FrameworkElement dragElement)
        {
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        private readonly IControlDescriptor _componentDescriptor;
    }
}
