using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    ///   Interaction logic for LookupTable2DChartView.xaml
    /// </summary>
    public partial class LookupTable2DChartView : UserControl, IRunModeSelectable, IDisposable
    {
        /// <summary>
        /// Handlers are dropped in Dispose, so no subscriber is kept alive by this view after it is
        /// disposed.
        /// </summary>
        public event Action<IEnumerable<Node>> SelectedNodesChanged;

        public LookupTable2DChartView()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            SelectedNodesChanged = null;
        }

        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            // The node comes from Tag. It is always returned alone, whatever was clicked, so Tag
            // must hold a Node before this is called.
            return new Node[] {(Node) Tag};
        }
    }
}
