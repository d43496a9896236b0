/*
 * Declares the callbacks a renderer implements to receive a tool graph as a series of calls, with
 * one Render method per kind of element: tool document, pages, views, controls, chart parts, help
 * descriptors and data-grid rows. Most methods receive plain values such as localized text,
 * colors, formats, position, size and a sharing flag. RenderUnsupportedControl is the only method
 * typed to take a Node. Nesting can only be conveyed by the argument-less BeginChildren and
 * EndChildren. The interface enforces no call order, so callers and implementations must agree on
 * it.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.DataAccess;
using Obtanix.Localize;
using static Obtanix.ToolKit.Tool.Threshold;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Alignment;

namespace Obtanix.ToolKit.ToolGraph
{
	/// <summary>
	/// Adding a member here forces every implementing renderer to implement it, so a new element
	/// kind touches all renderers at once.
	/// </summary>
	public interface IGraphRenderer
	{
        /// <summary>
        /// Carries no reference to any element, so an implementation that builds nested output has
        /// to keep its own record of which element is currently open.
        /// </summary>
        void BeginChildren();

        /// <summary>
        /// Counterpart of BeginChildren; having no arguments, it can only close whatever the
        /// implementation's own state says is open.
        /// </summary>
        void EndChildren();

        /// <summary>
        /// hideHomePage and showPropsOnHomePage are independent flags, so the signature allows both
        /// to be true at once.
        /// </summary>
        void RenderToolDocument(LocalizedString toolName, LocalizedString version, LocalizedString description, string helpFileName, bool hideHomePage, bool showPropsOnHomePage);

        /// <summary>
        /// The Guid is the only page identity passed here, and RenderNavigationButton and
        /// RenderPagesVisibilityConfiguration also refer to pages by Guid, so an implementation
        /// that resolves those references has to record it at this point.
        /// </summary>
        void RenderPage(LocalizedString name, Guid guid, bool isShared);
	    
	    /// <summary>
	    /// Same signature as RenderPage, so folders and pages can only be told apart by which
	    /// method was called.
	    /// </summary>
	    void RenderPageFolder(LocalizedString name, Guid guid, bool isShared); 
        
        /// <summary>
        /// Unlike the controls below, online and settings views receive no location or size.
        /// </summary>
        void RenderOnlineView(LocalizedString name, bool isShared, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps);

        void RenderSettingsView(LocalizedString name, bool isShared, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps);

        void RenderParameterGroup(LocalizedString title, bool showRightSeparator, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// defaultPanelName and elsePanelKey are separate strings, and nothing in the signature
        /// ties them to the keys of panelMapping, so an implementation has to cope with a name that
        /// matches no key.
        /// </summary>
        void RenderSwitchablePanelView(ToolParameterName toolParameterName, Dictionary<string, SwitchablePanel> panelMapping, string defaultPanelName, string elsePanelKey, bool updateContinuously, Priority updatePriority, 
            SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// Receives only a name, which is the sole value linking this panel to the strings passed
        /// to RenderSwitchablePanelView.
        /// </summary>
        void RenderSwitchablePanel(string name);

        /// <summary>
        /// updateContinuously and updatePriority recur on most parameter-bound controls, and the
        /// priority is passed even when continuous updating is false.
        /// </summary>
        void RenderCheckBox(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, bool updateContinuously, Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// trueColor and falseColor are independent values and may be equal.
        /// </summary>
        void RenderLedRow(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, SerializableColor trueColor, SerializableColor falseColor, bool updateContinuously, Priority updatePriority, 
            SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// The increment percentages are uint, so negative steps cannot be expressed, while
        /// tabIndex is signed. ToolKit.Tool.SerializablePoint resolves from this namespace to
        /// Obtanix.ToolKit.Tool, the namespace imported for the unqualified SerializablePoint.
        /// </summary>
        void RenderNumericView(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, bool allowFastIncrement, 
            bool allowSlowIncrement, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Priority updatePriority, ToolKit.Tool.SerializablePoint location, 
            SerializableSize size, bool isShared, uint valueWidth);

        void RenderEnumerationRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, Priority updatePriority, 
            SerializablePoint location, SerializableSize size, bool isShared);

        void RenderStringRow(ToolParameterName toolParameterName, LocalizedString identifier, bool readOnly, bool updateContinuously, Priority updatePriority, SerializablePoint location, 
            SerializableSize size, bool isShared);

        /// <summary>
        /// highlightColor is also passed to both lookup-table methods.
        /// </summary>
        void RenderArray1D(ToolParameterName toolParameterName, LocalizedString Label, NumberFormat numberFormat, LocalizedString units, bool updateContinuously, Priority updatePriority,
            SerializableColor highlightColor, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// The index side and the output side each carry their own label, format, units, continuous
        /// flag and priority, and the input parameter has a separate priority; isRangeIndexing
        /// applies to the whole table.
        /// </summary>
        void RenderLookupTable2D(ToolParameterName toolParameterName, LocalizedString indexLabel, NumberFormat indexNumberFormat, LocalizedString indexUnits, Priority updateInputParameterPriority,
            bool updateIndexContinuously, Priority updateIndexPriority, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits,
            bool updateOutputContinuously, Priority updateOutputPriority, SerializableColor highlightColor, bool isRangeIndexing, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// Same shape as RenderLookupTable2D, with the index split into a horizontal and a vertical
        /// group of six values each.
        /// </summary>
        void RenderLookupTable3D(ToolParameterName toolParameterName, LocalizedString horizontalIndexLabel, NumberFormat horizontalIndexNumberFormat, LocalizedString horizontalIndexUnits,
            Priority updateHorizontalInputParameterPriority, bool updateHorizontalIndexContinuously, Priority updateHorizontalIndexPriority, LocalizedString verticalIndexLabel, 
            NumberFormat verticalIndexNumberFormat, LocalizedString verticalIndexUnits, Priority updateVerticalInputParameterPriority, bool updateVerticalIndexContinuously, Priority updateVerticalIndexPriority,
            LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Priority updateOutputPriority, SerializableColor highlightColor,
            bool isRangeIndexing, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// updatePriority comes last here, unlike most methods where it precedes location, so
        /// positional calls must follow this order. RenderBar, RenderThreshold and
        /// RenderReferenceLine take no chart argument, so an implementation can attach them to a
        /// chart only through its own state.
        /// </summary>
        void RenderBarChart(LocalizedString chartTitle, SerializableColor barColor, NumberFormat numberFormat, LocalizedString gridAxisTitle, LocalizedString parameterNameAxisTitle, 
            DoubleValueSourceDescriptor lowValue, DoubleValueSourceDescriptor highValue, int minorGrid, int majorGrid, ChartOrientation orientation, bool displayChartValues, SerializablePoint location, 
            SerializableSize size, bool isShared, Priority updatePriority);

        void RenderBar(ToolParameterName toolParameterName, LocalizedString label);

        /// <summary>
        /// updateContinuously is bool? here and in RenderReferenceLine, which allows an unset state
        /// that the plain bool parameters elsewhere cannot express. value arrives as a string, so
        /// any parsing is left to the implementation.
        /// </summary>
        void RenderThreshold(string value, LocalizedString label, ThresholdLineColor lineColor, SerializableColor aboveColor, bool? updateContinuously, Priority updatePriority); 

        void RenderReferenceLine(string value, LocalizedString label, SerializableColor lineColor, bool? updateContinuously, Priority updatePriority);

        /// <summary>
        /// legendHeight is nullable, so an implementation needs its own height for the null case.
        /// RenderPlot has no chart argument.
        /// </summary>
        void RenderTrendChart(int sampleRate, TimeSpan timeSpan, TimeSpan capacity, string dataLogFileName, int? legendHeight, SerializablePoint location, 
            SerializableSize size, bool isShared, PlotLegendConfiguration plotLegendConfiguration);

        /// <summary>
        /// scaleLow and scaleHigh are passed even when autoScale is true, and nothing in the
        /// signature requires scaleLow to be below scaleHigh.
        /// </summary>
        void RenderPlot(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, SerializableColor color, bool autoScale, float scaleLow, 
            float scaleHigh, bool showSamples, bool boldLineThickness);

        /// <summary>
        /// Like the bar-chart bounds, minimumValue and maximumValue are value-source descriptors
        /// rather than plain numbers.
        /// </summary>
        void RenderRoundGauge(ToolParameterName toolParameterName, LocalizedString identifier, DoubleValueSourceDescriptor minimumValue, DoubleValueSourceDescriptor maximumValue,
            float multiplier, NumberFormat numberFormat, LocalizedString units, SerializableColor needleColor, SerializableColor sweepColor, SerializablePoint location,
            SerializableSize size, bool isShared, Priority updatePriority);

        void RenderXYChart(LocalizedString title, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// RenderDataSeries and RenderDataPoint carry no chart or series reference, so an
        /// implementation can only associate points with a series through its own state.
        /// </summary>
        void RenderDataSeries(LocalizedString name);

        void RenderDataPoint(DoubleValueSourceDescriptor xValue, DoubleValueSourceDescriptor yValue);

        void RenderFunctionButton(ToolParameterName toolParameterName, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor,
            Animation animation, float fontSize, SerializablePoint location, SerializableSize size, bool isShared, LocalizedFunctionConfirmationMessage ConfirmationMessage);

        /// <summary>
        /// Text, text color, button color and animation each come as a false/true pair, while
        /// reverseLogic is passed separately.
        /// </summary>
        void RenderToggleButton(ToolParameterName toolParameterName, bool reverseLogic, LocalizedString falseText, LocalizedString trueText, SerializableColor falseTextColor,
            SerializableColor trueTextColor, SerializableColor falseButtonColor, SerializableColor trueButtonColor, Animation falseAnimation, Animation trueAnimation,
            float fontSize, bool updateContinuously, Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared);

        void RenderMomentaryButton(ToolParameterName toolParameterName, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor, Animation animation,
            float fontSize, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// viewToPageGuidMappings maps views to page Guids, the same identity that RenderPage
        /// receives.
        /// </summary>
        void RenderNavigationButton(LocalizedString buttonText, PageNavigationAction navigationAction, Dictionary<ToolKit.Tool.BaseView, Guid> viewToPageGuidMappings, SerializableColor buttonColor,
            SerializableColor textColor, Animation animation, float fontSize, ToolKit.Tool.SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// Identifies its target by DeviceName rather than by ToolParameterName.
        /// </summary>
        void RenderOfflineEditorButton(LocalizedString buttonText, DeviceName deviceName, SerializableColor buttonColor, SerializableColor textColor, Animation animation,
            float fontSize, SerializablePoint location, SerializableSize size, bool isShared, LocalizedString editorTitle);

        void RenderRunButton(string command, string commandArguments, LocalizedString buttonText, SerializableColor buttonColor, SerializableColor textColor, Animation animation,
            float fontSize, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// elseAnimation is passed apart from the string-keyed animations dictionary.
        /// </summary>
        void RenderSwitchableImage(ToolParameterName toolParameterName, Dictionary<string, Animation> animations, Animation elseAnimation, bool updateContinuously, 
            Priority updatePriority, SerializablePoint location, SerializableSize size, bool isShared, bool stretchToFit, double rotationAngle, FlipOrientation flip);

        /// <summary>
        /// Shares stretchToFit, rotationAngle and flip with RenderSwitchableImage.
        /// </summary>
        void RenderStaticImage(Animation animation, SerializablePoint location, SerializableSize size, bool isShared, bool stretchToFit, double rotationAngle, FlipOrientation flip);
        
        void RenderToolLabel(LocalizedString text, double rotationAngle, ToolLabelDescriptor.StringTrimming textTrimming, ToolLabelDescriptor.StringFormats textFormat, 
            SerializableContentAlignment textAlign, SerializableFont font, SerializablePoint location, SerializableSize size, bool isShared);

        void RenderEventStatus(ToolParameterName toolParameterName, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// Receives no reference to its event status view, and visible is passed even for hidden
        /// columns.
        /// </summary>
        void RenderEventStatusColumn(string name, LocalizedString headerText, int width, bool visible);

        void RenderLogicManager(ToolParameterName toolParameterName, LocalizedString title, LocalizedString delayOffText, LocalizedString delayOffUnits, LocalizedString delayOnText,
            LocalizedString delayOnUnits, bool showRightSeparator, bool updateContinuously, Priority updatePriority, ToolKit.Tool.SerializablePoint location, SerializableSize size, bool isShared);

        void RenderToolPropertiesPanel(ToolKit.Tool.SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// getPageName maps a page Guid to its name, so an implementation can look up names for the
        /// Guids in pageVisibilityMaps when it needs them.
        /// </summary>
        void RenderPagesVisibilityConfiguration(ToolParameterName toolParameterName, bool updateContinuously, Priority updatePriority, 
            Dictionary<Guid, PageContainerVisibilityMap> pageVisibilityMaps, Func<Guid, LocalizedString> getPageName);

        void RenderBufferedEditingPanel(LocalizedString title, SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// dateFormat and timeFormat are plain format strings, and identifierPosition is the enum
        /// nested in ToolControlViewModelBase.
        /// </summary>
        void RenderDateTimeView(ToolParameterName toolParameterName, LocalizedString identifier, string dateFormat, string timeFormat, ToolControlViewModelBase.IdentifierPosition identifierPosition, 
            bool readOnly, bool updateContinuously, Priority updatePriority, ToolKit.Tool.SerializablePoint location, SerializableSize size, bool isShared);

        void RenderHelpButton(bool showBorder, ToolKit.Tool.SerializablePoint location, SerializableSize size, bool isShared);

        /// <summary>
        /// Each of the three help descriptor kinds has its own method, so a new kind needs a new
        /// member here.
        /// </summary>
        void RenderHelpInformationDescriptor(HelpInformationDescriptor helpInformationDescriptor);

        void RenderSidHelpInformationDescriptor(SidHelpInformationDescriptor helpInformationDescriptor);

        void RenderEventHelpInformationDescriptor(EventHelpInformationDescriptor helpInformationDescriptor);

        /// <summary>
        /// Row methods below take groupName and description instead of location and size, and none
        /// of them receives a grid reference.
        /// </summary>
        void RenderDataGrid(ToolKit.Tool.SerializablePoint location, SerializableSize size, bool isShared, Priority updatePriority, DataGridColumnsConfiguration columnsConfiguration);

        /// <summary>
        /// Takes the same increment settings as RenderNumericView, but no tabIndex, valueWidth,
        /// location or size.
        /// </summary>
        void RenderDataGridNumericRow(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, bool allowFastIncrement,
            bool allowSlowIncrement, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, bool updateContinuously, Priority updatePriority,
            LocalizedString groupName, LocalizedString description, bool isShared);

        void RenderDataGridStringRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, Priority updatePriority, 
            LocalizedString groupName, LocalizedString description, bool isShared);

        /// <summary>
        /// dateFormat and timeFormat come after isShared here, unlike in RenderDateTimeView;
        /// RenderDataGridArrayRow likewise puts numberFormat last.
        /// </summary>
        void RenderDataGridDateTimeRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, 
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared, string dateFormat, string timeFormat); 

        void RenderDataGridTimespanRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, 
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared);

        void RenderDataGridArrayRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, 
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared, NumberFormat numberFormat);

        void RenderDataGridEnumerationRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, 
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared);

        void RenderDataGridFunctionButtonRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, 
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared, LocalizedFunctionConfirmationMessage confirmationMessage);

        void RenderDataGridMomentaryButtonRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, bool readOnly, bool updateContinuously, 
            Priority updatePriority, LocalizedString groupName, LocalizedString description, bool isShared);

        /// <summary>
        /// Receives the Node itself, which gives any control without a dedicated method above a
        /// path to the renderer.
        /// </summary>
        void RenderUnsupportedControl(Node control);
	}
}
