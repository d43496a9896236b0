/*
 * Supplies the Windows-specific node types for the designer's tool tree by overriding the base
 * factory's creation hooks to return subclasses of the DesignTree nodes. The document, selection
 * service and user interaction go to the base and are read back through its properties. The owner
 * window and service provider are kept here and handed to the nodes that need them. Online views,
 * settings editors, switchable panels and the item nodes (bars, thresholds, reference lines,
 * plots, data series, data points, event columns) receive this factory. The child-collection nodes
 * and the devices and tool properties nodes do not.
 */
using System;
using System.Windows;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ToolTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.XYChart;
using DesignTree = Obtanix.ToolKit.Design.ToolTree;

namespace Obtanix.ToolKit.Win.ToolDesigner.ToolTree
{
	public class ToolTreeFactoryWin : ToolTreeFactory
	{
		/// <summary>
		/// Owner window passed to the devices, online views and settings editors nodes; no other
		/// node receives it.
		/// </summary>
		private readonly Window _owner;
		/// <summary>
		/// Service provider for most nodes. The tool properties node, the event status column node
		/// and every child-collection node except the XY chart one are built without it.
		/// </summary>
		private readonly IServiceProvider _serviceProvider;

		public ToolTreeFactoryWin(Window owner, ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider)
			: base(toolDocument, selectionService, userInteraction)
		{
			_owner = owner;
			_serviceProvider = serviceProvider;
		}

		public override DesignTree.ToolPropertiesTreeNode CreateToolPropertiesTreeNode()
		{
			// Needs only the selection service and the document, with no factory, owner or service
			// provider.
			return new ToolPropertiesTreeNode(ToolKitSelectionService, ToolDocument);
		}

		public override DesignTree.DevicesTreeNode CreateDevicesTreeNode()
		{
			return new DevicesTreeNode(_serviceProvider, ToolKitSelectionService, ToolDocument, UserInteraction, _owner);
		}

		public override DesignTree.OnlineViewsTreeNode CreateOnlineViewsTreeNode()
		{
			return new OnlineViewsTreeNode(this, _serviceProvider, ToolDocument, ToolKitSelectionService, UserInteraction, _owner);
		}

		public override DesignTree.SettingsEditorsTreeNode CreateSettingsEditorsTreeNode()
		{
			return new SettingsEditorsTreeNode(this, _serviceProvider, ToolDocument, ToolKitSelectionService, UserInteraction, _owner);
		}

		protected override DesignTree.SwitchablePanelTreeNode GetSwitchablePanelSubNode(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel)
		{
			return new SwitchablePanelTreeNode(this, switchablePanelViewDescriptor, switchablePanel, parentNode, ToolKitSelectionService, ToolDocument, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.BarChartChildCollectionTreeNode GetBarChartChildCollectionSubNode(BarChartDescriptor barChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
		{
			// Child-collection nodes take the chart descriptor, a name and the Type of child node
			// they group; no factory is passed.
			return new BarChartChildCollectionTreeNode(barChartDescriptor, name, childNodeType, parentNode, ToolKitSelectionService);
		}

		protected override DesignTree.BarChartBarTreeNode GetBarSubNode(ToolTreeNode parentNode, BarChartDescriptor barChartDescriptor, Bar bar)
		{
			return new BarChartBarTreeNode(this, barChartDescriptor, bar, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.BarChartReferenceLineTreeNode GetBarChartReferenceLineSubNode(ToolTreeNode parentNode, Threshold threshold)
		{
			return new BarChartReferenceLineTreeNode(this, threshold, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.BarChartThresholdTreeNode GetBarChartThresholdSubNode(ToolTreeNode parentNode, Threshold threshold)
		{
			return new BarChartThresholdTreeNode(this, threshold, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.RoundGaugeChildCollectionTreeNode GetRoundGaugeChildCollectionSubNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
		{
			return new RoundGaugeChildCollectionTreeNode(roundGaugePanelDescriptor, name, childNodeType, parentNode, ToolKitSelectionService);
		}

		protected override DesignTree.RoundGaugeReferenceLineTreeNode GetRoundGaugeReferenceLineSubNode(ToolTreeNode parentNode, ReferenceLine referenceLine)
		{
			return new RoundGaugeReferenceLineTreeNode(this, referenceLine, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.TrendChartChildCollectionTreeNode GetTrendChartChildCollectionSubNode(ITrendChartDescriptor trendChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
		{
			return new TrendChartChildCollectionTreeNode(trendChartDescriptor, name, childNodeType, parentNode, ToolKitSelectionService);
		}

		protected override DesignTree.TrendChartPlotTreeNode GetTrendChartPlotSubNode(ToolTreeNode parentNode, Plot plot)
		{
			return new TrendChartPlotTreeNode(this, plot, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.XYChartChildCollectionTreeNode GetXYChartChildCollectionSubNode(XYChartViewDescriptor xChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
		{
			// The only child-collection node here that also receives the service provider.
			return new XYChartChildCollectionTreeNode(xChartDescriptor, name, childNodeType, parentNode, ToolKitSelectionService, _serviceProvider);
		}

		/// <summary>
		/// Unlike the other overrides, this one also fills in children. A "Data Points" collection
		/// node is added to ChildNodes first, then AddXYChartDataSeriesSubNode runs once per entry
		/// in dataSeries.Children. A series with three points gets the collection node plus three
		/// calls; an empty series gets only the collection node.
		/// </summary>
		protected override DesignTree.XYChartDataSeriesTreeNode GetXYChartDataSeriesSubNode(ToolTreeNode parentNode, DataSeries dataSeries)
		{
			var treeNode = new XYChartDataSeriesTreeNode(this, dataSeries, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
			// Goes through the virtual GetXYChartDataSeriesChildCollectionSubNode, so an override
			// in a further subclass would take effect here.
			treeNode.ChildNodes.Add(GetXYChartDataSeriesChildCollectionSubNode(dataSeries, treeNode, "Data Points", typeof(XYChartDataPointTreeNode)));

			foreach (var dataPoint in dataSeries.Children)
				AddXYChartDataSeriesSubNode(treeNode, dataPoint);

			return treeNode;
		}

		protected override DesignTree.XYChartDataSeriesChildCollectionTreeNode GetXYChartDataSeriesChildCollectionSubNode(DataSeries dataSeries, ToolTreeNode parentNode, string name, Type childNodeType)
		{
			return new XYChartDataSeriesChildCollectionTreeNode(dataSeries, name, childNodeType, parentNode, ToolKitSelectionService);
		}

		protected override DesignTree.XYChartDataPointTreeNode GetXYChartDataPointSubNode(ToolTreeNode parentNode, DataSeries dataSeries, DataPoint dataPoint)
		{
			return new XYChartDataPointTreeNode(this, dataSeries, dataPoint, parentNode, ToolKitSelectionService, UserInteraction, _serviceProvider);
		}

		protected override DesignTree.EventStatusChildCollectionTreeNode GetEventStatusChildCollectionSubNode(EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
		{
			return new EventStatusChildCollectionTreeNode(eventStatusDescriptor, name, childNodeType, parentNode, ToolKitSelectionService);
		}

		protected override DesignTree.EventStatusColumnTreeNode GetEventStatusColumnSubNode(ToolTreeNode parentNode, EventStatusColumn column)
		{
			// Built without the service provider, unlike the other item nodes.
			return new EventStatusColumnTreeNode(this, column, parentNode, ToolKitSelectionService, UserInteraction);
		}
	}
}
