/*
 * Builds the designer's tree of nodes that mirrors a tool document's graph of descriptors,
 * choosing a tree node class for each descriptor type. The Create methods make the root sections,
 * and AddChildNodes walks a graph node's Children and sends each one through AddChildNode.
 * AddChildNode picks a handler first by the kind of parent tree node and then by the kind of child
 * descriptor. Bar charts, round gauges, trend charts, XY charts, data series and event status
 * controls get fixed, named collection nodes under them, and later children are filed into those
 * collections by finding them by name. Every node gets the same document, selection service, user
 * interaction and, where used, service provider held by this factory.
 */
using System;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.ToolGraph;
using EventStatusControl = Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Holds no tree state of its own; each call adds nodes straight into the ChildNodes of the
    /// tree node it is given.
    /// </summary>
    public class ToolTreeFactory
    {
        /// <summary>
        /// The names of the bar chart collection nodes. AddBarChart creates the collections with
        /// these names and AddBarChartSubNode finds them by the same names, so a change here
        /// affects both at once.
        /// </summary>
        private const string BarChartBarsNodeName = "Bars";
        private const string BarChartThresholdsNodeName = "Thresholds";
        private const string BarChartReferenceLinesNodeName = "Reference Lines";
        /// <summary>
        /// Has the same text as the bar chart constant but is kept separate, so the round gauge
        /// collection can be renamed without affecting bar charts.
        /// </summary>
        private const string RoundGaugeReferenceLinesNodeName = "Reference Lines";

        /// <summary>
        /// The document and services are injected once and passed unchanged to every node built
        /// here.
        /// </summary>
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _toolKitSelectionService;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Used only by OnlineViewsTreeNode, which is the only node constructor here that takes the
        /// window.
        /// </summary>
        private readonly Window _owner;
        private readonly IServiceProvider _serviceProvider;

        public ToolTreeFactory(Window owner, ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            _toolDocument = toolDocument;
            this._toolKitSelectionService = selectionService;
            _userInteraction = userInteraction;
            this._owner = owner;
            this._serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The four root section nodes are built on demand, and each call returns a new instance.
        /// OnlineViewsTreeNode and SettingsEditorsTreeNode also receive the factory itself, so they
        /// can use it to build their own child nodes.
        /// </summary>
        public ToolPropertiesTreeNode CreateToolPropertiesTreeNode()
        {
            return new ToolPropertiesTreeNode(this._toolDocument, this._toolKitSelectionService, this._userInteraction, this._serviceProvider);
        }

        public DevicesTreeNode CreateDevicesTreeNode()
        {
            return new DevicesTreeNode(this._toolDocument, this._serviceProvider, this._toolKitSelectionService, this._userInteraction);
        }

        public OnlineViewsTreeNode CreateOnlineViewsTreeNode()
        {
            return new OnlineViewsTreeNode(this, this._toolDocument, this._toolKitSelectionService, this._userInteraction, this._serviceProvider, this._owner);
        }

        public SettingsEditorsTreeNode CreateSettingsEditorsTreeNode()
        {
            return new SettingsEditorsTreeNode(this, this._toolDocument, this._toolKitSelectionService, this._serviceProvider, this._userInteraction);
        }

        /// <summary>
        /// Adds the tree node for one graph child under parentNode. Chart, gauge and data series
        /// parents come first and send the child into a named collection. These branches do not
        /// check for duplicates. For any other parent, nothing is added if a child node already
        /// wraps the same descriptor, compared by reference. The child type tests then run in
        /// order, the first match wins, and a child that matches none of them is ignored.
        /// </summary>
        public void AddChildNode(ToolGraphTreeNode parentNode, IToolGraphNode childNode)
        {
            // The handler is chosen by the type of the parent tree node, not by the parent's
            // descriptor. The matching Add method for that chart must already have built the
            // collection nodes.
            if (parentNode is BarChartTreeNode)
            {
                // The `as` cast yields null if the parent's GraphNode is not a BarChartDescriptor.
                // That null is passed on as is to the bar node.
                AddBarChartSubNode((BarChartTreeNode)parentNode, parentNode.GraphNode as BarChartDescriptor, childNode);
                return;
            }
            if (parentNode is RoundGaugeTreeNode)
            {
                AddRoundGaugeSubNode((RoundGaugeTreeNode)parentNode, childNode);
                return;
            }
            if (parentNode is TrendChartTreeNode)
            {
                AddTrendChartSubNode((TrendChartTreeNode)parentNode, childNode);
                return;
            }
            if (parentNode is XYChartTreeNode)
            {
                AddXYChartSubNode((XYChartTreeNode)parentNode, childNode);
                return;
            }
            if (parentNode is XYChartDataSeriesTreeNode)
            {
                AddXYChartDataSeriesSubNode((XYChartDataSeriesTreeNode)parentNode, childNode);
                return;
            }
            // The duplicate check casts every existing child to ToolGraphTreeNode, so under these
            // parents all children must be of that type or the cast throws. With the check,
            // calling AddChildNodes again on a node that is already filled adds only the
            // descriptors that are new.
            if (parentNode.ChildNodes.FirstOrDefault(delegate(ToolTreeNode treeNode)
                {
                    ToolGraphTreeNode toolGraphTreeNode = (ToolGraphTreeNode)treeNode;
                    return toolGraphTreeNode.GraphNode == childNode;
                }) == null)
            {
                if (childNode is Page)
                {
                    this.AddPage(parentNode, (Page)childNode);
                    return;
                }
                if (childNode is PageFolderDescriptor)
                {
                    this.AddPagesFolder(parentNode, (PageFolderDescriptor)childNode);
                    return;
                }
                if (childNode is SwitchablePanelViewDescriptor)
                {
                    this.AddSwitchablePanelView(parentNode, (SwitchablePanelViewDescriptor)childNode);
                    return;
                }
                // A panel that arrives on its own takes its view descriptor from the parent's
                // GraphNode. It is null when the parent is not a switchable panel view.
                if (childNode is SwitchablePanel)
                {
                    this.AddSwitchablePanelSubNode(parentNode, parentNode.GraphNode as SwitchablePanelViewDescriptor, (SwitchablePanel)childNode);
                    return;
                }
                if (childNode is ParameterGroupDescriptor)
                {
                    this.AddParameterGroupDescriptor(parentNode, (ParameterGroupDescriptor)childNode);
                    return;
                }
                // The specific descriptor types are tested before the broad IControlDescriptor at
                // the end. A descriptor that matches an earlier test gets only that branch.
                if (childNode is IContainerControlDescriptor)
                {
                    this.AddContainerControl(parentNode, (IContainerControlDescriptor)childNode);
                    return;
                }
                if (childNode is OfflineEditorButtonDescriptor)
                {
                    this.AddOfflineEditorButton(parentNode, (OfflineEditorButtonDescriptor)childNode);
                    return;
                }
                if (childNode is BarChartDescriptor)
                {
                    this.AddBarChart(parentNode, (BarChartDescriptor)childNode);
                    return;
                }
                if (childNode is RoundGaugePanelDescriptor)
                {
                    this.AddRoundGauge(parentNode, (RoundGaugePanelDescriptor)childNode);
                    return;
                }
                if (childNode is TrendChartDescriptor)
                {
                    this.AddTrendChart(parentNode, (TrendChartDescriptor)childNode);
                    return;
                }
                if (childNode is XYChartViewDescriptor)
                {
                    this.AddXYChart(parentNode, (XYChartViewDescriptor)childNode);
                    return;
                }
                if (childNode is EventStatusControl.EventStatusControlDescriptor)
                {
                    this.AddEventStatus(parentNode, (EventStatusControl.EventStatusControlDescriptor)childNode);
                    return;
                }
                // This is the generic fallback for plain controls. The name and icon come from
                // GetVisualAttributes.
                if (childNode is IControlDescriptor)
                {
                    parentNode.ChildNodes.Add(new ToolGraphTreeNode(this, this.GetVisualAttributes(childNode), childNode, parentNode, this._toolKitSelectionService, this._userInteraction));
                }
            }
        }

        /// <summary>
        /// Makes one pass over the graph node's direct Children. It does not descend into
        /// grandchildren here; where that happens, it is up to the created nodes or their callers.
        /// </summary>
        public void AddChildNodes(ToolGraphTreeNode parentNode)
        {
            foreach (IToolGraphNode current in parentNode.GraphNode.Children)
            {
                this.AddChildNode(parentNode, current);
            }
        }

        /// <summary>
        /// Pages, page folders and parameter groups each become a single node with no sub-nodes
        /// built here.
        /// </summary>
        private void AddPage(ToolGraphTreeNode parentNode, Page page)
        {
            PageTreeNode child = new PageTreeNode(this, page, parentNode, this._toolKitSelectionService, this._toolDocument, this._userInteraction);
            parentNode.ChildNodes.Add(child);
        }

        private void AddPagesFolder(ToolGraphTreeNode parentNode, PageFolderDescriptor pagesFolderDescriptor)
        {
            PageFolderTreeNode child = new PageFolderTreeNode(this, pagesFolderDescriptor, parentNode, this._toolKitSelectionService, this._toolDocument, this._userInteraction);
            parentNode.ChildNodes.Add(child);
        }
        
        private void AddParameterGroupDescriptor(ToolGraphTreeNode parentNode, ParameterGroupDescriptor parameterGroupDescriptor)
        {
            ParameterGroupTreeNode child = new ParameterGroupTreeNode(this, parameterGroupDescriptor, parentNode, this._toolKitSelectionService, this._toolDocument, this._userInteraction);
            parentNode.ChildNodes.Add(child);
        }

        /// <summary>
        /// Builds the view node and all of its panels at once from Panels, rather than waiting for
        /// them to come through AddChildNode.
        /// </summary>
        private void AddSwitchablePanelView(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDesc)
        {
            SwitchablePanelViewTreeNode switchablePanelViewTreeNode = new SwitchablePanelViewTreeNode(this, switchablePanelViewDesc, parentNode, this._toolKitSelectionService, this._toolDocument, this._userInteraction);
            parentNode.ChildNodes.Add(switchablePanelViewTreeNode);
            
            foreach (SwitchablePanel switchablePanel in switchablePanelViewDesc.Panels)
            {
                this.AddSwitchablePanelSubNode(switchablePanelViewTreeNode, switchablePanelViewDesc, switchablePanel);
            }
        }

        private void AddSwitchablePanelSubNode(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel)
        {
            SwitchablePanelTreeNode switchablePanelSubNode = GetSwitchablePanelSubNode(parentNode, switchablePanelViewDescriptor, switchablePanel);
            parentNode.ChildNodes.Add(switchablePanelSubNode);
        }

        /// <summary>
        /// Every panel node receives both its own panel and the view descriptor that owns it.
        /// </summary>
        private SwitchablePanelTreeNode GetSwitchablePanelSubNode(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel)
        {
            SelectionService selectionService = (SelectionService)this._serviceProvider.GetService(typeof(SelectionService));
            return new SwitchablePanelTreeNode(this, switchablePanelViewDescriptor, switchablePanel, parentNode, this._toolKitSelectionService, this._toolDocument, this._userInteraction);
        }

        /// <summary>
        /// Builds the chart node and then its three collection nodes, Bars, Thresholds and
        /// Reference Lines. AddBarChartSubNode relies on these existing, because it finds them with
        /// First. The actual bars, thresholds and lines are not added here. They arrive later
        /// through AddChildNode when the chart node is the parent.
        /// </summary>
        private void AddBarChart(ToolGraphTreeNode parentNode, BarChartDescriptor barChartDescriptor)
        {
            BarChartTreeNode barChartTreeNode = new BarChartTreeNode(this, barChartDescriptor, parentNode, this._toolKitSelectionService, this._userInteraction);
            parentNode.ChildNodes.Add(barChartTreeNode);
            barChartTreeNode.ChildNodes.Add(GetBarChartChildCollectionSubNode(barChartDescriptor, barChartTreeNode, BarChartBarsNodeName, typeof(BarChartBarTreeNode)));
            barChartTreeNode.ChildNodes.Add(GetBarChartChildCollectionSubNode(barChartDescriptor, barChartTreeNode, BarChartThresholdsNodeName, typeof(BarChartThresholdTreeNode)));
            barChartTreeNode.ChildNodes.Add(GetBarChartChildCollectionSubNode(barChartDescriptor, barChartTreeNode, BarChartReferenceLinesNodeName, typeof(BarChartReferenceLineTreeNode)));
        }
        
        /// <summary>
        /// Files a bar, threshold or reference line into its collection. Each branch finds the
        /// collection with First, which throws InvalidOperationException if no child has that Name,
        /// so AddBarChart must run first. Any other subNode type is ignored.
        /// </summary>
        private void AddBarChartSubNode(BarChartTreeNode barChartNode, BarChartDescriptor barChartDescriptor, IToolGraphNode subNode)
        {
            Bar bar = subNode as Bar;
            if (bar != null)
            {
                // The lookup matches the Name of the collection node against the constant that was
                // given to the collection constructor in AddBarChart.
                var barChartSubTreeNode = barChartNode.ChildNodes.First(delegate(ToolTreeNode child)
                {
                    return child.Name.Equals(BarChartBarsNodeName);
                });
                // Bars also receive the chart descriptor, while thresholds and reference lines
                // below do not.
                var barTreeNode = GetBarSubNode(barChartSubTreeNode, barChartDescriptor, bar);
                barChartSubTreeNode.ChildNodes.Add(barTreeNode);
                return;
            }

            Threshold threshold = subNode as Threshold;
            if (threshold != null)
            {
                var barChartSubTreeNode = barChartNode.ChildNodes.First(delegate(ToolTreeNode child)
                {
                    return child.Name.Equals(BarChartThresholdsNodeName);
                });
                var thresholdTreeNode = GetBarChartThresholdSubNode(barChartSubTreeNode, threshold);
                barChartSubTreeNode.ChildNodes.Add(thresholdTreeNode);
                return;
            }

            ReferenceLine referenceLine = subNode as ReferenceLine;
            if (referenceLine != null)
            {
                var barChartSubTreeNode = barChartNode.ChildNodes.First(delegate(ToolTreeNode child)
                {
                    return child.Name.Equals(BarChartReferenceLinesNodeName);
                });

                var referenceLineTreeNode = GetBarChartReferenceLineSubNode(barChartSubTreeNode, referenceLine);
                barChartSubTreeNode.ChildNodes.Add(referenceLineTreeNode);
            }
        }
        
        /// <summary>
        /// The collection node is told the tree node type of the items it holds, for example
        /// typeof(BarChartBarTreeNode) for Bars. The node that uses it is not shown here.
        /// </summary>
        private BarChartChildCollectionTreeNode GetBarChartChildCollectionSubNode(BarChartDescriptor barChartDescriptor , ToolTreeNode parentNode, string name, Type childNodeType)
        {
            return new BarChartChildCollectionTreeNode(barChartDescriptor, parentNode, name, childNodeType, this._toolKitSelectionService);
        }

        private BarChartBarTreeNode GetBarSubNode(ToolTreeNode parentNode, BarChartDescriptor barChartDescriptor, Bar bar)
        {
            return new BarChartBarTreeNode(this, barChartDescriptor, bar, parentNode, this._toolKitSelectionService, _userInteraction);
        }

        private BarChartReferenceLineTreeNode GetBarChartReferenceLineSubNode(ToolTreeNode parentNode, ReferenceLine referenceLine)
        {
            return new BarChartReferenceLineTreeNode(this, referenceLine, parentNode, this._toolKitSelectionService, this._userInteraction);
        }

        private BarChartThresholdTreeNode GetBarChartThresholdSubNode(ToolTreeNode parentNode, Threshold threshold)
        {
            return new BarChartThresholdTreeNode(this, threshold, parentNode, this._toolKitSelectionService, this._userInteraction);
        }

        /// <summary>
        /// A round gauge gets a single Reference Lines collection, created empty. Its lines are
        /// added later by AddRoundGaugeSubNode.
        /// </summary>
        private void AddRoundGauge(ToolGraphTreeNode parentNode, RoundGaugePanelDescriptor roundGaugePanelDescriptor)
        {
            var roundGaugeTreeNode = new RoundGaugeTreeNode(this, roundGaugePanelDescriptor, parentNode, this._toolKitSelectionService, this._userInteraction);
            parentNode.ChildNodes.Add(roundGaugeTreeNode);

            roundGaugeTreeNode.ChildNodes.Add(GetRoundGaugeChildCollectionSubNode(roundGaugePanelDescriptor, roundGaugeTreeNode, RoundGaugeReferenceLinesNodeName, typeof(RoundGaugeReferenceLineTreeNode)));
        }

        /// <summary>
        /// The collection lookup runs before the type test. A gauge node without its Reference
        /// Lines collection throws here even for a subNode that is not a reference line and would
        /// be ignored.
        /// </summary>
        private void AddRoundGaugeSubNode(RoundGaugeTreeNode roundGaugeNode, IToolGraphNode subNode)
        {
            ToolTreeNode referenceLinesTreeNode = roundGaugeNode.ChildNodes.First(delegate(ToolTreeNode child)
                {
                    return child.Name.Equals(RoundGaugeReferenceLinesNodeName);
                });

            // the only supported child is the reference line
            if (subNode is ReferenceLine)
            {
                referenceLinesTreeNode.ChildNodes.Add(GetRoundGaugeReferenceLineSubNode(referenceLinesTreeNode, (ReferenceLine) subNode));
            }
        }

        private RoundGaugeChildCollectionTreeNode GetRoundGaugeChildCollectionSubNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        {
            return new RoundGaugeChildCollectionTreeNode(roundGaugePanelDescriptor, parentNode, name, childNodeType, this._toolKitSelectionService);
        }

        private RoundGaugeReferenceLineTreeNode GetRoundGaugeReferenceLineSubNode(ToolTreeNode parentNode, ReferenceLine referenceLine)
        {
            return new RoundGaugeReferenceLineTreeNode(this, referenceLine, parentNode, this._toolKitSelectionService, this._userInteraction);
        }

        /// <summary>
        /// The collection name "Plots" is written as a literal both here and in
        /// AddTrendChartSubNode. The two must match, or the later First lookup throws.
        /// </summary>
        private void AddTrendChart(ToolGraphTreeNode parentNode, TrendChartDescriptor trendChartDescriptor)
        {
            var trendChartTreeNode = new TrendChartTreeNode(this, trendChartDescriptor, parentNode, this._toolKitSelectionService, this._userInteraction);
            parentNode.ChildNodes.Add(trendChartTreeNode);
            trendChartTreeNode.ChildNodes.Add(GetTrendChartChildCollectionSubNode(trendChartDescriptor, trendChartTreeNode, "Plots", typeof(TrendChartPlotTreeNode)));
        }

        /// <summary>
        /// Only Plot children are filed, into the Plots collection. Other types are dropped without
        /// any error.
        /// </summary>
        private void AddTrendChartSubNode(TrendChartTreeNode trendChartNode, IToolGraphNode subNode)
        {
            Plot plot = subNode as Plot;
            if (plot != null)
            {
                var trendChartSubTreeNode = trendChartNode.ChildNodes.First(delegate(ToolTreeNode child)
                {
                    return child.Name.Equals("Plots");
                });
                trendChartSubTreeNode.ChildNodes.Add(GetTrendChartPlotSubNode(trendChartSubTreeNode, plot));
            }
        }

        private TrendChartChildCollectionTreeNode GetTrendChartChildCollectionSubNode(TrendChartDescriptor trendChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        {
            return new TrendChartChildCollectionTreeNode(trendChartDescriptor, parentNode, name, childNodeType, this._toolKitSelectionService);
        }
        
        private TrendChartPlotTreeNode GetTrendChartPlotSubNode(ToolTreeNode parentNode, Plot plot)
        {
            return new TrendChartPlotTreeNode(this, plot, parentNode, this._toolKitSelectionService, this._userInteraction);
        }

        /// <summary>
        /// As with trend charts, the literal "Data Series" has to match the lookup in
        /// AddXYChartSubNode.
        /// </summary>
        private void AddXYChart(ToolGraphTreeNode parentNode, XYChartViewDescriptor xYChartDescriptor)
        {
            var xYChartTreeNode = new XYChartTreeNode(this, xYChartDescriptor, parentNode, this._toolKitSelectionService, this._userInteraction);
            parentNode.ChildNodes.Add(xYChartTreeNode);
            xYChartTreeNode.ChildNodes.Add(GetXYChartChildCollectionSubNode(xYChartDescriptor, xYChartTreeNode, "Data Series", typeof(XYChartDataSeriesTreeNode)));
        }

        /// <summary>
        /// The data series namespace is written in full each time it is used in this file.
        /// </summary>
        private void AddXYChartSubNode(XYChartTreeNode xYChartNode, IToolGraphNode subNode)
        {
            Obtanix.ToolKit.Tool.PlottingData.DataSeries dataSeries = subNode as Obtanix.ToolKit.Tool.PlottingData.DataSeries;
            if (dataSeries != null)
            {
                var xYChartSubTreeNode = xYChartNode.ChildNodes.First(delegate(ToolTreeNode child)
                {
                    return child.Name.Equals("Data Series");
                });
                // GetXYChartDataSeriesSubNode builds the series node together with its own Data
                // Points collection. That lets AddXYChartDataSeriesSubNode find the collection
                // when points arrive later.
                xYChartSubTreeNode.ChildNodes.Add(GetXYChartDataSeriesSubNode(xYChartSubTreeNode, dataSeries));
            }
        }

        private XYChartChildCollectionTreeNode GetXYChartChildCollectionSubNode(XYChartViewDescriptor xChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        {
            return new XYChartChildCollectionTreeNode(xChartDescriptor, parentNode, name, childNodeType, this._toolKitSelectionService, this._serviceProvider);
        }
        
        /// <summary>
        /// Returns a series node that already holds an empty Data Points collection, so the series
        /// and its collection always appear together.
        /// </summary>
        private XYChartDataSeriesTreeNode GetXYChartDataSeriesSubNode(ToolTreeNode parentNode, Obtanix.ToolKit.Tool.PlottingData.DataSeries dataSeries)
        {
            var xYChartDataSeriesTreeNode = new XYChartDataSeriesTreeNode(this, dataSeries, parentNode, this._toolKitSelectionService, this._userInteraction);
            xYChartDataSeriesTreeNode.ChildNodes.Add(GetXYChartDataSeriesChildCollectionSubNode(dataSeries, xYChartDataSeriesTreeNode, "Data Points", typeof(XYChartDataPointTreeNode)));
            return xYChartDataSeriesTreeNode;
        }

        /// <summary>
        /// AddChildNode reaches this when the parent is a data series node. The subNode is cast
        /// straight to DataPoint, and the GraphNode is cast straight to DataSeries. Any other type
        /// throws InvalidCastException instead of being skipped, unlike the other sub-node
        /// handlers.
        /// </summary>
        protected void AddXYChartDataSeriesSubNode(XYChartDataSeriesTreeNode dataSeriesNode, IToolGraphNode subNode)
        {
            var dataPointsTreeNode = dataSeriesNode.ChildNodes.First(delegate(ToolTreeNode child)
            {
                return child.Name.Equals("Data Points");
            });

            // Each point node receives both its owning series and the point.
            dataPointsTreeNode.ChildNodes.Add(GetXYChartDataPointSubNode(dataPointsTreeNode, (Obtanix.ToolKit.Tool.PlottingData.DataSeries)dataSeriesNode.GraphNode, (Obtanix.ToolKit.Tool.PlottingData.DataPoint)subNode));
        }

        private XYChartDataSeriesChildCollectionTreeNode GetXYChartDataSeriesChildCollectionSubNode(Obtanix.ToolKit.Tool.PlottingData.DataSeries dataSeries, ToolTreeNode parentNode, string name, Type childNodeType)
        {
            return new XYChartDataSeriesChildCollectionTreeNode(dataSeries, parentNode, name, childNodeType, this._toolKitSelectionService);
        }
        
        /// <summary>
        /// The point node receives the series as well as the point itself.
        /// </summary>
        private XYChartDataPointTreeNode GetXYChartDataPointSubNode(ToolTreeNode parentNode, Obtanix.ToolKit.Tool.PlottingData.DataSeries dataSeries, Obtanix.ToolKit.Tool.PlottingData.DataPoint dataPoint)
        {
            return new XYChartDataPointTreeNode(this, dataSeries, dataPoint, parentNode, this._toolKitSelectionService, this._userInteraction);
        }

        /// <summary>
        /// Unlike the chart handlers, this one adds the existing columns at once. It creates the
        /// Columns collection and then files every EventStatusColumn found in Children. Children of
        /// any other type are filtered out by OfType.
        /// </summary>
        private void AddEventStatus(ToolGraphTreeNode parentNode, EventStatusControl.EventStatusControlDescriptor eventStatusDescriptor)
        {
            var eventStatusTreeNode = new EventStatusTreeNode(this, eventStatusDescriptor, parentNode, this._toolKitSelectionService, this._userInteraction);
            parentNode.ChildNodes.Add(eventStatusTreeNode);
            eventStatusTreeNode.ChildNodes.Add(GetEventStatusChildCollectionSubNode(eventStatusDescriptor, eventStatusTreeNode, "Columns", typeof(EventStatusColumnTreeNode)));

            // OfType both filters and casts, so each item reaching the loop is already an
            // EventStatusColumn.
            foreach (IToolGraphNode subNode in eventStatusDescriptor.Children.OfType<EventStatusColumn>())
            {
                AddEventStatusSubNode(eventStatusTreeNode, (EventStatusColumn)subNode);
            }
        }

        /// <summary>
        /// Finds the collection named "Columns" with First, so AddEventStatus must have created it
        /// before this method is called.
        /// </summary>
        private void AddEventStatusSubNode(EventStatusTreeNode eventStatusNode, EventStatusColumn subNode)
        {
            var columnsTreeNode = eventStatusNode.ChildNodes.First(delegate(ToolTreeNode child)
            {
                return child.Name.Equals("Columns");
            });
            columnsTreeNode.ChildNodes.Add(GetEventStatusColumnSubNode(columnsTreeNode, subNode));
        }

        private EventStatusChildCollectionTreeNode GetEventStatusChildCollectionSubNode(EventStatusControl.EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        {
            return new EventStatusChildCollectionTreeNode(eventStatusDescriptor, parentNode, name, childNodeType, this._toolKitSelectionService);
        }

        private EventStatusColumnTreeNode GetEventStatusColumnSubNode(ToolTreeNode parentNode, EventStatusColumn column)
        {
            return new EventStatusColumnTreeNode(this, column, parentNode, this._toolKitSelectionService, this._userInteraction);
        }

        /// <summary>
        /// Builds a container node whose name comes from a delegate. The node can read the current
        /// name each time instead of copying a string at creation.
        /// </summary>
        private void AddContainerControl(ToolGraphTreeNode parentNode, IContainerControlDescriptor containerDesc)
        {
            // By default the name comes from the container's own DisplayName, with no image key. A
            // null key is passed through to ContainerTreeNode as it is.
            Func<string> displayNameProvider = () => containerDesc.DisplayName;
            string imageResourceKey = null;

            if (containerDesc is BufferedEditingViewDescriptor)
            {
                // Buffered editing views show their trimmed Title instead. An empty or
                // whitespace-only title, for example "   ", trims to "" and shows "[Buffered
                // Panel]". Because the delegate runs again on each read, a later title change
                // shows up without rebuilding the node.
                displayNameProvider = () =>
                    {
                        var title = ((BufferedEditingViewDescriptor)containerDesc).Title.ToString().Trim();
                        if (!string.IsNullOrEmpty(title))
                        {
                            return title;
                        }
                        return "[Buffered Panel]";
                    };
                imageResourceKey = "BufferedEditingPanelTreeXAML";
            }

            // The `as` cast passes null if the container descriptor is not a Node.
            ContainerTreeNode child = new ContainerTreeNode(this, displayNameProvider, containerDesc as Node,  imageResourceKey, parentNode, this._toolKitSelectionService, this._userInteraction);
            parentNode.ChildNodes.Add(child);
        }

        /// <summary>
        /// The argument order differs from the other node constructors: the selection service comes
        /// before parentNode.
        /// </summary>
        private void AddOfflineEditorButton(ToolGraphTreeNode parentNode, OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            OfflineSettingsEditorButtonTreeNode child = new OfflineSettingsEditorButtonTreeNode(this, offlineEditorButtonDescriptor, this._toolKitSelectionService, parentNode, this._toolDocument, this._userInteraction);
            parentNode.ChildNodes.Add(child);
        }

        /// <summary>
        /// Builds the name and icon for a generic control node. A descriptor that does not
        /// implement IVisualAttributesProvider gets a VisualAttributes left at its defaults.
        /// </summary>
        private ToolGraphTreeNode.VisualAttributes GetVisualAttributes(IToolGraphNode descriptor)
        {
            ToolGraphTreeNode.VisualAttributes result = new ToolGraphTreeNode.VisualAttributes();

            IVisualAttributesProvider visualAttributesProvider = descriptor as IVisualAttributesProvider;
            if (visualAttributesProvider != null)
            {
                // The display name is read through a delegate each time, so renames show up. The
                // image key is copied once, so a later change to it is not reflected in the node.
                result.DisplayNameProvider = delegate { return visualAttributesProvider.DisplayName; };
                result.ImageResourceKey = visualAttributesProvider.ImageResourceKey;
            }

            return result;
        }
    }
}
