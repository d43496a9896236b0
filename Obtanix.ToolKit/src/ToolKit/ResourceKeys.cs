/*
 * Gathers string constants used as resource keys, grouped into regions for toolkit menu icons,
 * widgets, tool manager items, folders, new file types and the sharing subtree.
 */
namespace Obtanix.ToolKit
{
    /// <summary>
    /// Every member is a public const string, so callers use the class only by name and never
    /// create an instance. Const values are compiled into the code that uses them, so another
    /// assembly sees a changed value only after it is rebuilt.
    /// </summary>
    public class ResourceKeys
    {
        #region TOOLKIT

        #region Menu icons

        /// <summary>
        /// Most keys here are the constant's name followed by TreeXAML; for example, AddDevice
        /// gives "AddDeviceTreeXAML".
        /// </summary>
        public const string AddDevice = "AddDeviceTreeXAML";
        public const string AddPage = "AddPageTreeXAML";
        public const string AddPanel = "AddPanelTreeXAML";
        public const string AddWindow = "AddWindowTreeXAML";
        public const string HelpButton = "HelpButtonTreeXAML";
        public const string InsertPageBefore = "InsertPageBeforeTreeXAML";
        public const string InsertPageAfter = "InsertPageAfterTreeXAML";
        public const string InsertPageFolderBefore = "InsertPageFolderBeforeTreeXAML";
        public const string InsertPageFolderAfter = "InsertPageFolderAfterTreeXAML";
        public const string NavigationButton = "NavigationButtonTreeXAML";
        public const string OfflineEditorButton = "OfflineEditorButtonTreeXAML";
        public const string RunButton = "RunButtonTreeXAML";
        #endregion

        #region Widgets

        public const string ActivePanel = "ActivePanelTreeXAML";
        public const string Array1D = "Array1DTreeXAML";
        public const string BarChart = "BarChartTreeXAML";
        /// <summary>
        /// The ImageId constants in this region use bare names without the TreeXAML suffix.
        /// </summary>
        public const string BarImageId = "BarChartBar";
        public const string BarChartReferenceLineImageId = "BarChartReferenceLine";
        public const string BarChartThresholdImageId = "BarChartThreshold";
        public const string Bell = "BellTreeXAML";
        public const string Boolean = "BooleanTreeXAML";
        public const string CheckBox = "CheckBoxTreeXAML";
        public const string Chart2D = "Chart2DTreeXAML";
        public const string Chart3D = "Chart3DTreeXAML";
        public const string DataGrid = "DataGridTreeXAML";
        public const string DateTime = "DateTimeTreeXAML";
        public const string Device = "DeviceTreeXAML";
        public const string Enum = "EnumTreeXAML";
        public const string Enumeration = "EnumerationTreeXAML";
        public const string Gauge = "GaugeTreeXAML";
        public const string GroupBox = "GroupBoxTreeXAML";
        public const string Image = "ImageTreeXAML";
        public const string LED = "LEDTreeXAML";
        public const string Label = "LabelTreeXAML";
        public const string Number = "NumberTreeXAML";
        public const string Page = "PageTreeXAML";
        public const string Panel = "PanelTreeXAML";
        /// <summary>
        /// ReadonlyDateTime has the same value as DateTime, so the two keys cannot be told apart,
        /// while ReadWriteDateTime has a value of its own.
        /// </summary>
        public const string ReadonlyDateTime = "DateTimeTreeXAML";
        public const string ReadonlyString = "ReadonlyStringTreeXAML";
        public const string ReadWriteDateTime = "ReadWriteDateTimeTreeXAML";
        public const string RoundGaugeReferenceLineImageId = "RoundGaugeReferenceLine";
        public const string String = "StringTreeXAML";
        public const string Structure = "StructureTreeXAML";
        public const string Table2D = "Table2DTreeXAML";
        public const string Table3D = "Table3DTreeXAML";
        public const string Text = "TextTreeXAML";
        public const string TimeSpan = "TimeSpanTreeXAML";
        public const string ToggleButton = "ToggleButtonTreeXAML";
        public const string TrendChart = "TrendChartTreeXAML";
        public const string TrendChartPlotImageId = "TrendChartPlot";
        /// <summary>
        /// UncheckedCheckBox is a separate key from CheckBox and has its own value.
        /// </summary>
        public const string UncheckedCheckBox = "UncheckedCheckBoxTreeXAML";
        public const string Window = "WindowTreeXAML";
        public const string XYChart = "XYChartTreeXAML";
        public const string XyChartDataSeriesImageId = "XyChartDataSeries";
        /// <summary>
        /// SpinEdit is placed after XyChartDataSeriesImageId, outside the alphabetical order of the
        /// rest of this region.
        /// </summary>
        public const string SpinEdit = "SpinEditTreeXAML";

        #endregion

        #region ToolManager

        /// <summary>
        /// Tool manager keys follow the same name-plus-TreeXAML pattern as the widget keys.
        /// </summary>
        public const string BufferedEditingPanel = "BufferedEditingPanelTreeXAML";
        public const string LogicMgr = "LogicMgrTreeXAML";

        #endregion

        #region Folders

        /// <summary>
        /// All folder keys end in TreeXAML, and ClosedFolder and OpenFolder are two separate keys.
        /// </summary>
        public const string BlueSquare = "BlueSquareTreeXAML";
        public const string Devices = "DevicesTreeXAML";
        public const string GearWheels = "GearWheelsTreeXAML";
        public const string Images = "ImagesTreeXAML";
        public const string Panels = "PanelsTreeXAML";
        public const string Windows = "WindowsTreeXAML";
        public const string ClosedFolder = "ClosedFolderTreeXAML";
        public const string OpenFolder = "OpenFolderTreeXAML";

        #endregion

        #region New File Types

        /// <summary>
        /// The value of Properties starts with ToolProperties rather than with the constant's own
        /// name.
        /// </summary>
        public const string Properties = "ToolPropertiesTreeXAML";
        /// <summary>
        /// The other keys in this region end in XAML without the Tree part.
        /// </summary>
        public const string QuickToolImageId = "QuickToolDocXAML";
        public const string CustomToolImageId = "ToolDocXAML";
        public const string WarningImageId = "WarningXAML";
        public const string ErrorImageId = "ErrorXAML";

        #endregion

        #region SharingSubTree

        /// <summary>
        /// This region mixes ImageId constants ending in XAML with tree keys ending in TreeXAML.
        /// </summary>
        public const string HardDriveImageId = "HardDriveXAML";
        public const string MemoryStickImageId = "MemoryStickXAML";
        public const string NewImageId = "NewXAML";
        public const string ParentSharing = "ParentSharingTreeXAML";
        public const string PartialSettingsImageId = "PartialSettingsXAML";
        public const string Sharing = "SharingTreeXAML";

        #endregion

        #endregion
    }
}
