/*
 * Holds string constants for named nodes (the Node prefix) and their attributes (the Attr prefix),
 * roughly grouped by the control each belongs to. Many attribute constants share one string, such
 * as "Name", "Value" or "Title", so a string alone does not say which control it belongs to; the
 * node it sits under does. A few constants have neither prefix. Because every member is const, its
 * string is compiled into each place that refers to it, so editing a value changes the text at
 * every use in the assembly at once.
 */
namespace Obtanix.ToolKit.ToolSpecification
{
    internal static class Tags
    {
        /// <summary>
        /// The string is "ServiceTool", not "Tool", so data for this node is found by searching for
        /// "ServiceTool".
        /// </summary>
        public const string NodeTool = "ServiceTool";

        public const string NodeOnlineView = "OnlineView";

        public const string NodeSettingsView = "SettingsView";

        public const string NodePage = "Page";

        public const string NodePageFolder = "PageFolder";

        public const string NodeTextRow = "TextRow";

        /// <summary>
        /// Every use gets the string "NumericView"; search by that string, not by the constant
        /// name, when tracing data.
        /// </summary>
        public const string NodeNumerivView = "NumericView";

        /// <summary>
        /// A different string from DataGridEnumerationRow below, so a standalone enumeration row
        /// and a grid enumeration row are never confused.
        /// </summary>
        public const string NodeEnumerationRow = "EnumerationRow";

        public const string NodeSwitchablePanelView = "SwitchablePanelView";

        public const string NodeCheckboxRow = "CheckBoxRow";

        public const string NodeLedRow = "LedRow";

        public const string NodeLookupTable2D = "LookupTable2D";

        public const string NodeTrendChart = "TrendChart";

        public const string NodeDataGrid = "DataGrid";

        /// <summary>
        /// Each DataGrid row kind from here to the momentary button row has its own
        /// "DataGrid"-prefixed string, separate from standalone rows such as "TextRow" and
        /// "StringRow".
        /// </summary>
        public const string NodeDataGridNumericRow = "DataGridNumericRow";

        public const string NodeDataGridStringRow = "DataGridStringRow";

        public const string NodeDataGridDateTimeRow = "DataGridDateTimeRow";

        public const string NodeDataGridArrayRow = "DataGridArrayRow";

        public const string NodeDataGridEnumerationRow = "DataGridEnumerationRow";

        public const string NodeDataGridFunctionButtonRow = "DataGridFunctionButtonRow";

        public const string NodeDataGridMomentaryButtonRow = "DataGridMomentaryButtonRow";

        public const string NodeBarChart = "BarChart";

        public const string NodeParameterGroup = "ParameterGroup";

        public const string NodeToolLabel = "ToolLabel";

        public const string NodeStaticImage = "StaticImage";

        public const string NodeFunctionButton = "FunctionButton";

        public const string NodeToggleButton = "ToggleButton";

        public const string NodeMomentaryButton = "MomentaryButton";

        public const string NodeNavigationButton = "NavigationButton";

        public const string NodeOfflineEditorButton = "OfflineEditorButton";

        public const string NodeRunButton = "RunButton";

        public const string NodeToolPropertiesPanel = "ToolPropertiesPanel";

        public const string NodeEventStatusControl = "EventStatusControl";

        public const string NodeLogicManager = "LogicManager";

        /// <summary>
        /// The string is "ImagePanel"; the ToolKit part of the constant name is not part of the
        /// value.
        /// </summary>
        public const string NodeToolKitImagePanel = "ImagePanel";

        /// <summary>
        /// The string is "RoundGauge", although the constant name says GaugePanel.
        /// </summary>
        public const string NodeGaugePanel = "RoundGauge";

        public const string NodePlot = "Plot";

        /// <summary>
        /// Differs from NodeSwitchablePanelView only by the missing "View" suffix, so the two are
        /// separate nodes and cannot be swapped.
        /// </summary>
        public const string NodeSwitchablePanel = "SwitchablePanel";

        public const string NodeLookupTable3D = "LookupTable3D";

        public const string NodeArray1D = "Array1D";

        public const string NodeStringRow = "StringRow";

        public const string NodeDeviceApplication = "DeviceApplication";

        /// <summary>
        /// The abbreviated constant name stands for the full string "PageVisibilityConfiguration".
        /// </summary>
        public const string NodePageVisConfiguration = "PageVisibilityConfiguration";

        public const string NodeXYChart = "XYChart";

        /// <summary>
        /// The string is "DataSerie" exactly, without a final "s"; a node written as "DataSeries"
        /// would not equal this value.
        /// </summary>
        public const string NodeDataSeries = "DataSerie";

        public const string NodeDataPoint = "DataPoint";

        public const string NodeDateTimeView = "DateTimeView";

        public const string NodeHelpButton = "HelpButton";

        public const string NodeHelpInformationDescriptor = "HelpInformationDescriptor";

        /// <summary>
        /// This and the event variant below are separate strings from the plain
        /// HelpInformationDescriptor node, so each kind of descriptor stays distinct.
        /// </summary>
        public const string NodeSidHelpInformationDescriptor = "SidHelpInformationDescriptor";

        public const string NodeEventHelpInformationDescriptor = "EventHelpInformationDescriptor";

        /// <summary>
        /// Pairs with AttrUnsupportedControlType ("Type") further down.
        /// </summary>
        public const string NodeUnsupportedControl = "UnsupportedControl";

        /// <summary>
        /// One of ten constants whose string is "Name": tool, view, page, device application,
        /// switchable panel, data series, parameter group, function, event status column and double
        /// value source parameter. The meaning of "Name" depends on the node it is read from.
        /// </summary>
        public const string AttrToolName = "Name";

        public const string AttrToolVersion = "Version";

        /// <summary>
        /// Shares the string "Description" with AttrDescription and
        /// AttrDeviceApplicationDescription.
        /// </summary>
        public const string AttrToolDescription = "Description";

        public const string AttrToolHelpFileName = "HelpFileName";

        public const string AttrToolHideHomePage = "HideHomePage";

        /// <summary>
        /// The string spells out "ShowPropertiesOnHomePage", although the constant name is
        /// abbreviated.
        /// </summary>
        public const string AttrToolShowPropsOnHomePage = "ShowPropertiesOnHomePage";

        public const string AttrViewName = "Name";

        public const string AttrPageName = "Name";

        /// <summary>
        /// The string is "Index". AttrNavigationButtonPageIndex uses "PageIndex", so the two are
        /// different attributes.
        /// </summary>
        public const string AttrPageIndex = "Index";

        public const string AttrSidParamName = "SidParamName";

        /// <summary>
        /// Shares the string "Specification" with AttrDeviceApplicationSpecification.
        /// </summary>
        public const string AttrSpecification = "Specification";

        /// <summary>
        /// Shares the string "Identifier" with AttrDeviceApplicationIdentifier.
        /// </summary>
        public const string AttrIdentifier = "Identifier";

        public const string AttrDescription = "Description";

        /// <summary>
        /// These general update flags sit next to separate index and output variants for lookup
        /// tables, and separate horizontal and vertical variants for the 3D table. Each variant has
        /// its own string.
        /// </summary>
        public const string AttrUpdateContinuously = "UpdateContinuously";

        public const string AttrUpdatePriority = "UpdatePriority";

        public const string AttrLocation = "Location";

        public const string AttrSize = "Size";

        public const string AttrReadOnly = "ReadOnly";

        public const string AttrIsShared = "IsShared";

        public const string AttrTabIndex = "TabIndex";

        public const string AttrFontSize = "FontSize";

        public const string AttrFontStyle = "FontStyle";

        public const string AttrHighlightColor = "HighlightColor";

        public const string AttrNumberFormat = "NumberFormat";

        public const string AttrUnits = "Units";

        public const string AttrMinValue = "MinValue";

        public const string AttrMaxValue = "MaxValue";

        public const string AttrMultiplier = "Multiplier";

        public const string AttrReverseLogic = "ReverseLogic";

        public const string AttrDeviceApplicationName = "Name";

        /// <summary>
        /// Same string as AttrSpecification.
        /// </summary>
        public const string AttrDeviceApplicationSpecification = "Specification";

        /// <summary>
        /// Equal to AttrDescription ("Description"), as a device application stores its
        /// application description under the shared attribute name.
        /// </summary>
        public const string AttrDeviceApplicationDescription = "Description";

        /// <summary>
        /// Same string as AttrIdentifier.
        /// </summary>
        public const string AttrDeviceApplicationIdentifier = "Identifier";

        public const string AttrLedRowTrueColor = "TrueColor";

        public const string AttrLedRowFalseColor = "FalseColor";

        public const string AttrEnumerationRowControlType = "ControlType";

        public const string AttrTextRowShowUpDownButtons = "ShowUpDownButtons";

        public const string AttrTextRowFastIncrementPercentage = "FastIncrementPercentage";

        public const string AttrTextRowSlowIncrementPercentage = "SlowIncrementPercentage";

        public const string AttrNumericViewAllowFastIncrement = "AllowFastIncrement";

        public const string AttrNumericViewAllowSlowIncrement = "AllowSlowIncrement";

        public const string AttrNumericViewValueWidth = "ValueWidth";

        /// <summary>
        /// The default panel name and the else panel name are two separate attributes. The
        /// PanelMapping node below pairs a "ParamValue" with a "PanelName".
        /// </summary>
        public const string AttrSwitchablePanelDefaultPanelName = "DefaultPanelName";

        public const string AttrSwitchablePanelElsePanelName = "ElsePanelName";

        public const string AttrSwitchablePanelName = "Name";

        public const string NodeSwitchablePanelMapping = "PanelMapping";

        /// <summary>
        /// The string is "ParamValue", not "Value". AttrToolKitImagePanelAnimationValue has the
        /// same string.
        /// </summary>
        public const string AttrSwitchablePanelMappingValue = "ParamValue";

        public const string AttrSwitchablePanelMappingPanelName = "PanelName";

        public const string AttrXYChartTitle = "Title";

        public const string AttrDataSeriesName = "Name";

        /// <summary>
        /// The X and Y constants hold "HorizontalValue" and "VerticalValue", not X or Y.
        /// </summary>
        public const string AttrDataPointXValue = "HorizontalValue";

        public const string AttrDataPointYValue = "VerticalValue";

        public const string AttrLookupTableIsRangeIndexing = "IsRangeIndexing";

        public const string AttrLookupTableIndexLabel = "IndexLabel";

        public const string AttrLookupTableIndexNumberFormat = "IndexNumberFormat";

        public const string AttrLookupTableIndexUnits = "IndexUnits";

        /// <summary>
        /// Has no LookupTable prefix. The 3D table has its own horizontal and vertical versions of
        /// this priority.
        /// </summary>
        public const string AttrUpdateInputParameterPriority = "UpdateInputParameterPriority";

        public const string AttrLookupTableUpdateIndexContinuously = "UpdateIndexContinuously";

        public const string AttrLookupTableUpdateIndexPriority = "UpdateIndexPriority";

        public const string AttrLookupTableOutputLabel = "OutputLabel";

        public const string AttrLookupTableOutputNumberFormat = "OutputNumberFormat";

        public const string AttrLookupTableOutputUnits = "OutputUnits";

        public const string AttrLookupTableUpdateOutputContinuously = "UpdateOutputContinuously";

        public const string AttrLookupTableUpdateOutputPriority = "UpdateOutputPriority";

        public const string AttrLookupTable3DHorizontalIndexLabel = "HorizontalIndexLabel";

        public const string AttrLookupTable3DHorizontalIndexNumberFormat = "HorizontalIndexNumberFormat";

        public const string AttrLookupTable3DHorizontalIndexUnits = "HorizontalIndexUnits";

        public const string AttrLookupTable3DUpdateHorizontalInputParameterPriority = "UpdateHorizontalInputParameterPriority";

        public const string AttrLookupTable3DUpdateHorizontalIndexContinuously = "UpdateHorizontalIndexContinuously";

        public const string AttrLookupTable3DUpdateHorizontalIndexPriority = "UpdateHorizontalIndexPriority";

        public const string AttrLookupTable3DVerticalIndexLabel = "VerticalIndexLabel";

        public const string AttrLookupTable3DVerticalIndexNumberFormat = "VerticalIndexNumberFormat";

        public const string AttrLookupTable3DVerticalIndexUnits = "VerticalIndexUnits";

        public const string AttrLookupTable3DUpdateVerticalInputParameterPriority = "UpdateVerticalInputParameterPriority";

        public const string AttrLookupTable3DUpdateVerticalIndexContinuously = "UpdateVerticalIndexContinuously";

        public const string AttrLookupTable3DUpdateVerticalIndexPriority = "UpdateVerticalIndexPriority";

        /// <summary>
        /// A bar chart has two child node kinds, "Bar" and "Threshold". Each threshold carries
        /// "Value" and "DisplayType".
        /// </summary>
        public const string NodeBarChartBar = "Bar";

        public const string NodeBarChartThreshold = "Threshold";

        /// <summary>
        /// Shares the string "Label" with AttrPlotLabel.
        /// </summary>
        public const string AttrBarChartLabel = "Label";

        /// <summary>
        /// One of four constants with the string "Title", together with AttrXYChartTitle,
        /// BufferedEditingPanelTitle and AttrLogicManagerTitle.
        /// </summary>
        public const string AttrBarChartTitle = "Title";

        public const string AttrBarChartBarColor = "BarColor";

        public const string AttrBarChartDisplayChartValues = "DisplayChartValues";

        public const string AttrBarChartGridAxisTitle = "GridAxisTitle";

        public const string AttrBarChartHighValue = "HighValue";

        public const string AttrBarChartLowValue = "LowValue";

        public const string AttrBarChartMajorGrid = "MajorGrid";

        public const string AttrBarChartMinorGrid = "MinorGrid";

        public const string AttrBarChartOrientation = "Orientation";

        /// <summary>
        /// The string contains "Grid" ("ParameterNameGridAxisTitle"), although the constant name
        /// leaves it out.
        /// </summary>
        public const string AttrBarChartParameterNameAxisTitle = "ParameterNameGridAxisTitle";

        /// <summary>
        /// Shares the string "LineColor" with AttrReferenceLineLineColor.
        /// </summary>
        public const string AttrBarChartLineColor = "LineColor";

        public const string AttrBarChartAboveColor = "AboveColor";

        /// <summary>
        /// One of four constants with the string "Value", together with AttrReferenceLineValue,
        /// VisibilityParameterValue and AttrConstantValueSource.
        /// </summary>
        public const string AttrBarChartThresholdValue = "Value";

        public const string AttrBarChartThresholdDisplayType = "DisplayType";

        public const string NodeBufferedEditingPanel = "BufferedEditingPanel";

        /// <summary>
        /// Has no Node or Attr prefix, but holds the same "Title" string as the other title
        /// constants.
        /// </summary>
        public const string BufferedEditingPanelTitle = "Title";

        public const string NodeReferenceLine = "ReferenceLine";

        public const string AttrReferenceLineValue = "Value";

        public const string AttrReferenceLineLineColor = "LineColor";

        public const string AttrTrendChartSampleRate = "SampleRate";

        public const string AttrTrendChartTimeSpan = "TimeSpan";

        public const string AttrTrendChartCapacity = "Capacity";

        /// <summary>
        /// The string is "DataLogFileName", not "FileName".
        /// </summary>
        public const string AttrTrendChartFileName = "DataLogFileName";

        public const string AttrTrendChartLegendHeight = "LegendHeight";

        public const string AttrTrendChartPlottingStyle = "PlottingStyle";

        public const string NodePlotLegendConfiguration = "PlotLegendConfiguration";

        public const string AttrPlotLabel = "Label";

        public const string AttrPlotColor = "Color";

        public const string AttrPlotAutoScale = "AutoScale";

        public const string AttrPlotScaleLow = "ScaleLow";

        public const string AttrPlotScaleHigh = "ScaleHigh";

        public const string AttrPlotShowSamples = "ShowSamples";

        public const string AttrPlotBoldLineThickness = "BoldLineThickness";

        public const string AttrParameterGroupName = "Name";

        /// <summary>
        /// Shares the string "ShowRightSeparator" with AttrLogicManagerShowRightSeparator.
        /// </summary>
        public const string AttrParameterGroupShowRightSeparator = "ShowRightSeparator";

        public const string AttrToolLabelText = "Text";

        /// <summary>
        /// Shares the string "RotationAngle" with AttrToolKitImageRotationAngle.
        /// </summary>
        public const string AttrToolLabelRotationAngle = "RotationAngle";

        public const string AttrToolLabelTextDirection = "TextDirection";

        public const string AttrToolLabelTextTrimming = "TextTrimming";

        public const string AttrToolLabelTextFormat = "TextFormat";

        public const string AttrToolLabelTextAlign = "TextAlign";

        public const string AttrGaugePanelNeedleColor = "NeedleColor";

        public const string AttrGaugePanelSweepColor = "SweepColor";

        public const string AttrFunctionName = "Name";

        public const string AttrConfMessage = "ConfirmationMessage";

        public const string AttrButtonText = "ButtonText";

        public const string AttrButtonColor = "ButtonColor";

        public const string AttrButtonTextColor = "TextColor";

        /// <summary>
        /// "ImageName" and "AnimationName" here use the same strings as the image panel's
        /// AttrToolKitImagePanelImageName and AttrToolKitImagePanelAnimationName.
        /// </summary>
        public const string AttrButtonImageName = "ImageName";

        public const string AttrButtonAnimationName = "AnimationName";

        /// <summary>
        /// The AttrToogleButton constants come in five False/True pairs: text, button color, text
        /// color, image name and animation name. Each string starts with "False" or "True".
        /// </summary>
        public const string AttrToogleButtonFalseText = "FalseText";

        public const string AttrToogleButtonTrueText = "TrueText";

        public const string AttrToogleButtonFalseButtonColor = "FalseButtonColor";

        public const string AttrToogleButtonTrueButtonColor = "TrueButtonColor";

        public const string AttrToogleButtonFalseTextColor = "FalseTextColor";

        public const string AttrToogleButtonTrueTextColor = "TrueTextColor";

        public const string AttrToogleButtonFalseImageName = "FalseImageName";

        public const string AttrToogleButtonTrueImageName = "TrueImageName";

        public const string AttrToogleButtonFalseAnimationName = "FalseAnimationName";

        public const string AttrToogleButtonTrueAnimationName = "TrueAnimationName";

        public const string AttrToolPropertiesDockStyle = "DockStyle";

        public const string NodeToolKitImagePanelImageMapping = "ImageMapping";

        /// <summary>
        /// The else image and else animation are separate from the per-value entries under the
        /// ImageMapping node, which use "ParamValue", "ImageName" and "AnimationName".
        /// </summary>
        public const string AttrToolKitImagePanelElseImageName = "ElseImageName";

        public const string AttrToolKitImagePanelElseAnimationName = "ElseAnimationName";

        public const string AttrToolKitImagePanelAnimationValue = "ParamValue";

        public const string AttrToolKitImagePanelImageName = "ImageName";

        public const string AttrToolKitImagePanelAnimationName = "AnimationName";

        public const string AttrToolKitImageStretchToFit = "StretchToFit";

        public const string AttrToolKitImageRotationAngle = "RotationAngle";

        public const string AttrToolKitImageFlip = "Flip";

        /// <summary>
        /// A "Column" node carries a name, header text, width and visibility.
        /// </summary>
        public const string NodeEventStatusColumn = "Column";

        public const string AttrEventStatusColumnName = "Name";

        public const string AttrEventStatusColumnHeaderText = "HeaderText";

        public const string AttrEventStatusColumnWidth = "Width";

        public const string AttrEventStatusColumnVisible = "Visible";

        public const string AttrLogicManagerTitle = "Title";

        public const string AttrLogicManagerDelayOffText = "DelayOffText";

        public const string AttrLogicManagerDelayOffUnits = "DelayOffUnits";

        public const string AttrLogicManagerDelayOnText = "DelayOnText";

        public const string AttrLogicManagerDelayOnUnits = "DelayOnUnits";

        public const string AttrLogicManagerShowRightSeparator = "ShowRightSeparator";

        public const string AttrNavigationButtonNavigationAction = "NavigationAction";

        /// <summary>
        /// The string "PageMapping" is used both for this node and for
        /// AttrOfflineEditorButtonPageMapping, which is an attribute.
        /// </summary>
        public const string NodeNavigationButtonPageMapping = "PageMapping";

        public const string AttrNavigationButtonPageMappingViewName = "ViewName";

        public const string AttrNavigationButtonPageIndex = "PageIndex";

        public const string AttrOfflineEditorButtonPageMapping = "PageMapping";

        public const string AttrOfflineEditorButtonEditorTitle = "EditorTitle";

        public const string AttrOfflineEditorButtonDefaultPage = "DefaultPage";

        /// <summary>
        /// The string is "SettingsViewIndex"; the SV in the constant name is not part of the value.
        /// </summary>
        public const string AttrOfflineEditorButtonSVIndex = "SettingsViewIndex";

        /// <summary>
        /// Carries no control prefix.
        /// </summary>
        public const string AttrShowBorder = "ShowBorder";

        public const string AttrRunButtonCommand = "Command";

        public const string AttrRunButtonCommandArguments = "CommandArguments";

        public const string AttrHelpText = "HelpText";

        public const string AttrHelpLink = "HelpLink";

        public const string AttrHelpLinkType = "HelpLinkType";

        public const string AttrUseSidDescription = "UseSidDescription";

        public const string AttrEventId = "EventId";

        /// <summary>
        /// The string is "Type" and goes with the UnsupportedControl node.
        /// </summary>
        public const string AttrUnsupportedControlType = "Type";

        /// <summary>
        /// Every use gets the exact string "ParameterValueToVisibilty", which is spelled
        /// differently from the constant name. This and the next two constants have no Node or Attr
        /// prefix.
        /// </summary>
        public const string ValueVisibilityMap = "ParameterValueToVisibilty";

        public const string VisibilityParameterValue = "Value";

        public const string Visibility = "IsVisible";

        /// <summary>
        /// A DoubleValueSource node uses "Value" for a constant and "Name" for a parameter. The
        /// same strings appear on other nodes.
        /// </summary>
        public const string NodeDoubleValueSource = "DoubleValueSource";

        public const string AttrValueSource = "ValueSource";

        public const string AttrConstantValueSource = "Value";

        public const string AttrDoubleValueSourceParameterName = "Name";

        public const string AttrDateFormat = "DateFormat";

        public const string AttrTimeFormat = "TimeFormat";

        public const string AttrIdentifierPosition = "IdentifierPosition";

        public const string NodeDataGridColumnsConfiguration = "DataGridColumnsConfiguration";

        public const string AttrDataGridGroupName = "GroupName";
    }
}
