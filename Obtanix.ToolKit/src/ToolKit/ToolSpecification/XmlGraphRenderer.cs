/*
 * Turns each render callback of a tool graph walk into one XML element, with the callback's
 * arguments written as attributes, and so builds the specification document that the generator
 * validates afterwards. RenderToolDocument clears the document and creates the root, and every
 * other Render method adds an element and records it in _lastNode. BeginChildren makes that last
 * element the current parent and starts a fresh page counter, and EndChildren restores both, so
 * calls must pair and BeginChildren must follow the parent's own Render call. Sub-elements that
 * belong to a single control, such as value sources, device applications and mappings, are written
 * inside a local push and pop and never become _lastNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Writes the tool specification: one element per node of the tool graph, named by
    /// <see cref="Tags"/>, under the element of its parent. The element rendered last is the one
    /// that BeginChildren opens.
    /// </summary>
    internal class XmlGraphRenderer : XmlRenderer, IGraphRenderer
    {
        /// <summary>
        /// The element most recently rendered for a graph node, which BeginChildren turns into the
        /// parent of that node's children. Only the Add helpers, RenderToolDocument and the resets
        /// after local pushes assign it. Sub-elements are written with AddNode, which leaves this
        /// field alone, so they never become a parent by accident.
        /// </summary>
        private XmlNode _lastNode;
        /// <summary>
        /// Page counters of the enclosing levels, one for each BeginChildren still open. Numbering
        /// at a level resumes where it stopped once a nested level ends.
        /// </summary>
        private readonly Stack<int> _pageIndices = new Stack<int>();
        /// <summary>
        /// Index given to the next page or page folder at the current level. It counts up from zero
        /// within each parent, and pages and folders share it: a page, a folder and a page under
        /// one view get 0, 1 and 2.
        /// </summary>
        private int _pageIndex;

        /// <summary>
        /// The target document and schema version go to the base renderer. The document's content
        /// is cleared only when the tool root is rendered.
        /// </summary>
        public XmlGraphRenderer(XmlDocument targetDoc, int schemaVersion)
            : base(targetDoc, schemaVersion)
        {
        }

        /// <summary>
        /// Must follow the Render call of the parent node, so that _lastNode is that node's
        /// element. The parent level's page counter is saved before it is reset, so the children
        /// number their pages from zero and the parent's later siblings continue the parent level's
        /// own sequence.
        /// </summary>
        public void BeginChildren()
        {
            PushNode(_lastNode);
            _pageIndices.Push(_pageIndex);
            _pageIndex = 0;
        }

        /// <summary>
        /// Undoes BeginChildren: the parent node is popped and the enclosing level's page counter
        /// comes back. Example: a view holds pages 0 and 1, page 1 opens children and numbers its
        /// own pages 0 and 1, and after this call the next page beside page 1 gets 2. The counter
        /// stack throws InvalidOperationException when it is empty, so an unpaired call fails.
        /// </summary>
        public void EndChildren()
        {
            PopNode();
            _pageIndex = _pageIndices.Pop();
        }

        public void RenderToolDocument(LocalizedString toolName, LocalizedString version, LocalizedString description, string helpFileName, bool hideHomePage, bool showPropsOnHomePage)
        {
            // RemoveAll drops every child node left by an earlier render, so the root created next
            // is the document's only element and one renderer can render a tool again from
            // scratch.
            _doc.RemoveAll();
            var root = _doc.CreateElement(Tags.NodeTool);
            // The root is appended to the document itself rather than through AddNode, because no
            // parent exists yet.
            _doc.AppendChild(root);
            // Making the root _lastNode lets the following BeginChildren nest the views under it.
            _lastNode = root;
            AddAttribute(root, Tags.AttrToolName, toolName);
            AddAttribute(root, Tags.AttrToolVersion, version);
            AddAttribute(root, Tags.AttrToolDescription, description);
            AddAttribute(root, Tags.AttrToolHelpFileName, helpFileName);
            AddAttribute(root, Tags.AttrToolHideHomePage, hideHomePage);
            AddAttribute(root, Tags.AttrToolShowPropsOnHomePage, showPropsOnHomePage);
        }

        public void RenderPage(LocalizedString name, Guid guid, bool isShared)
        {
            // The index is written before the counter advances, so the first page under a parent
            // gets 0 and the second gets 1.
            var node = Add(Tags.NodePage, Tags.AttrPageName, name);
            AddAttribute(node, Tags.AttrPageIndex, _pageIndex++);
            AddAttribute(node, Tags.AttrIsShared, isShared);
        }

        public void RenderPageFolder(LocalizedString name, Guid guid, bool isShared)
        {
            // Folders take from the same counter as pages, so a folder rendered between two pages
            // takes the middle index and pushes the later page one place up.
            var node = Add(Tags.NodePageFolder, Tags.AttrPageName, name);
            AddAttribute(node, Tags.AttrPageIndex, _pageIndex++);
            AddAttribute(node, Tags.AttrIsShared, isShared);
        }

        public void RenderOnlineView(LocalizedString name, bool isShared, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
        {
            // Online and settings views differ only in the element name; both are written by
            // RenderView.
            RenderView(Tags.NodeOnlineView, name, isShared, toolDeviceToSidSpecificationsMaps);
        }

        public void RenderSettingsView(LocalizedString name, bool isShared, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
        {
            RenderView(Tags.NodeSettingsView, name, isShared, toolDeviceToSidSpecificationsMaps);
        }

        private void RenderView(string tag, LocalizedString name, bool isShared, ToolDeviceToSidSpecificationsMaps maps)
        {
            // Add makes the view _lastNode, so it is the element the following BeginChildren will
            // open for its pages.
            var view = Add(tag, Tags.AttrViewName, name);
            AddAttribute(view, Tags.AttrIsShared, isShared);
            // The view is pushed while its device applications are written so they nest inside it;
            // they are not graph nodes and BeginChildren never reaches them.
            PushNode(view);
            // A null map collection writes no device elements. One element is written for each
            // pair of a map and one of its specification entries, so a map with two entries yields
            // two elements that carry the same device name with different specifications.
            foreach (var map in maps ?? Enumerable.Empty<ToolDeviceToSidSpecificationsMap>())
            {
                foreach (var sidMap in map.SidDescriptionToSidDocumentMaps)
                {
                    // A null map Name or a null SidDocument passes null on to the attribute rather
                    // than throwing.
                    var device = AddNode(Tags.NodeDeviceApplication, Tags.AttrDeviceApplicationName, map.Name?.DefaultName);
                    AddAttribute(device, Tags.AttrDeviceApplicationSpecification, sidMap.Specification);
                    AddAttribute(device, Tags.AttrDeviceApplicationDescription, sidMap.SidDocument?.ApplicationDescription);
                    AddAttribute(device, Tags.AttrDeviceApplicationIdentifier, sidMap.SidDocument?.Identifier);
                }
            }
            PopNode();
            // Set back to the view after the local pop, so a following BeginChildren nests pages
            // under the view and not under a device element.
            _lastNode = view;
        }

        public void RenderParameterGroup(LocalizedString title, bool showRightSeparator, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Parameter groups carry layout and sharing from Control, a title and a separator
            // flag, but no parameter binding.
            var node = Control(Tags.NodeParameterGroup, location, size, isShared);
            AddAttribute(node, Tags.AttrParameterGroupName, title);
            AddAttribute(node, Tags.AttrParameterGroupShowRightSeparator, showRightSeparator);
        }

        public void RenderSwitchablePanelView(ToolParameterName toolParameterName, Dictionary<string, SwitchablePanel> panelMapping, string defaultPanelName, string elsePanelKey, bool updateContinuously, Priority updatePriority,
            SerializablePoint location, SerializableSize size, bool isShared)
        {
            // The panel view is bound to a parameter whose value the mappings below relate to
            // panel names; the default and else panel names are written as plain attributes.
            var node = Control(Tags.NodeSwitchablePanelView, location, size, isShared);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            AddAttribute(node, Tags.AttrSwitchablePanelDefaultPanelName, defaultPanelName);
            AddAttribute(node, Tags.AttrSwitchablePanelElsePanelName, elsePanelKey);
            PushNode(node);
            // One mapping element per dictionary entry, in the dictionary's enumeration order: the
            // key is written as the value and the panel's display name as the target. A null panel
            // writes a null name, and a null dictionary writes no mappings.
            foreach (var mapping in panelMapping ?? new Dictionary<string, SwitchablePanel>())
            {
                AddNode(Tags.NodeSwitchablePanelMapping, Tags.AttrSwitchablePanelMappingValue, mapping.Key,
                    Tags.AttrSwitchablePanelMappingPanelName, mapping.Value?.DisplayName);
            }
            PopNode();
            // Restoring _lastNode keeps the panel view, not its last mapping, as the parent for
            // whatever BeginChildren opens next.
            _lastNode = node;
        }

        public void RenderSwitchablePanel(string name)
        {
            // A panel carries only its name; because Add makes it _lastNode, its controls nest
            // under it through BeginChildren.
            Add(Tags.NodeSwitchablePanel, Tags.AttrSwitchablePanelName, name);
        }

        public void RenderCheckBox(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, bool updateContinuously, Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // ParameterControl writes layout, sharing, the parameter binding and the identifier,
            // so a checkbox adds only its reverse-logic flag.
            var node = ParameterControl(Tags.NodeCheckboxRow, toolParameterName, identifier, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrReverseLogic, reverseLogic);
        }

        public void RenderLedRow(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, SerializableColor trueColor, SerializableColor falseColor, bool updateContinuously, Priority updatePriority,
            SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Same base as the checkbox, with the reverse-logic flag plus one color for the true
            // state and one for the false state.
            var node = ParameterControl(Tags.NodeLedRow, toolParameterName, identifier, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrReverseLogic, reverseLogic);
            AddAttribute(node, Tags.AttrLedRowTrueColor, trueColor);
            AddAttribute(node, Tags.AttrLedRowFalseColor, falseColor);
        }

        public void RenderNumericView(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, bool allowFastIncrement,
            bool allowSlowIncrement, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Priority updatePriority, SerializablePoint location,
            SerializableSize size, bool isShared, uint valueWidth)
        {
            // Numeric views add formatting, units, both increment settings, read-only, tab order
            // and value width on top of the shared parameter control attributes. The increment
            // percentages are written under the text-row attribute names.
            var node = ParameterControl(Tags.NodeNumerivView, toolParameterName, identifier, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrNumberFormat, numberFormat);
            AddAttribute(node, Tags.AttrUnits, units);
            AddAttribute(node, Tags.AttrNumericViewAllowFastIncrement, allowFastIncrement);
            AddAttribute(node, Tags.AttrNumericViewAllowSlowIncrement, allowSlowIncrement);
            AddAttribute(node, Tags.AttrTextRowFastIncrementPercentage, fastIncrementPercentage);
            AddAttribute(node, Tags.AttrTextRowSlowIncrementPercentage, slowIncrementPercentage);
            AddAttribute(node, Tags.AttrReadOnly, readOnly);
            AddAttribute(node, Tags.AttrTabIndex, tabIndex);
            AddAttribute(node, Tags.AttrNumericViewValueWidth, valueWidth);
        }

        public void RenderEnumerationRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, Priority updatePriority,
            SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Enumeration rows add only units and the read-only flag to the shared parameter
            // control attributes.
            var node = ParameterControl(Tags.NodeEnumerationRow, toolParameterName, identifier, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrUnits, units);
            AddAttribute(node, Tags.AttrReadOnly, readOnly);
        }

        public void RenderStringRow(ToolParameterName toolParameterName, LocalizedString identifier, bool readOnly, bool updateContinuously, Priority updatePriority, SerializablePoint location,
            SerializableSize size, bool isShared)
        {
            // String rows add only the read-only flag.
            var node = ParameterControl(Tags.NodeStringRow, toolParameterName, identifier, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrReadOnly, readOnly);
        }

        public void RenderArray1D(ToolParameterName toolParameterName, LocalizedString Label, NumberFormat numberFormat, LocalizedString units, bool updateContinuously, Priority updatePriority,
            SerializableColor highlightColor, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // The label argument fills the identifier attribute that ParameterControl writes, next
            // to format, units and highlight color.
            var node = ParameterControl(Tags.NodeArray1D, toolParameterName, Label, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrNumberFormat, numberFormat);
            AddAttribute(node, Tags.AttrUnits, units);
            AddAttribute(node, Tags.AttrHighlightColor, highlightColor);
        }

        public void RenderLookupTable2D(ToolParameterName toolParameterName, LocalizedString indexLabel, NumberFormat indexNumberFormat, LocalizedString indexUnits, Priority updateInputParameterPriority,
            bool updateIndexContinuously, Priority updateIndexPriority, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits,
            bool updateOutputContinuously, Priority updateOutputPriority, SerializableColor highlightColor, bool isRangeIndexing, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Lookup tables use Control rather than ParameterControl: they name their parameter
            // but carry no single update-continuously flag, because index and output each get
            // their own continuous flag and priority, with a further priority for the input
            // parameter.
            var node = Control(Tags.NodeLookupTable2D, location, size, isShared);
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
            AddAttribute(node, Tags.AttrLookupTableIndexLabel, indexLabel);
            AddAttribute(node, Tags.AttrLookupTableIndexNumberFormat, indexNumberFormat);
            AddAttribute(node, Tags.AttrLookupTableIndexUnits, indexUnits);
            AddAttribute(node, Tags.AttrUpdateInputParameterPriority, updateInputParameterPriority);
            AddAttribute(node, Tags.AttrLookupTableUpdateIndexContinuously, updateIndexContinuously);
            AddAttribute(node, Tags.AttrLookupTableUpdateIndexPriority, updateIndexPriority);
            AddAttribute(node, Tags.AttrLookupTableOutputLabel, outputLabel);
            AddAttribute(node, Tags.AttrLookupTableOutputNumberFormat, outputNumberFormat);
            AddAttribute(node, Tags.AttrLookupTableOutputUnits, outputUnits);
            AddAttribute(node, Tags.AttrLookupTableUpdateOutputContinuously, updateOutputContinuously);
            AddAttribute(node, Tags.AttrLookupTableUpdateOutputPriority, updateOutputPriority);
            AddAttribute(node, Tags.AttrHighlightColor, highlightColor);
            AddAttribute(node, Tags.AttrLookupTableIsRangeIndexing, isRangeIndexing);
        }

        public void RenderLookupTable3D(ToolParameterName toolParameterName, LocalizedString horizontalIndexLabel, NumberFormat horizontalIndexNumberFormat, LocalizedString horizontalIndexUnits,
            Priority updateHorizontalInputParameterPriority, bool updateHorizontalIndexContinuously, Priority updateHorizontalIndexPriority, LocalizedString verticalIndexLabel,
            NumberFormat verticalIndexNumberFormat, LocalizedString verticalIndexUnits, Priority updateVerticalInputParameterPriority, bool updateVerticalIndexContinuously, Priority updateVerticalIndexPriority,
            LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Priority updateOutputPriority, SerializableColor highlightColor,
            bool isRangeIndexing, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // The 3D table splits the index settings into a horizontal and a vertical set with
            // their own attribute names, while its output, highlight and range-indexing attributes
            // are the same ones the 2D table writes.
            var node = Control(Tags.NodeLookupTable3D, location, size, isShared);
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
            AddAttribute(node, Tags.AttrLookupTable3DHorizontalIndexLabel, horizontalIndexLabel);
            AddAttribute(node, Tags.AttrLookupTable3DHorizontalIndexNumberFormat, horizontalIndexNumberFormat);
            AddAttribute(node, Tags.AttrLookupTable3DHorizontalIndexUnits, horizontalIndexUnits);
            AddAttribute(node, Tags.AttrLookupTable3DUpdateHorizontalInputParameterPriority, updateHorizontalInputParameterPriority);
            AddAttribute(node, Tags.AttrLookupTable3DUpdateHorizontalIndexContinuously, updateHorizontalIndexContinuously);
            AddAttribute(node, Tags.AttrLookupTable3DUpdateHorizontalIndexPriority, updateHorizontalIndexPriority);
            AddAttribute(node, Tags.AttrLookupTable3DVerticalIndexLabel, verticalIndexLabel);
            AddAttribute(node, Tags.AttrLookupTable3DVerticalIndexNumberFormat, verticalIndexNumberFormat);
            AddAttribute(node, Tags.AttrLookupTable3DVerticalIndexUnits, verticalIndexUnits);
            AddAttribute(node, Tags.AttrLookupTable3DUpdateVerticalInputParameterPriority, updateVerticalInputParameterPriority);
            AddAttribute(node, Tags.AttrLookupTable3DUpdateVerticalIndexContinuously, updateVerticalIndexContinuously);
            AddAttribute(node, Tags.AttrLookupTable3DUpdateVerticalIndexPriority, updateVerticalIndexPriority);
            AddAttribute(node, Tags.AttrLookupTableOutputLabel, outputLabel);
            AddAttribute(node, Tags.AttrLookupTableOutputNumberFormat, outputNumberFormat);
            AddAttribute(node, Tags.AttrLookupTableOutputUnits, outputUnits);
            AddAttribute(node, Tags.AttrLookupTableUpdateOutputContinuously, updateOutputContinuously);
            AddAttribute(node, Tags.AttrLookupTableUpdateOutputPriority, updateOutputPriority);
            AddAttribute(node, Tags.AttrHighlightColor, highlightColor);
            AddAttribute(node, Tags.AttrLookupTableIsRangeIndexing, isRangeIndexing);
        }

        public void RenderBarChart(LocalizedString chartTitle, SerializableColor barColor, NumberFormat numberFormat, LocalizedString gridAxisTitle, LocalizedString parameterNameAxisTitle,
            DoubleValueSourceDescriptor lowValue, DoubleValueSourceDescriptor highValue, int minorGrid, int majorGrid, ChartOrientation orientation, bool displayChartValues, SerializablePoint location,
            SerializableSize size, bool isShared, Priority updatePriority)
        {
            // The chart's scalar settings are attributes; its low and high bounds are written
            // after them as child value sources.
            var node = Control(Tags.NodeBarChart, location, size, isShared);
            AddAttribute(node, Tags.AttrBarChartTitle, chartTitle);
            AddAttribute(node, Tags.AttrBarChartBarColor, barColor);
            AddAttribute(node, Tags.AttrNumberFormat, numberFormat);
            AddAttribute(node, Tags.AttrBarChartGridAxisTitle, gridAxisTitle);
            AddAttribute(node, Tags.AttrBarChartParameterNameAxisTitle, parameterNameAxisTitle);
            AddAttribute(node, Tags.AttrBarChartMinorGrid, minorGrid);
            AddAttribute(node, Tags.AttrBarChartMajorGrid, majorGrid);
            AddAttribute(node, Tags.AttrBarChartOrientation, orientation);
            AddAttribute(node, Tags.AttrBarChartDisplayChartValues, displayChartValues);
            AddAttribute(node, Tags.AttrUpdatePriority, updatePriority);
            // Pushing the chart nests the two value sources inside it; a null bound writes no
            // element.
            PushNode(node);
            ValueSource(Tags.AttrBarChartLowValue, lowValue);
            ValueSource(Tags.AttrBarChartHighValue, highValue);
            PopNode();
            // Reset to the chart, so the bars, thresholds and reference lines opened by
            // BeginChildren nest under the chart rather than a value source.
            _lastNode = node;
        }

        public void RenderBar(ToolParameterName toolParameterName, LocalizedString label)
        {
            // A bar names a parameter and its label and goes under the current parent.
            Add(Tags.NodeBarChartBar, Tags.AttrSidParamName, toolParameterName, Tags.AttrBarChartLabel, label);
        }

        public void RenderThreshold(string value, LocalizedString label, Threshold.ThresholdLineColor lineColor, SerializableColor aboveColor, bool? updateContinuously, Priority updatePriority)
        {
            // The threshold value is written as the string it arrives as, and updateContinuously
            // is nullable here, unlike on controls; how a null is written is left to AddAttribute.
            var node = Add(Tags.NodeBarChartThreshold, Tags.AttrBarChartThresholdValue, value, Tags.AttrBarChartLabel, label);
            AddAttribute(node, Tags.AttrBarChartLineColor, lineColor);
            AddAttribute(node, Tags.AttrBarChartAboveColor, aboveColor);
            AddAttribute(node, Tags.AttrUpdateContinuously, updateContinuously);
            AddAttribute(node, Tags.AttrUpdatePriority, updatePriority);
        }

        public void RenderReferenceLine(string value, LocalizedString label, SerializableColor lineColor, bool? updateContinuously, Priority updatePriority)
        {
            // Written like a threshold but with a single line color and no above color; the label
            // reuses the bar chart label attribute.
            var node = Add(Tags.NodeReferenceLine, Tags.AttrReferenceLineValue, value, Tags.AttrBarChartLabel, label);
            AddAttribute(node, Tags.AttrReferenceLineLineColor, lineColor);
            AddAttribute(node, Tags.AttrUpdateContinuously, updateContinuously);
            AddAttribute(node, Tags.AttrUpdatePriority, updatePriority);
        }

        public void RenderTrendChart(int sampleRate, TimeSpan timeSpan, TimeSpan capacity, string dataLogFileName, int? legendHeight, SerializablePoint location,
            SerializableSize size, bool isShared, PlotLegendConfiguration plotLegendConfiguration)
        {
            // Besides layout and sharing, only sample rate, time span, capacity, data log file
            // name and legend height are written; legendHeight may be null.
            var node = Control(Tags.NodeTrendChart, location, size, isShared);
            AddAttribute(node, Tags.AttrTrendChartSampleRate, sampleRate);
            AddAttribute(node, Tags.AttrTrendChartTimeSpan, timeSpan);
            AddAttribute(node, Tags.AttrTrendChartCapacity, capacity);
            AddAttribute(node, Tags.AttrTrendChartFileName, dataLogFileName);
            AddAttribute(node, Tags.AttrTrendChartLegendHeight, legendHeight);
        }

        public void RenderPlot(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, SerializableColor color, bool autoScale, float scaleLow,
            float scaleHigh, bool showSamples, bool boldLineThickness)
        {
            // Plots carry no layout; they name a parameter and label and carry display and scale
            // settings, and scaleLow and scaleHigh are written even when autoScale is true.
            var node = Add(Tags.NodePlot, Tags.AttrSidParamName, toolParameterName, Tags.AttrPlotLabel, label);
            AddAttribute(node, Tags.AttrUnits, units);
            AddAttribute(node, Tags.AttrPlotColor, color);
            AddAttribute(node, Tags.AttrPlotAutoScale, autoScale);
            AddAttribute(node, Tags.AttrPlotScaleLow, scaleLow);
            AddAttribute(node, Tags.AttrPlotScaleHigh, scaleHigh);
            AddAttribute(node, Tags.AttrPlotShowSamples, showSamples);
            AddAttribute(node, Tags.AttrPlotBoldLineThickness, boldLineThickness);
        }

        public void RenderRoundGauge(ToolParameterName toolParameterName, LocalizedString identifier, DoubleValueSourceDescriptor minimumValue, DoubleValueSourceDescriptor maximumValue,
            float multiplier, NumberFormat numberFormat, LocalizedString units, SerializableColor needleColor, SerializableColor sweepColor, SerializablePoint location,
            SerializableSize size, bool isShared, Priority updatePriority)
        {
            // Round gauges write their parameter directly, like the lookup tables, with no
            // update-continuously flag.
            var node = Control(Tags.NodeGaugePanel, location, size, isShared);
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
            AddAttribute(node, Tags.AttrIdentifier, identifier);
            AddAttribute(node, Tags.AttrMultiplier, multiplier);
            AddAttribute(node, Tags.AttrNumberFormat, numberFormat);
            AddAttribute(node, Tags.AttrUnits, units);
            AddAttribute(node, Tags.AttrGaugePanelNeedleColor, needleColor);
            AddAttribute(node, Tags.AttrGaugePanelSweepColor, sweepColor);
            AddAttribute(node, Tags.AttrUpdatePriority, updatePriority);
            // Minimum and maximum are value sources nested inside the gauge; a null one writes no
            // element.
            PushNode(node);
            ValueSource(Tags.AttrMinValue, minimumValue);
            ValueSource(Tags.AttrMaxValue, maximumValue);
            PopNode();
            // Reset to the gauge so a following BeginChildren nests under it and not under a value
            // source.
            _lastNode = node;
        }

        public void RenderXYChart(LocalizedString title, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // XY charts carry only layout, sharing and a title; their data series and points are
            // rendered as separate elements.
            var node = Control(Tags.NodeXYChart, location, size, isShared);
            AddAttribute(node, Tags.AttrXYChartTitle, title);
        }

        public void RenderDataSeries(LocalizedString name)
        {
            Add(Tags.NodeDataSeries, Tags.AttrDataSeriesName, name);
        }

        public void RenderDataPoint(DoubleValueSourceDescriptor xValue, DoubleValueSourceDescriptor yValue)
        {
            // A data point has no attributes of its own: both coordinates are value sources
            // written as its children, and a null coordinate leaves that child out.
            var node = Add(Tags.NodeDataPoint);
            PushNode(node);
            ValueSource(Tags.AttrDataPointXValue, xValue);
            ValueSource(Tags.AttrDataPointYValue, yValue);
            PopNode();
            // Restored so the point, not a coordinate element, stays the last rendered node.
            _lastNode = node;
        }

        public void RenderFunctionButton(ToolParameterName toolParameterName, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor,
            Animation animation, float fontSize, SerializablePoint location, SerializableSize size, bool isShared, LocalizedFunctionConfirmationMessage ConfirmationMessage)
        {
            // Button writes layout, text, colors, animation name and font size; function buttons
            // add the parameter and the confirmation message.
            var node = Button(Tags.NodeFunctionButton, buttonText, buttonColor, textColor, animation, fontSize, location, size, isShared);
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
            AddAttribute(node, Tags.AttrConfMessage, ConfirmationMessage);
        }

        public void RenderToggleButton(ToolParameterName toolParameterName, bool reverseLogic, LocalizedString falseText, LocalizedString trueText, SerializableColor falseTextColor,
            SerializableColor trueTextColor, SerializableColor falseButtonColor, SerializableColor trueButtonColor, Animation falseAnimation, Animation trueAnimation,
            float fontSize, bool updateContinuously, Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Toggle buttons are built from Control and Parameter rather than Button, because
            // text, colors and animation come in false and true pairs.
            var node = Control(Tags.NodeToggleButton, location, size, isShared);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            AddAttribute(node, Tags.AttrReverseLogic, reverseLogic);
            AddAttribute(node, Tags.AttrToogleButtonFalseText, falseText);
            AddAttribute(node, Tags.AttrToogleButtonTrueText, trueText);
            AddAttribute(node, Tags.AttrToogleButtonFalseTextColor, falseTextColor);
            AddAttribute(node, Tags.AttrToogleButtonTrueTextColor, trueTextColor);
            AddAttribute(node, Tags.AttrToogleButtonFalseButtonColor, falseButtonColor);
            AddAttribute(node, Tags.AttrToogleButtonTrueButtonColor, trueButtonColor);
            // A null animation writes a null name instead of throwing.
            AddAttribute(node, Tags.AttrToogleButtonFalseAnimationName, falseAnimation?.Name);
            AddAttribute(node, Tags.AttrToogleButtonTrueAnimationName, trueAnimation?.Name);
            AddAttribute(node, Tags.AttrFontSize, fontSize);
        }

        public void RenderMomentaryButton(ToolParameterName toolParameterName, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor, Animation animation,
            float fontSize, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Momentary buttons add only the parameter to the shared button attributes.
            var node = Button(Tags.NodeMomentaryButton, buttonText, buttonColor, textColor, animation, fontSize, location, size, isShared);
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
        }

        public void RenderNavigationButton(LocalizedString buttonText, PageNavigationAction navigationAction, Dictionary<BaseView, Guid> viewToPageGuidMappings, SerializableColor buttonColor,
            SerializableColor textColor, Animation animation, float fontSize, SerializablePoint location, SerializableSize size, bool isShared)
        {
            var node = Button(Tags.NodeNavigationButton, buttonText, buttonColor, textColor, animation, fontSize, location, size, isShared);
            // The navigation action is an attribute; the per-view page targets follow as nested
            // mapping elements.
            AddAttribute(node, Tags.AttrNavigationButtonNavigationAction, navigationAction);
            PushNode(node);
            // One mapping per view in the dictionary: the page is looked up by guid in that view's
            // own pages, and the index is -1 when GetPage finds none, otherwise whatever
            // GetIndexOf reports for it. A null dictionary writes no mappings.
            foreach (var mapping in viewToPageGuidMappings ?? new Dictionary<BaseView, Guid>())
            {
                var page = mapping.Key.Pages.GetPage(mapping.Value);
                AddNode(Tags.NodeNavigationButtonPageMapping, Tags.AttrNavigationButtonPageMappingViewName, mapping.Key.Name,
                    Tags.AttrNavigationButtonPageIndex, page == null ? -1 : mapping.Key.Pages.GetIndexOf(page));
            }
            PopNode();
            // Reset to the button so the mappings never become the parent for later children.
            _lastNode = node;
        }

        public void RenderOfflineEditorButton(LocalizedString buttonText, DeviceName deviceName, SerializableColor buttonColor, SerializableColor textColor, Animation animation,
            float fontSize, SerializablePoint location, SerializableSize size, bool isShared, LocalizedString editorTitle)
        {
            var node = Button(Tags.NodeOfflineEditorButton, buttonText, buttonColor, textColor, animation, fontSize, location, size, isShared);
            // The device is written by its default name only; a null device name writes null.
            AddAttribute(node, Tags.AttrDeviceApplicationName, deviceName?.DefaultName);
            AddAttribute(node, Tags.AttrOfflineEditorButtonEditorTitle, editorTitle);
        }

        public void RenderRunButton(string command, string commandArguments, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor, Animation animation,
            float fontSize, SerializablePoint location, SerializableSize size, bool isShared)
        {
            var node = Button(Tags.NodeRunButton, buttonText, buttonColor, textColor, animation, fontSize, location, size, isShared);
            // The command and its arguments are written as the strings given.
            AddAttribute(node, Tags.AttrRunButtonCommand, command);
            AddAttribute(node, Tags.AttrRunButtonCommandArguments, commandArguments);
        }

        public void RenderSwitchableImage(ToolParameterName toolParameterName, Dictionary<string, Animation> animations, Animation elseAnimation, bool updateContinuously,
            Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared, bool stretchToFit, double rotationAngle, FlipOrientation flip)
        {
            // Image writes layout, stretch, rotation and flip; the bound parameter's values select
            // an animation through the mappings below, and the else animation name is written
            // beside them.
            var node = Image(Tags.NodeToolKitImagePanel, location, size, isShared, stretchToFit, rotationAngle, flip);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            AddAttribute(node, Tags.AttrToolKitImagePanelElseAnimationName, elseAnimation?.Name);
            PushNode(node);
            // One mapping per dictionary entry: the key is written as the value and the
            // animation's name as the target. A null animation writes a null name, and a null
            // dictionary writes no mappings.
            foreach (var mapping in animations ?? new Dictionary<string, Animation>())
            {
                AddNode(Tags.NodeToolKitImagePanelImageMapping, Tags.AttrToolKitImagePanelAnimationValue, mapping.Key,
                    Tags.AttrToolKitImagePanelAnimationName, mapping.Value?.Name);
            }
            PopNode();
            // Reset to the image panel so the mappings never become the parent for later children.
            _lastNode = node;
        }

        public void RenderStaticImage(Animation animation, SerializablePoint location, SerializableSize size, bool isShared, bool stretchToFit, double rotationAngle, FlipOrientation flip)
        {
            var node = Image(Tags.NodeStaticImage, location, size, isShared, stretchToFit, rotationAngle, flip);
            // The static image's animation is written under the same attribute name buttons use
            // for theirs.
            AddAttribute(node, Tags.AttrButtonAnimationName, animation?.Name);
        }

        public void RenderToolLabel(LocalizedString text, double rotationAngle, ToolLabelDescriptor.StringTrimming textTrimming, ToolLabelDescriptor.StringFormats textFormat,
            SerializableContentAlignment textAlign, SerializableFont font, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Labels use plain Control, so they have no parameter binding; rotation, trimming,
            // format and alignment are written from the arguments.
            var node = Control(Tags.NodeToolLabel, location, size, isShared);
            AddAttribute(node, Tags.AttrToolLabelText, text);
            AddAttribute(node, Tags.AttrToolLabelRotationAngle, rotationAngle);
            AddAttribute(node, Tags.AttrToolLabelTextTrimming, textTrimming);
            AddAttribute(node, Tags.AttrToolLabelTextFormat, textFormat);
            AddAttribute(node, Tags.AttrToolLabelTextAlign, textAlign);
            // With a null font, both size and style are written as null.
            AddAttribute(node, Tags.AttrFontSize, font?.FontSize);
            // The style lists the set flags in fixed order Bold, Italic, Underline, Strikeout,
            // joined by commas: a bold underlined font gives "Bold,Underline", and a font with no
            // flag set gives an empty string. Strikethrough is written under the name "Strikeout".
            AddAttribute(node, Tags.AttrFontStyle, font == null ? null : string.Join(",", new[] { font.Bold ? "Bold" : null, font.Italic ? "Italic" : null,
                font.Underline ? "Underline" : null, font.Strikethrough ? "Strikeout" : null }.Where(style => style != null)));
        }

        public void RenderEventStatus(ToolParameterName toolParameterName, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // The event status control names its parameter directly, without update settings.
            var node = Control(Tags.NodeEventStatusControl, location, size, isShared);
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
        }

        public void RenderEventStatusColumn(string name, LocalizedString headerText, int width, bool visible)
        {
            // Columns carry a name, header text, width and visibility, with no layout.
            var node = Add(Tags.NodeEventStatusColumn, Tags.AttrEventStatusColumnName, name, Tags.AttrEventStatusColumnHeaderText, headerText);
            AddAttribute(node, Tags.AttrEventStatusColumnWidth, width);
            AddAttribute(node, Tags.AttrEventStatusColumnVisible, visible);
        }

        public void RenderLogicManager(ToolParameterName toolParameterName, LocalizedString title, LocalizedString delayOffText, LocalizedString delayOffUnits, LocalizedString delayOnText,
            LocalizedString delayOnUnits, bool showRightSeparator, bool updateContinuously, Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Logic managers bind a parameter with its update settings and write title, delay
            // texts, units and separator flag.
            var node = Control(Tags.NodeLogicManager, location, size, isShared);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            AddAttribute(node, Tags.AttrLogicManagerTitle, title);
            AddAttribute(node, Tags.AttrLogicManagerDelayOffText, delayOffText);
            AddAttribute(node, Tags.AttrLogicManagerDelayOffUnits, delayOffUnits);
            AddAttribute(node, Tags.AttrLogicManagerDelayOnText, delayOnText);
            AddAttribute(node, Tags.AttrLogicManagerDelayOnUnits, delayOnUnits);
            AddAttribute(node, Tags.AttrLogicManagerShowRightSeparator, showRightSeparator);
        }

        public void RenderToolPropertiesPanel(SerializablePoint location, SerializableSize size, bool isShared)
        {
            // The tool properties panel writes layout and sharing only.
            Control(Tags.NodeToolPropertiesPanel, location, size, isShared);
        }

        public void RenderPagesVisibilityConfiguration(ToolParameterName toolParameterName, bool updateContinuously, Priority updatePriority,
            Dictionary<Guid, PageContainerVisibilityMap> pageVisibilityMaps, Func<Guid, LocalizedString> getPageName)
        {
            // Uses Add rather than Control, so the configuration has no layout; it binds the
            // parameter the visibility maps depend on.
            var node = Add(Tags.NodePageVisConfiguration);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            PushNode(node);
            // One page element per guid, named by calling getPageName once for each entry. A null
            // dictionary writes no pages, while an entry with a null map throws when its ValueMap
            // is read.
            foreach (var mapping in pageVisibilityMaps ?? new Dictionary<Guid, PageContainerVisibilityMap>())
            {
                var page = AddNode(Tags.NodePage, Tags.AttrPageName, getPageName(mapping.Key));
                // The second push pairs with the PopNode after the inner loop, so the next page
                // lands under the configuration again and not inside the page before it.
                PushNode(page);
                foreach (var valueVisibility in mapping.Value.ValueMap)
                {
                    // Each entry relates one parameter value to a visibility setting for that
                    // page.
                    AddNode(Tags.ValueVisibilityMap, Tags.VisibilityParameterValue, valueVisibility.Key, Tags.Visibility, valueVisibility.Value);
                }
                PopNode();
            }
            PopNode();
            // Reset to the configuration so neither a page nor a visibility entry becomes the
            // parent for the next BeginChildren.
            _lastNode = node;
        }

        public void RenderBufferedEditingPanel(LocalizedString title, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // The buffered editing panel carries layout, sharing and a title.
            var node = Control(Tags.NodeBufferedEditingPanel, location, size, isShared);
            AddAttribute(node, Tags.BufferedEditingPanelTitle, title);
        }

        public void RenderDateTimeView(ToolParameterName toolParameterName, LocalizedString identifier, string dateFormat, string timeFormat, ToolControlViewModelBase.IdentifierPosition identifierPosition,
            bool readOnly, bool updateContinuously, Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Date-time views add both format strings, where the identifier sits and the read-only
            // flag.
            var node = ParameterControl(Tags.NodeDateTimeView, toolParameterName, identifier, updateContinuously, updatePriority, location, size, isShared);
            AddAttribute(node, Tags.AttrDateFormat, dateFormat);
            AddAttribute(node, Tags.AttrTimeFormat, timeFormat);
            AddAttribute(node, Tags.AttrIdentifierPosition, identifierPosition);
            AddAttribute(node, Tags.AttrReadOnly, readOnly);
        }

        public void RenderHelpButton(bool showBorder, SerializablePoint location, SerializableSize size, bool isShared)
        {
            // Help buttons add only the border flag to layout and sharing.
            var node = Control(Tags.NodeHelpButton, location, size, isShared);
            AddAttribute(node, Tags.AttrShowBorder, showBorder);
        }

        public void RenderHelpInformationDescriptor(HelpInformationDescriptor helpInformationDescriptor)
        {
            var node = Add(Tags.NodeHelpInformationDescriptor);
            // HelpInformation reads the descriptor's properties directly, so the descriptor must
            // not be null.
            HelpInformation(node, helpInformationDescriptor);
        }

        public void RenderSidHelpInformationDescriptor(SidHelpInformationDescriptor helpInformationDescriptor)
        {
            var node = Add(Tags.NodeSidHelpInformationDescriptor);
            // Writes the shared help attributes first, then the parameter and the flag for using
            // the parameter's description.
            HelpInformation(node, helpInformationDescriptor);
            AddAttribute(node, Tags.AttrSidParamName, helpInformationDescriptor.ToolParameterName);
            AddAttribute(node, Tags.AttrUseSidDescription, helpInformationDescriptor.UseSidDescription);
        }

        public void RenderEventHelpInformationDescriptor(EventHelpInformationDescriptor helpInformationDescriptor)
        {
            var node = Add(Tags.NodeEventHelpInformationDescriptor);
            // Event help adds the event id to the shared help attributes.
            HelpInformation(node, helpInformationDescriptor);
            AddAttribute(node, Tags.AttrEventId, helpInformationDescriptor.EventId);
        }

        public void RenderDataGrid(SerializablePoint location, SerializableSize size, bool isShared, Priority updatePriority, DataGridColumnsConfiguration columnsConfiguration)
        {
            // Data grids carry layout, sharing and an update priority; their rows are separate Row
            // elements.
            var node = Control(Tags.NodeDataGrid, location, size, isShared);
            AddAttribute(node, Tags.AttrUpdatePriority, updatePriority);
        }

        public void RenderDataGridNumericRow(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, bool allowFastIncrement,
            bool allowSlowIncrement, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, bool updateContinuously, Priority updatePriority,
            LocalizedString groupName, LocalizedString description, bool isShared)
        {
            // Row writes binding, identifier, units, read-only, group, description and sharing but
            // no layout; numeric rows add the same format and increment attributes as the numeric
            // view.
            var node = Row(Tags.NodeDataGridNumericRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
            AddAttribute(node, Tags.AttrNumberFormat, numberFormat);
            AddAttribute(node, Tags.AttrNumericViewAllowFastIncrement, allowFastIncrement);
            AddAttribute(node, Tags.AttrNumericViewAllowSlowIncrement, allowSlowIncrement);
            AddAttribute(node, Tags.AttrTextRowFastIncrementPercentage, fastIncrementPercentage);
            AddAttribute(node, Tags.AttrTextRowSlowIncrementPercentage, slowIncrementPercentage);
        }

        public void RenderDataGridStringRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, Priority updatePriority,
            LocalizedString groupName, LocalizedString description, bool isShared)
        {
            Row(Tags.NodeDataGridStringRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
        }

        public void RenderDataGridDateTimeRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously,
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared, string dateFormat, string timeFormat)
        {
            // Date-time rows add both format strings to the shared row attributes.
            var node = Row(Tags.NodeDataGridDateTimeRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
            AddAttribute(node, Tags.AttrDateFormat, dateFormat);
            AddAttribute(node, Tags.AttrTimeFormat, timeFormat);
        }

        public void RenderDataGridTimespanRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously,
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared)
        {
            Row(Tags.NodeDataGridDateTimeRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
        }

        public void RenderDataGridArrayRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously,
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared, NumberFormat numberFormat)
        {
            // Array rows add only the number format.
            var node = Row(Tags.NodeDataGridArrayRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
            AddAttribute(node, Tags.AttrNumberFormat, numberFormat);
        }

        public void RenderDataGridEnumerationRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously,
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared)
        {
            Row(Tags.NodeDataGridEnumerationRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
        }

        public void RenderDataGridFunctionButtonRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously,
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared, LocalizedFunctionConfirmationMessage confirmationMessage)
        {
            var node = Row(Tags.NodeDataGridFunctionButtonRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
            // Function button rows add the confirmation message, like the function button control.
            AddAttribute(node, Tags.AttrConfMessage, confirmationMessage);
        }

        public void RenderDataGridMomentaryButtonRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously,
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared)
        {
            Row(Tags.NodeDataGridMomentaryButtonRow, toolParameterName, identifier, units, readOnly, updateContinuously, updatePriority, groupName, description, isShared);
        }

        public void RenderUnsupportedControl(Node control)
        {
            // Records only the runtime type's short name, without namespace: a node of class
            // A.B.Gizmo writes "Gizmo", so a node with no dedicated method still leaves an
            // element.
            Add(Tags.NodeUnsupportedControl, Tags.AttrUnsupportedControlType, control.GetType().Name);
        }

        #region Helpers

        /// <summary>
        /// Unlike AddNode, each Add overload records the new element in _lastNode, which marks it
        /// as a graph node that BeginChildren may open.
        /// </summary>
        private XmlNode Add(string tag)
        {
            _lastNode = AddNode(tag);
            return _lastNode;
        }

        /// <summary>
        /// One-attribute form: creates the element with that attribute and makes it _lastNode.
        /// </summary>
        private XmlNode Add(string tag, string attrName, object attrValue)
        {
            _lastNode = AddNode(tag, attrName, attrValue);
            return _lastNode;
        }

        /// <summary>
        /// Two-attribute form of the same helper.
        /// </summary>
        private XmlNode Add(string tag, string attrName, object attrValue, string attrName2, object attrValue2)
        {
            _lastNode = AddNode(tag, attrName, attrValue, attrName2, attrValue2);
            return _lastNode;
        }

        /// <summary>
        /// Shared start for positioned controls: the element becomes _lastNode and gets location,
        /// size and sharing, in that order.
        /// </summary>
        private XmlNode Control(string tag, SerializablePoint location, SerializableSize size, bool isShared)
        {
            var node = Add(tag);
            AddAttribute(node, Tags.AttrLocation, location);
            AddAttribute(node, Tags.AttrSize, size);
            AddAttribute(node, Tags.AttrIsShared, isShared);
            return node;
        }

        /// <summary>
        /// Writes the parameter binding onto an existing element and creates nothing, so callers
        /// choose the element kind first.
        /// </summary>
        private void Parameter(XmlNode node, ToolParameterName toolParameterName, bool updateContinuously, Priority updatePriority)
        {
            AddAttribute(node, Tags.AttrSidParamName, toolParameterName);
            AddAttribute(node, Tags.AttrUpdateContinuously, updateContinuously);
            AddAttribute(node, Tags.AttrUpdatePriority, updatePriority);
        }

        /// <summary>
        /// Positioned control with a binding and an identifier: layout first, then parameter,
        /// update flag, priority and identifier.
        /// </summary>
        private XmlNode ParameterControl(string tag, ToolParameterName toolParameterName, LocalizedString identifier, bool updateContinuously, Priority updatePriority,
            SerializablePoint location, SerializableSize size, bool isShared)
        {
            var node = Control(tag, location, size, isShared);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            AddAttribute(node, Tags.AttrIdentifier, identifier);
            return node;
        }

        /// <summary>
        /// Positioned control with the attributes every button kind shares; a null animation writes
        /// a null name.
        /// </summary>
        private XmlNode Button(string tag, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor, Animation animation, float fontSize,
            SerializablePoint location, SerializableSize size, bool isShared)
        {
            var node = Control(tag, location, size, isShared);
            AddAttribute(node, Tags.AttrButtonText, buttonText);
            AddAttribute(node, Tags.AttrButtonColor, buttonColor);
            AddAttribute(node, Tags.AttrButtonTextColor, textColor);
            AddAttribute(node, Tags.AttrButtonAnimationName, animation?.Name);
            AddAttribute(node, Tags.AttrFontSize, fontSize);
            return node;
        }

        /// <summary>
        /// Positioned control with stretch, rotation and flip shared by both image kinds.
        /// </summary>
        private XmlNode Image(string tag, SerializablePoint location, SerializableSize size, bool isShared, bool stretchToFit, double rotationAngle, FlipOrientation flip)
        {
            var node = Control(tag, location, size, isShared);
            AddAttribute(node, Tags.AttrToolKitImageStretchToFit, stretchToFit);
            AddAttribute(node, Tags.AttrToolKitImageRotationAngle, rotationAngle);
            AddAttribute(node, Tags.AttrToolKitImageFlip, flip);
            return node;
        }

        /// <summary>
        /// Data grid rows use Add without layout but, like controls, still record sharing; the
        /// element becomes _lastNode.
        /// </summary>
        private XmlNode Row(string tag, ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, Priority updatePriority,
            LocalizedString groupName, LocalizedString description, bool isShared)
        {
            var node = Add(tag);
            Parameter(node, toolParameterName, updateContinuously, updatePriority);
            AddAttribute(node, Tags.AttrIdentifier, identifier);
            AddAttribute(node, Tags.AttrUnits, units);
            AddAttribute(node, Tags.AttrReadOnly, readOnly);
            AddAttribute(node, Tags.AttrDataGridGroupName, groupName);
            AddAttribute(node, Tags.AttrDescription, description);
            AddAttribute(node, Tags.AttrIsShared, isShared);
            return node;
        }

        /// <summary>
        /// A value source is written as a child element named for the value it gives: a constant
        /// or the parameter it reads.
        /// </summary>
        private void ValueSource(string name, DoubleValueSourceDescriptor valueSource)
        {
            // A missing source writes no element at all, so the bound it stands for is absent from
            // the specification.
            if (valueSource == null)
            {
                return;
            }
            // The name attribute records which value this element gives, such as a low or high
            // bound, next to the source kind.
            var node = AddNode(Tags.NodeDoubleValueSource, Tags.AttrDoubleValueSourceParameterName, name, Tags.AttrValueSource, valueSource.Source);
            // A parameter source writes the parameter's name; any other source kind writes the
            // constant value instead.
            if (valueSource.Source == Tool.ValueSource.Parameter)
            {
                AddAttribute(node, Tags.AttrSidParamName, valueSource.ToolParameterName);
            }
            else
            {
                AddAttribute(node, Tags.AttrConstantValueSource, valueSource.ConstantValue);
            }
        }

        /// <summary>
        /// Description, link and link type are shared by all three help descriptor kinds; a null
        /// descriptor throws here.
        /// </summary>
        private void HelpInformation(XmlNode node, HelpInformationDescriptor helpInformationDescriptor)
        {
            AddAttribute(node, Tags.AttrHelpText, helpInformationDescriptor.Description);
            AddAttribute(node, Tags.AttrHelpLink, helpInformationDescriptor.HelpLink);
            AddAttribute(node, Tags.AttrHelpLinkType, helpInformationDescriptor.LinkType);
        }

        #endregion
    }
}
