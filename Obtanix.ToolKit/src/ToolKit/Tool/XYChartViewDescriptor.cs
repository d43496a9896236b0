/*
 * Holds every setting of an XY chart (title, fills, grid, both axes and legend) together with the
 * chart's child nodes, and is read and written through JSON as well as through ISerializable. Each
 * public setter first captures the old and new value in an edit operation, then stores the value,
 * then hands the operation to SignalPropertyChanged, so all edits follow the same
 * capture-then-assign order. Data series and a help descriptor live in Children; the Data
 * collection is built from Children on first use and kept in step by the AddChild and RemoveChild
 * overrides. The public constructor, the private copy constructor and the SerializationInfo
 * constructor each fill the fields independently, and GetObjectData writes the same keys that the
 * SerializationInfo constructor reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// This describes the document that the graph is drawn on.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class XYChartViewDescriptor : Node, IControlDescriptor, IVisualAttributesProvider
    {
        /// <summary>
        /// Cached view of the DataSeries children. It has no JsonProperty, so it is never written;
        /// the Data getter rebuilds it from Children the first time it is read.
        /// </summary>
        private ObservableCollection<DataSeries> _data;

        /// <summary>
        /// Chart bounds, built by default from the four values 0, 0, 600 and 500. Location and Size
        /// read and write parts of this one value, and GetObjectData writes it under the key
        /// "Bounds".
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0,0,600,500);

        /// <summary>
        /// Each JsonProperty name here is the key in saved JSON, independent of the C# field name,
        /// so a field can be renamed freely but a changed PropertyName no longer matches files
        /// already written.
        /// </summary>
        [JsonProperty(PropertyName = "Title")]
        private LocalizedString _title = new LocalizedString("Plot Title");
        /// <summary>
        /// Starts as the shared static default colour instance, not as a new object.
        /// </summary>
        [JsonProperty(PropertyName = "TitleColor")]
        private SerializableColor _titleColor = TitleDefaultColor;
        [JsonProperty(PropertyName = "TitleSize")]
        private double _titleSize = 25;
        [JsonProperty(PropertyName = "AxisTitleSize")]
        private double _axisTitleSize = 25;

        /// <summary>
        /// Starts as the shared static default gradient instance; the copy constructor calls Clone
        /// on it so a copy holds its own gradient.
        /// </summary>
        [JsonProperty(PropertyName = "BackgroundFill")]
        private SerializableGradient _backgroundFill = BackgroundDefaultFill;
        [JsonProperty(PropertyName = "BorderFill")]
        private SerializableGradient _borderFill = BorderDefaultFill;
        /// <summary>
        /// Starts at 10, the same value as BorderDefaultThickness.
        /// </summary>
        [JsonProperty(PropertyName = "BorderThickness")]
        private double _borderThickness = 10;

        [JsonProperty(PropertyName = "GridLineThickness")]
        private double _gridLineThickness = 1;
        [JsonProperty(PropertyName = "GridBorderStyle")]
        private SerializableLineStyle _gridBorderStyle = GridBorderStyleDefault;
        [JsonProperty(PropertyName = "GridLineStyle")]
        private SerializableLineStyle _gridLineStyle = GridLineStyleDefault;

        [JsonProperty(PropertyName = "GridBorderColor")]
        private SerializableColor _gridBorderColor = GridBorderDefaultColor;
        [JsonProperty(PropertyName = "GridBackgroundFill")]
        private SerializableGradient _gridBackgroundFill = GridBackgroundDefaultFill;
        [JsonProperty(PropertyName = "GridLineColor")]
        private SerializableColor _gridLineColor = GridLineDefaultColor;
        /// <summary>
        /// Zero by default, matching GridBorderDefaultThickness.
        /// </summary>
        [JsonProperty(PropertyName = "GridBorderThickness")]
        private double _gridBorderThickness = 0;

        /// <summary>
        /// Default title text; AssignLocalizationIndices later rebuilds it with an index taken from
        /// LocalizationProvider.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalAxisTitle")]
        private LocalizedString _horizontalAxisTitle = new LocalizedString("Horizontal Axis Title");
        [JsonProperty(PropertyName = "HorizontalAxisMin")]
        private double _horizontalAxisMin = 0;
        [JsonProperty(PropertyName = "HorizontalAxisMax")]
        private double _horizontalAxisMax = 100;
        /// <summary>
        /// No initializer: the public constructor derives it from the range, giving (100 - 0) / 10
        /// = 10, while the parameterless JSON constructor leaves it at 0 unless the JSON supplies a
        /// value.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalAxisInterval")]
        private double _horizontalAxisInterval;
        /// <summary>
        /// The field and its JSON key are both spelled "HorizonalAxisColor", while the public
        /// property is HorizontalAxisColor.
        /// </summary>
        [JsonProperty(PropertyName = "HorizonalAxisColor")]
        private SerializableColor _horizonalAxisColor = HorizontalAxisDefaultColor;
        [JsonProperty(PropertyName = "HorizonalAxisMarkerLength")]
        private double _horizonalAxisMarkerLength = 7;
        [JsonProperty(PropertyName = "HorizonalAxisMarkerThickness")]
        private double _horizonalAxisMarkerThickness = 1;
        [JsonProperty(PropertyName = "HorizontalAxisNumberFormat")]
        private NumberFormat _horizontalAxisNumberFormat = HorizontalAxisDefaultNumberFormat;
        [JsonProperty(PropertyName = "HorizontalAxisTextSize")]
        private double _horizontalAxisTextSize = 25;
        [JsonProperty(PropertyName = "HorizontalAxisShowAxisLine")]
        private bool _horizontalAxisShowAxisLine = true;

        [JsonProperty(PropertyName = "VerticalAxisTitle")]
        private LocalizedString _verticalAxisTitle = new LocalizedString("Vertical Axis Title");
        [JsonProperty(PropertyName = "VerticalAxisMin")]
        private double _verticalAxisMin = 0;
        [JsonProperty(PropertyName = "VerticalAxisMax")]
        private double _verticalAxisMax = 100;
        /// <summary>
        /// Like the horizontal interval, it has no initializer and is set to (max - min) / 10 in
        /// the public constructor.
        /// </summary>
        [JsonProperty(PropertyName = "VerticalAxisInterval")]
        private double _verticalAxisInterval;
        [JsonProperty(PropertyName = "VerticalAxisColor")]
        private SerializableColor _verticalAxisColor = VerticalAxisDefaultColor;
        [JsonProperty(PropertyName = "VerticalAxisMarkerLength")]
        private double _verticalAxisMarkerLength = 7;
        [JsonProperty(PropertyName = "VerticalAxisMarkerThickness")]
        private double _verticalAxisMarkerThickness = 1;
        [JsonProperty(PropertyName = "VerticalAxisNumberFormat")]
        private NumberFormat _verticalAxisNumberFormat = VerticalAxisDefaultNumberFormat;
        /// <summary>
        /// Starts at 32, unlike the horizontal text size of 25; this matches
        /// VerticalTextDefaultSize.
        /// </summary>
        [JsonProperty(PropertyName = "VerticalAxisTextSize")]
        private double _verticalAxisTextSize = 32;
        [JsonProperty(PropertyName = "VerticalAxisShowAxisLine")]
        private bool _verticalAxisShowAxisLine = true;

        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number. With no
        /// initializer the field holds the enum's zero value until it is assigned.
        /// </summary>
        [JsonProperty(PropertyName = "LegendPosition"), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        private LegendPosition _legendPosition;
        [JsonProperty(PropertyName = "LegendTextColor")]
        private SerializableColor _legendTextColor = LegendTextDefaultColor;
        [JsonProperty(PropertyName = "LegendBorderColor")]
        private SerializableColor _legendBorderColor = LegendBorderDefaultColor;
        [JsonProperty(PropertyName = "LegendBackgroundFill")]
        private SerializableGradient _legendBackgroundFill = LegendBackgroundDefaultFill;
        /// <summary>
        /// Starts at 10, matching LegendTextDefaultSize.
        /// </summary>
        [JsonProperty(PropertyName = "LegendTextSize")]
        private double _legendTextSize = 10;


        /// <summary>
        /// Minimum, maximum and default for the border thickness. The setter in this class only
        /// rejects values below zero and does not compare against the maximum.
        /// </summary>
        public const double BorderMinimumThickness = 0;
        public const double BorderMaximumThickness = 20;
        public const double BorderDefaultThickness = 10;

        /// <summary>
        /// Minimum, maximum and default legend text size. LegendTextSize's setter itself applies no
        /// range check.
        /// </summary>
        public const double LegendTextMinimumSize = 1;
        public const double LegendTextMaximumSize = 60;
        public const double LegendTextDefaultSize = 10;
        /// <summary>
        /// LegendPosition.Right; the _legendPosition field is not initialized from this constant.
        /// </summary>
        public const LegendPosition LegendDefaultPosition = LegendPosition.Right;

        /// <summary>
        /// Grid border limits; GridBorderThickness's setter only enforces the lower bound of zero.
        /// </summary>
        public const double GridBorderMinimumThickness = 0;
        public const double GridBorderMaximumThickness = 10;
        public const double GridBorderDefaultThickness = 0;

        /// <summary>
        /// Grid line limits; GridLineThickness's setter only enforces the lower bound of zero.
        /// </summary>
        public const double GridLineMinimumThickness = 0;
        public const double GridLineMaximumThickness = 5;
        public const double GridLineDefaultThickness = 1;

        /// <summary>
        /// Title size limits and default; the default of 25 equals the _titleSize initializer.
        /// </summary>
        public const double TitleMinimumSize = 0;
        public const double TitleMaximumSize = 100;
        public const double TitleDefaultSize = 25;
        /// <summary>
        /// Axis title size limits; the constant name is spelled AxisTitlelDefaultSize and is
        /// referred to by that name.
        /// </summary>
        public const double AxisTitleMinimumSize = 0;
        public const double AxisTitleMaximumSize = 100;
        public const double AxisTitlelDefaultSize = 25;

        /// <summary>
        /// Default axis ranges, equal to the min and max field initializers (0 and 100 on both
        /// axes).
        /// </summary>
        public const double HorizontalAxisMinDefault = 0;
        public const double HorizontalAxisMaxDefault = 100;
        public const double VerticalAxisMinDefault = 0;
        public const double VerticalAxisMaxDefault = 100;
        /// <summary>
        /// Ten divisions: the constructor divides each axis range by 10, and the ShouldSerialize
        /// interval checks use the same divisor.
        /// </summary>
        public const double HorizontalAxisDivisionsDefault = 10;
        /// <summary>
        /// Defined as the horizontal value, so changing that constant changes both axes.
        /// </summary>
        public const double VerticalAxisDivisionsDefault = HorizontalAxisDivisionsDefault;

        /// <summary>
        /// Marker length limits; the setters only reject negative values.
        /// </summary>
        public const double HorizontalMarkerMinimumLength = 0;
        public const double HorizontalMarkerMaximumLength = 20;
        public const double HorizontalMarkerDefaultLength = 7;

        /// <summary>
        /// Marker thickness limits; the setters only reject negative values.
        /// </summary>
        public const double HorizontalMarkerMinimumThickness = 0;
        public const double HorizontalMarkerMaximumThickness = 5;
        public const double HorizontalMarkerDefaultThickness = 1;

        /// <summary>
        /// Horizontal axis text size limits and default of 25, equal to _horizontalAxisTextSize.
        /// </summary>
        public const double HorizontalTextMinimumSize = 0;
        public const double HorizontalTextMaximumSize = 100;
        public const double HorizontalTextDefaultSize = 25;
        /// <summary>
        /// Default for showing the horizontal axis line, equal to _horizontalAxisShowAxisLine's
        /// initializer.
        /// </summary>
        public const bool HorizontalLineDefault = true;

        /// <summary>
        /// Vertical marker length limits; VerticalAxisMarkerLength's setter only rejects values
        /// below zero.
        /// </summary>
        public const double VerticalMarkerMinimumLength = 0;
        public const double VerticalMarkerMaximumLength = 20;
        public const double VerticalMarkerDefaultLength = 7;

        /// <summary>
        /// Vertical marker thickness limits, with the same zero-only check in the setter.
        /// </summary>
        public const double VerticalMarkerMinimumThickness = 0;
        public const double VerticalMarkerMaximumThickness = 5;
        public const double VerticalMarkerDefaultThickness = 1;

        /// <summary>
        /// Vertical axis text size limits and default of 32, equal to _verticalAxisTextSize.
        /// </summary>
        public const double VerticalTextMinimumSize = 0;
        public const double VerticalTextMaximumSize = 100;
        public const double VerticalTextDefaultSize = 32;
        /// <summary>
        /// Default for showing the vertical axis line, equal to _verticalAxisShowAxisLine's
        /// initializer.
        /// </summary>
        public const bool VerticalLineDefault = true;

        /// <summary>
        /// Private base colour shared by the background and border defaults, each of which pairs it
        /// with its DarkVariant.
        /// </summary>
        private static readonly SerializableColor BackgroundDefaultColor = new SerializableColor(0xFF366092);
        /// <summary>
        /// Start point (0.5, 0.0) and end point (0.5, 1.0) differ only in the second coordinate, so
        /// the colour changes along that axis alone, from the base colour to its dark variant.
        /// </summary>
        public static readonly SerializableGradient BackgroundDefaultFill =
            new SerializableLinearGradient(
                new SerializablePoint(0.5, 0.0),
                new SerializablePoint(0.5, 1.0),
                BackgroundDefaultColor,
                BackgroundDefaultColor.DarkVariant);
        /// <summary>
        /// Same two colours as the background default but with start and end points swapped, so the
        /// gradient runs in the opposite direction.
        /// </summary>
        public static readonly SerializableGradient BorderDefaultFill =
            new SerializableLinearGradient(
            new SerializablePoint(0.5, 1.0),
            new SerializablePoint(0.5, 0.0),
            BackgroundDefaultColor,
            BackgroundDefaultColor.DarkVariant);

        /// <summary>
        /// Gradient from fully transparent to the background's dark variant, between the points (1,
        /// 1) and (2, 2).
        /// </summary>
        public static readonly SerializableGradient LegendBackgroundDefaultFill =
            new SerializableLinearGradient(
                new SerializablePoint(1, 1),
                new SerializablePoint(2, 2),
                SerializableColor.Transparent,
                BackgroundDefaultColor.DarkVariant);
        /// <summary>
        /// Static readonly instances, so every descriptor's colour field starts out referring to
        /// the same default object.
        /// </summary>
        public static readonly SerializableColor LegendBorderDefaultColor = new SerializableColor(0xFFFFFFFF);
        public static readonly SerializableColor LegendTextDefaultColor = new SerializableColor(0xFF95B3D7);

        /// <summary>
        /// Grid defaults; the grid background fill pairs its base colour with LightVariant, where
        /// the chart background uses DarkVariant.
        /// </summary>
        public static readonly SerializableColor GridBorderDefaultColor = new SerializableColor(0xFF000000);
        public static readonly SerializableColor GridBackgroundDefaultColor = new SerializableColor(0xFF0F243E);
        /// <summary>
        /// Runs along the same axis as BackgroundDefaultFill, from (0.5, 0.0) to (0.5, 1.0).
        /// </summary>
        public static readonly SerializableGradient GridBackgroundDefaultFill =
            new SerializableLinearGradient(
                new SerializablePoint(0.5, 0.0),
                new SerializablePoint(0.5, 1.0),
                GridBackgroundDefaultColor,
                GridBackgroundDefaultColor.LightVariant);
        /// <summary>
        /// Solid border and dotted grid lines. The ShouldSerialize checks compare only the
        /// LineStyle member of these objects.
        /// </summary>
        public static readonly SerializableLineStyle GridBorderStyleDefault = new SerializableLineStyle(LineStyle.Solid);
        public static readonly SerializableColor GridLineDefaultColor = new SerializableColor(0xFFFFFFFF);
        public static readonly SerializableLineStyle GridLineStyleDefault = new SerializableLineStyle(LineStyle.Dot);
        
        /// <summary>
        /// Default title colour, which LegendTextDefaultColor also uses.
        /// </summary>
        public static readonly SerializableColor TitleDefaultColor = new SerializableColor(0xFF95B3D7);

        public static readonly SerializableColor HorizontalAxisDefaultColor = new SerializableColor(0xFF90AE74);
        /// <summary>
        /// A NumberFormat built with no arguments. ShouldSerializeHorizontalAxisNumberFormat
        /// compares against it through ToString.
        /// </summary>
        public static readonly NumberFormat HorizontalAxisDefaultNumberFormat = new NumberFormat();

        public static readonly SerializableColor VerticalAxisDefaultColor = new SerializableColor(0xFF92CDDC);
        public static readonly NumberFormat VerticalAxisDefaultNumberFormat = new NumberFormat();

        /// <summary>
        /// Search highlight state; it carries no JsonProperty and GetObjectData does not write it.
        /// </summary>
        private SearchableProperty _highlightedProperty;


        /// <summary>
        /// Builds a new chart with exactly two children, one data series followed by a help
        /// descriptor, which is the state that CanRemoveChild's count of 2 refers to. Field
        /// initializers have already run before this body, so GridBackgroundFill and GridLineColor
        /// return their defaults here.
        /// </summary>
        public XYChartViewDescriptor(IServiceProvider serviceProvider)
        {
            // First series, named "DataSeries 0"; null is passed as its second argument.
            var dataSeries = new DataSeries("DataSeries 0",null);
            // Colour constraints built from the grid background's primary and secondary gradient
            // colours and from the grid line colour. GetRandomColor receives them together with
            // 100 and the primary colour.
            var colorConstraints = new List<ColorRatio>();
            colorConstraints.Add(new ColorRatio(GridBackgroundFill.PrimaryColor));
            colorConstraints.Add(new ColorRatio(GridBackgroundFill.SecondaryColor));
            colorConstraints.Add(new ColorRatio(GridLineColor));
            dataSeries.Color = SerializableColor.GetRandomColor(colorConstraints, 100, GridBackgroundFill.PrimaryColor);

            // Goes through the AddChild override, so the series also lands in Data.
            AddChild(dataSeries);

            // With the default range of 0 to 100 each interval is (100 - 0) / 10 = 10, which makes
            // the ShouldSerialize interval checks return false for a new chart.
            _horizontalAxisInterval = (_horizontalAxisMax - _horizontalAxisMin) / 10;
            _verticalAxisInterval = (_verticalAxisMax - _verticalAxisMin) / 10;

           // The help descriptor is added after the series; HelpInformation finds it again by
           // type, not by position.
           AddChild(new HelpInformationDescriptor());
        }

        /// <summary>
        /// Copy constructor. Field initializers run first and are then overwritten one by one;
        /// gradients are cloned, colours, line styles and titles are rebuilt through their
        /// constructors, and numbers are assigned.
        /// </summary>
        private XYChartViewDescriptor(XYChartViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            // A new LocalizedString built from the source title, so the two descriptors do not
            // hold the same title object.
            _title = new LocalizedString(descriptor._title);
            _titleSize = descriptor._titleSize;
            _titleColor = descriptor._titleColor;

            // Cloned so that later changes to one descriptor's gradient do not reach the other.
            _backgroundFill = descriptor._backgroundFill.Clone();
            _borderFill = descriptor._borderFill.Clone();
            _borderThickness = descriptor._borderThickness;

            _horizontalAxisTitle = new LocalizedString(descriptor._horizontalAxisTitle);
            _horizonalAxisColor = new SerializableColor(descriptor._horizonalAxisColor);
            _horizontalAxisMin = descriptor._horizontalAxisMin;
            _horizontalAxisMax = descriptor._horizontalAxisMax;
            _horizontalAxisInterval = descriptor._horizontalAxisInterval;
            _horizonalAxisMarkerLength = descriptor._horizonalAxisMarkerLength;
            _horizonalAxisMarkerThickness = descriptor._horizonalAxisMarkerThickness;
            // Only NumberFormatType and Precision are passed to the new format; any other state of
            // the source format is not carried over.
            _horizontalAxisNumberFormat = new NumberFormat(descriptor._horizontalAxisNumberFormat.NumberFormatType,
                descriptor._horizontalAxisNumberFormat.Precision);
            _horizontalAxisTextSize = descriptor._horizontalAxisTextSize;
            // The axis title size is shared by both axes, so it is copied once, here in the
            // horizontal block.
            _axisTitleSize = descriptor._axisTitleSize;
            _horizontalAxisShowAxisLine = descriptor._horizontalAxisShowAxisLine;

            _verticalAxisTitle = new LocalizedString(descriptor._verticalAxisTitle);
            _verticalAxisColor = new SerializableColor(descriptor._verticalAxisColor);
            _verticalAxisMin = descriptor._verticalAxisMin;
            _verticalAxisMax = descriptor._verticalAxisMax;
            _verticalAxisInterval = descriptor._verticalAxisInterval;
            _verticalAxisMarkerLength = descriptor._verticalAxisMarkerLength;
            _verticalAxisMarkerThickness = descriptor._verticalAxisMarkerThickness;
            _verticalAxisNumberFormat = new NumberFormat(descriptor._verticalAxisNumberFormat.NumberFormatType,
                descriptor._verticalAxisNumberFormat.Precision);
            _verticalAxisTextSize = descriptor._verticalAxisTextSize;
            _verticalAxisShowAxisLine = descriptor._verticalAxisShowAxisLine;

            _gridBorderColor = new SerializableColor(descriptor._gridBorderColor);
            _gridBackgroundFill = descriptor._gridBackgroundFill.Clone();
            _gridLineColor = new SerializableColor(descriptor._gridLineColor);

            _gridLineThickness = descriptor._gridLineThickness;
            _gridBorderThickness = descriptor._gridBorderThickness;

           // Line styles are rebuilt from the source objects through SerializableLineStyle's
           // constructor.
           _gridBorderStyle = new SerializableLineStyle(descriptor._gridBorderStyle);
            _gridLineStyle = new SerializableLineStyle(descriptor._gridLineStyle);

            // Legend settings; only the background fill is cloned, while the position, both
            // colours and the text size are assigned directly.
            _legendPosition = descriptor._legendPosition;
            _legendTextColor = descriptor._legendTextColor;
            _legendBorderColor = descriptor._legendBorderColor;
            _legendBackgroundFill = descriptor._legendBackgroundFill.Clone();
            _legendTextSize = descriptor._legendTextSize;

            // Data on the source is built lazily from its DataSeries children. Each series is
            // copied through DataSeries' copy constructor and added through AddChild, so it also
            // enters this descriptor's Data.
            foreach (DataSeries data in descriptor.Data)
            {
                AddChild(new DataSeries(data));
            }

            // The help child is rebuilt from the source's help descriptor and added after the
            // series, the same order the public constructor uses.
            AddChild(new HelpInformationDescriptor(descriptor.HelpInformation));
        }

        /// <summary>
        /// A constructor to use for deserialization by JSON.
        /// </summary>
        [JsonConstructor]
        public XYChartViewDescriptor()
        {

        }


        #region ISerializable Constructor
        /// <summary>
        /// Create a <see cref="XYChartViewDescriptor"/> by deserializing data.
        /// </summary>
        protected XYChartViewDescriptor(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // The `as` cast yields null when the streaming context is not a
            // ToolKitDocumentSerializationContext; the bounds branch below handles that case.
            var toolKitDocContext = context.Context as ToolKitDocumentSerializationContext;
             
            // Each key read here must equal the key written in GetObjectData; renaming one side
            // alone makes GetDouble or Get fail to find the value.
            _backgroundFill = info.Get<SerializableGradient>("_backgroundFill");
            _borderFill = info.Get<SerializableGradient>("_borderFill");
            _borderThickness = info.GetDouble("_borderThickness");

            _gridBackgroundFill = info.Get<SerializableGradient>("_gridBackgroundFill");
            _gridLineColor = info.Get<SerializableColor>("_gridLineColor");
            _gridLineStyle = info.Get<SerializableLineStyle>("_gridLineStyle");
            _gridLineThickness = info.GetDouble("_gridLineThickness");

            _gridBorderColor = info.Get<SerializableColor>("_gridBorderColor");
            _gridBorderThickness = info.GetDouble("_gridBorderThickness");
            _gridBorderStyle = info.Get<SerializableLineStyle>("_gridBorderStyle");

            // Titles and axis values are read in the same groups that GetObjectData writes them
            // in; order does not matter to SerializationInfo, which looks values up by name.
            _title = info.Get<LocalizedString>("_title");
            _titleColor = info.Get<SerializableColor>("_titleColor");
            _titleSize = info.GetDouble("_titleSize");
            _axisTitleSize = info.GetDouble("_axisTitleSize");

            _horizontalAxisTitle = info.Get<LocalizedString>("_horizontalAxisTitle");
            _horizontalAxisMin = info.GetDouble("_horizontalAxisMin");
            _horizontalAxisMax = info.GetDouble("_horizontalAxisMax");
            _horizontalAxisInterval = info.GetDouble("_horizontalAxisInterval");
            _horizonalAxisColor = info.Get<SerializableColor>("_horizonalAxisColor");
            _horizonalAxisMarkerLength = info.GetDouble("_horizonalAxisMarkerLength");
            _horizonalAxisMarkerThickness = info.GetDouble("_horizonalAxisMarkerThickness");
            _horizontalAxisNumberFormat = info.Get<NumberFormat>("_horizontalAxisNumberFormat");
            _horizontalAxisTextSize = info.GetDouble("_horizontalAxisTextSize");
            _horizontalAxisShowAxisLine = info.GetBoolean("_horizontalAxisShowAxisLine");

            _verticalAxisTitle = info.Get<LocalizedString>("_verticalAxisTitle");
            _verticalAxisMin = info.GetDouble("_verticalAxisMin");
            _verticalAxisMax = info.GetDouble("_verticalAxisMax");
            _verticalAxisInterval = info.GetDouble("_verticalAxisInterval");
            _verticalAxisColor = info.Get<SerializableColor>("_verticalAxisColor");
            _verticalAxisMarkerLength = info.GetDouble("_verticalAxisMarkerLength");
            _verticalAxisMarkerThickness = info.GetDouble("_verticalAxisMarkerThickness");
            _verticalAxisNumberFormat = info.Get<NumberFormat>("_verticalAxisNumberFormat");
            _verticalAxisTextSize = info.GetDouble("_verticalAxisTextSize");
            _verticalAxisShowAxisLine = info.GetBoolean("_verticalAxisShowAxisLine");

            // The legend position is read back through the generic Get as the enum type.
            _legendPosition = info.Get<LegendPosition>("_legendPosition");
            _legendTextColor = info.Get<SerializableColor>("_legendTextColor");
            _legendBorderColor = info.Get<SerializableColor>("_legendBorderColor");
            _legendBackgroundFill = info.Get<SerializableGradient>("_legendBackgroundFill");
            _legendTextSize = info.GetDouble("_legendTextSize");


            // With no toolkit context, or a context whose Version is at least 0x44, the bounds are
            // read as a SerializableBounds under "Bounds". Otherwise the context's
            // LegacyUIDeserializer converts the "Bounds" entry. The null test comes first, so the
            // Version check never runs on a null context.
            if (toolKitDocContext == null || toolKitDocContext.Version >= 0x44)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                _bounds = toolKitDocContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            }
        }

        /// <summary>
        /// Runs the base class's end-of-deserialization step first and then calls
        /// AddHelpInformationDescriptor.
        /// </summary>
        public override void DeserializationFinished()
        {
            base.DeserializationFinished();
            AddHelpInformationDescriptor();

        }
        #endregion

        #region ISerializable Serializer
        /// <summary>
        /// Serialize.
        /// </summary>
        /// <param name="info">Serialized data member container.</param>
        /// <param name="context">Serialized data member description.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data goes in first. All values below go in under names that the
            // SerializationInfo constructor reads back one for one.
            base.GetObjectData(info, context);

            info.AddValue("_backgroundFill", _backgroundFill);
            info.AddValue("_borderFill", _borderFill);
            info.AddValue("_borderThickness", _borderThickness);

            info.AddValue("_gridBackgroundFill", _gridBackgroundFill);
            info.AddValue("_gridLineColor", _gridLineColor);
            info.AddValue("_gridLineThickness", _gridLineThickness);
            // Line thickness is written before line style here, while the constructor reads them
            // the other way round; only the key names have to match.
            info.AddValue("_gridLineStyle", _gridLineStyle);

            info.AddValue("_gridBorderColor", _gridBorderColor);
            info.AddValue("_gridBorderThickness", _gridBorderThickness);
            info.AddValue("_gridBorderStyle", _gridBorderStyle);

            info.AddValue("_title", _title);
            info.AddValue("_titleColor", _titleColor);
            info.AddValue("_titleSize", _titleSize);
            info.AddValue("_axisTitleSize", _axisTitleSize);

            info.AddValue("_horizontalAxisTitle", _horizontalAxisTitle);
            info.AddValue("_horizontalAxisMin", _horizontalAxisMin);
            info.AddValue("_horizontalAxisMax", _horizontalAxisMax);
            info.AddValue("_horizontalAxisInterval", _horizontalAxisInterval);
            info.AddValue("_horizonalAxisColor", _horizonalAxisColor);
            info.AddValue("_horizonalAxisMarkerLength", _horizonalAxisMarkerLength);
            info.AddValue("_horizonalAxisMarkerThickness", _horizonalAxisMarkerThickness);
            info.AddValue("_horizontalAxisNumberFormat", _horizontalAxisNumberFormat);
            info.AddValue("_horizontalAxisTextSize", _horizontalAxisTextSize);
            info.AddValue("_horizontalAxisShowAxisLine", _horizontalAxisShowAxisLine);

            info.AddValue("_verticalAxisTitle", _verticalAxisTitle);
            info.AddValue("_verticalAxisMin", _verticalAxisMin);
            info.AddValue("_verticalAxisMax", _verticalAxisMax);
            info.AddValue("_verticalAxisInterval", _verticalAxisInterval);
            info.AddValue("_verticalAxisColor", _verticalAxisColor);
            info.AddValue("_verticalAxisMarkerLength", _verticalAxisMarkerLength);
            info.AddValue("_verticalAxisMarkerThickness", _verticalAxisMarkerThickness);
            info.AddValue("_verticalAxisNumberFormat", _verticalAxisNumberFormat);
            info.AddValue("_verticalAxisTextSize", _verticalAxisTextSize);
            info.AddValue("_verticalAxisShowAxisLine", _verticalAxisShowAxisLine);

            info.AddValue("_legendPosition", _legendPosition);
            info.AddValue("_legendTextColor", _legendTextColor);
            info.AddValue("_legendBorderColor", _legendBorderColor);
            info.AddValue("_legendBackgroundFill", _legendBackgroundFill);
            info.AddValue("_legendTextSize", _legendTextSize);


            // Always written as a SerializableBounds, which is the form the reading constructor
            // takes for a null context or a Version of at least 0x44.
            info.AddValue("Bounds", _bounds);
          
        }
        #endregion

        /// <summary>
        /// Names Title as the descriptor's default property.
        /// </summary>
        public string DefaultPropertyName { get { return "Title"; } }

        /// <summary>
        /// Position part of _bounds.
        /// </summary>
        public SerializablePoint Location
        {
            get
            {
                return _bounds.Location;
            }
            set
            {
                // The operation is built before the assignment so it records the current bounds as
                // the old value. The new value pairs the requested location with the current Size.
                EditBoundsOperation operation = new EditBoundsOperation(this, "Location", _bounds,
                    new SerializableBounds(value, Size));
                // Only the location part is changed; the size stays as it was.
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Size part of _bounds, changed the same way as Location.
        /// </summary>
        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                // Captures the current bounds, and new bounds made from the current Location and
                // the requested size, before _bounds is changed.
                EditBoundsOperation operation = new EditBoundsOperation(this, "Size", _bounds,
                    new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The first child of type HelpInformationDescriptor, or null if there is none.
        /// </summary>
        public HelpInformationDescriptor HelpInformation =>
            (HelpInformationDescriptor)Children.FirstOrDefault(child => child is HelpInformationDescriptor);

        /// <summary>
        /// Live collection of the DataSeries children.
        /// </summary>
        public ObservableCollection<DataSeries> Data
        {
            get
            {
                // Built once, on first read, by copying the DataSeries children in their current
                // order. AddChild and RemoveChild keep it up to date after that.
                if (_data == null)
                {
                    _data = new ObservableCollection<DataSeries>();
                    foreach (DataSeries dataSeries in Children.OfType<DataSeries>())
                    {
                        _data.Add(dataSeries);
                    }
                }

                return _data;
            }
        }

        /// <summary>
        /// Setting a fill records an EditGradientOperation rather than the generic EditOperation
        /// used for plain values.
        /// </summary>
        public SerializableGradient BackgroundFill
        {
            get { return _backgroundFill; }
            set
            {
                // Captures the old value before the field changes; if the order were swapped, the
                // operation's old and new values would be the same.
                EditGradientOperation editOperation = new EditGradientOperation(this, "BackgroundFill", _backgroundFill, value);
                _backgroundFill = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// True when the current fill differs from the default gradient according to
        /// SerializableGradient's Equals.
        /// </summary>
        private bool ShouldSerializeBackgroundFill()
        {
            return !BackgroundFill.Equals(BackgroundDefaultFill);
        }

        /// <summary>
        /// Same test for the border fill against BorderDefaultFill.
        /// </summary>
        private bool ShouldSerializeBorderFill()
        {
            return !BorderFill.Equals(BorderDefaultFill);
        }

        public SerializableGradient BorderFill 
        {
            get { return _borderFill; }
            set
            {
                var operation = new EditGradientOperation(this, "BorderFill", _borderFill, value);
                _borderFill = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Border thickness.
        /// </summary>
        public double BorderThickness 
        {
            get { return _borderThickness; }
            set
            {
                // Negative values throw before any operation is created, so the field keeps its
                // value and no change is signalled. Zero passes.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "BorderThickness", _borderThickness, value);
                _borderThickness = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableGradient GridBackgroundFill 
        {
            get { return _gridBackgroundFill; }
            set
            {
                EditGradientOperation editOperation = new EditGradientOperation(this, "GridBackgroundFill", _gridBackgroundFill, value);
                _gridBackgroundFill = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// True when the grid fill differs from GridBackgroundDefaultFill.
        /// </summary>
        private bool ShouldSerializeGridBackgroundFill()
        {
            return !GridBackgroundFill.Equals(GridBackgroundDefaultFill);
        }

        public SerializableColor GridLineColor 
        {
            get { return _gridLineColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "GridLineColor", _gridLineColor, value);
                _gridLineColor = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// True when the grid line colour differs from GridLineDefaultColor.
        /// </summary>
        private bool ShouldSerializeGridLineColor()
        {
            return !GridLineColor.Equals(GridLineDefaultColor);
        }

        public SerializableColor GridBorderColor 
        {
            get { return _gridBorderColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "GridBorderColor", _gridBorderColor, value);
                _gridBorderColor = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// True when the grid border colour differs from GridBorderDefaultColor.
        /// </summary>
        private bool ShouldSerializeGridBorderColor()
        {
            return !GridBorderColor.Equals(GridBorderDefaultColor);
        }

        public double GridBorderThickness 
        {
            get { return _gridBorderThickness; }
            set
            {
                // Rejects values below zero and accepts 0, the default.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "GridBorderThickness", _gridBorderThickness, value);
                _gridBorderThickness = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableLineStyle GridBorderStyle 
        {
            get { return _gridBorderStyle; }
            set
            {
                var operation = new EditOperation<SerializableLineStyle>(this, "GridBorderStyle", _gridBorderStyle, value);
                _gridBorderStyle = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Compares only the LineStyle member, so any style whose LineStyle equals Solid counts as
        /// the default.
        /// </summary>
        private bool ShouldSerializeGridBorderStyle()
        {
            return !GridBorderStyle.LineStyle.Equals(GridBorderStyleDefault.LineStyle);
        }

        public double GridLineThickness 
        {
            get { return _gridLineThickness; }
            set
            {
                // Rejects values below zero; 0 is accepted.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "GridLineThickness", _gridLineThickness, value);
                _gridLineThickness = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableLineStyle GridLineStyle 
        {
            get { return _gridLineStyle; }
            set
            {
                var operation = new EditOperation<SerializableLineStyle>(this, "GridLineStyle", _gridLineStyle, value);
                _gridLineStyle = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeGridLineStyle()
        {
            // Counts as the default whenever the LineStyle member equals Dot.
            return !GridLineStyle.LineStyle.Equals(GridLineStyleDefault.LineStyle);
        }

        /// <summary>
        /// Replacing the title records an EditOperation; AssignLocalizationIndices and
        /// ClearLocalizationIndices also change it through this setter.
        /// </summary>
        public LocalizedString Title
        {
            get => _title;
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "Title", _title, value);
                _title = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor TitleColor 
        {
            get { return _titleColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "TitleColor", _titleColor, value);
                _titleColor = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// True when the title colour differs from TitleDefaultColor.
        /// </summary>
        private bool ShouldSerializeTitleColor()
        {
            return !TitleColor.Equals(TitleDefaultColor);
        }

        /// <summary>
        /// No range check here, unlike the thickness setters.
        /// </summary>
        public double TitleSize 
        {
            get { return _titleSize; }
            set
            {
                var operation = new EditOperation<double>(this, "TitleSize", _titleSize, value);
                _titleSize = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// One size used for both axis titles.
        /// </summary>
        public double AxisTitleSize
        {
            get { return _axisTitleSize; }
            set
            {
                var operation = new EditOperation<double>(this, "AxisTitleSize", _axisTitleSize, value);
                _axisTitleSize = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString HorizontalAxisTitle
        {
            get => _horizontalAxisTitle;
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "HorizontalAxisTitle", _horizontalAxisTitle, value);
                _horizontalAxisTitle = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Changing the minimum or maximum leaves the interval alone. For example, with min 0, max
        /// 200 and an interval still at 10, the range divided by 10 is 20, so
        /// ShouldSerializeHorizontalAxisInterval returns true.
        /// </summary>
        public double HorizontalAxisMin 
        {
            get { return _horizontalAxisMin; }
            set
            {
                var operation = new EditOperation<double>(this, "HorizontalAxisMin", _horizontalAxisMin, value);
                _horizontalAxisMin = value;
                SignalPropertyChanged(operation);
            }
        }

        public double HorizontalAxisMax 
        {
            get { return _horizontalAxisMax; }
            set
            {
                var operation = new EditOperation<double>(this, "HorizontalAxisMax", _horizontalAxisMax, value);
                _horizontalAxisMax = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Spacing between horizontal axis divisions.
        /// </summary>
        public double HorizontalAxisInterval
        {
            get { return _horizontalAxisInterval; }
            set
            {
                // Negative values throw with nothing changed; 0 is accepted.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }
                var operation = new EditOperation<double>(this, "HorizontalAxisInterval", _horizontalAxisInterval, value);
                _horizontalAxisInterval = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Exact double comparison with a tenth of the range: min 0, max 100 and interval 10 gives
        /// false; interval 12.5 gives true.
        /// </summary>
        private bool ShouldSerializeHorizontalAxisInterval()
        {
            return !(HorizontalAxisInterval == (HorizontalAxisMax - HorizontalAxisMin) / 10);
        }

        public SerializableColor HorizontalAxisColor 
        {
            get { return _horizonalAxisColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "HorizontalAxisColor", _horizonalAxisColor, value);
                _horizonalAxisColor = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// True when the axis colour differs from HorizontalAxisDefaultColor.
        /// </summary>
        private bool ShouldSerializeHorizontalAxisColor()
        {
            return (!HorizontalAxisColor.Equals(HorizontalAxisDefaultColor));
        }

        public double HorizontalAxisMarkerLength 
        {
            get { return _horizonalAxisMarkerLength; }
            set
            {
                // Negative lengths throw before any change; 0 is allowed.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "HorizontalAxisMarkerLength", _horizonalAxisMarkerLength, value);
                _horizonalAxisMarkerLength = value;
                SignalPropertyChanged(operation);
            }
        }

        public double HorizontalAxisMarkerThickness 
        {
            get { return _horizonalAxisMarkerThickness; }
            set
            {
                // Negative thickness throws before any change; 0 is allowed.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "HorizontalAxisMarkerThickness", _horizonalAxisMarkerThickness, value);
                _horizonalAxisMarkerThickness = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat HorizontalAxisNumberFormat 
        {
            get { return _horizontalAxisNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, "HorizontalAxisNumberFormat", _horizontalAxisNumberFormat, value);
                _horizontalAxisNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Two formats count as equal when their ToString results match, not through Equals.
        /// </summary>
        private bool ShouldSerializeHorizontalAxisNumberFormat()
        {
            return (!HorizontalAxisNumberFormat.ToString().Equals(HorizontalAxisDefaultNumberFormat.ToString()));
        }

        public double HorizontalAxisTextSize 
        {
            get { return _horizontalAxisTextSize; }
            set
            {
                var operation = new EditOperation<double>(this, "HorizontalAxisTextSize", _horizontalAxisTextSize, value);
                _horizontalAxisTextSize = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The operation is named "ShowHorizontalAxisLine", after the property, while the JSON key
        /// is "HorizontalAxisShowAxisLine".
        /// </summary>
        public bool ShowHorizontalAxisLine 
        {
            get { return _horizontalAxisShowAxisLine; }
            set
            {
                var operation = new EditOperation<bool>(this, "ShowHorizontalAxisLine", _horizontalAxisShowAxisLine, value);
                _horizontalAxisShowAxisLine = value;
                SignalPropertyChanged(operation);
            }
        }
        public LocalizedString VerticalAxisTitle
        {
            get => _verticalAxisTitle;
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "VerticalAxisTitle", _verticalAxisTitle, value);
                _verticalAxisTitle = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Like the horizontal minimum, this does not update the interval.
        /// </summary>
        public double VerticalAxisMin 
        {
            get { return _verticalAxisMin; }
            set
            {
                var operation = new EditOperation<double>(this, "VerticalAxisMin", _verticalAxisMin, value);
                _verticalAxisMin = value;
                SignalPropertyChanged(operation);
            }
        }

        public double VerticalAxisMax 
        {
            get { return _verticalAxisMax; }
            set
            {
                var operation = new EditOperation<double>(this, "VerticalAxisMax", _verticalAxisMax, value);
                _verticalAxisMax = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Spacing between vertical axis divisions.
        /// </summary>
        public double VerticalAxisInterval
        {
            get { return _verticalAxisInterval; }
            set
            {
                // Negative values throw with nothing changed; 0 passes.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }
                var operation = new EditOperation<double>(this, "VerticalAxisInterval", _verticalAxisInterval, value);
                _verticalAxisInterval = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Same rule as the horizontal check: with the range 0 to 100, an interval of exactly 10
        /// gives false.
        /// </summary>
        private bool ShouldSerializeVerticalAxisInterval()
        {
            return !(VerticalAxisInterval == (VerticalAxisMax - VerticalAxisMin) / 10);
        }

        public SerializableColor VerticalAxisColor 
        {
            get { return _verticalAxisColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "VerticalAxisColor", _verticalAxisColor, value);
                _verticalAxisColor = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeVerticalAxisColor()
        {
            // True when the vertical axis colour differs from VerticalAxisDefaultColor.
            return (!VerticalAxisColor.Equals(VerticalAxisDefaultColor));
        }

        public double VerticalAxisMarkerLength 
        {
            get { return _verticalAxisMarkerLength; }
            set
            {
                // Rejects negative lengths only.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "VerticalAxisMarkerLength", _verticalAxisMarkerLength, value);
                _verticalAxisMarkerLength = value;
                SignalPropertyChanged(operation);
            }
        }

        public double VerticalAxisMarkerThickness 
        {
            get { return _verticalAxisMarkerThickness; }
            set
            {
                // Rejects negative thickness only.
                if (value < 0)
                    throw new ArgumentException("Positive number required.");
                var operation = new EditOperation<double>(this, "VerticalAxisMarkerThickness", _verticalAxisMarkerThickness, value);
                _verticalAxisMarkerThickness = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat VerticalAxisNumberFormat 
        {
            get { return _verticalAxisNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, "VerticalAxisNumberFormat", _verticalAxisNumberFormat, value);
                _verticalAxisNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeVerticalAxisNumberFormat()
        {
            // Compared through ToString, like the horizontal format.
            return (!VerticalAxisNumberFormat.ToString().Equals(VerticalAxisDefaultNumberFormat.ToString()));
        }

        public double VerticalAxisTextSize 
        {
            get { return _verticalAxisTextSize; }
            set
            {
                var operation = new EditOperation<double>(this, "VerticalAxisTextSize", _verticalAxisTextSize, value);
                _verticalAxisTextSize = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The operation is named after the property, "ShowVerticalAxisLine".
        /// </summary>
        public bool ShowVerticalAxisLine 
        {
            get { return _verticalAxisShowAxisLine; }
            set
            {
                var operation = new EditOperation<bool>(this, "ShowVerticalAxisLine", _verticalAxisShowAxisLine, value);
                _verticalAxisShowAxisLine = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Where the legend is placed; written to JSON as the enum member's name.
        /// </summary>
        public LegendPosition LegendPosition
        {
            get
            {
                return _legendPosition;
            }
            set
            {
                var operation = new EditOperation<LegendPosition>(this, "LegendPosition", _legendPosition, value);
                _legendPosition = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor LegendTextColor 
        {
            get { return _legendTextColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "LegendTextColor", _legendTextColor, value);
                _legendTextColor = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeLegendTextColor()
        {
            // True when the legend text colour differs from LegendTextDefaultColor.
            return !LegendTextColor.Equals(LegendTextDefaultColor);
        }

        public SerializableColor LegendBorderColor 
        {
            get { return _legendBorderColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "LegendBorderColor", _legendBorderColor, value);
                _legendBorderColor = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeLegendBorderColor()
        {
            // True when the legend border colour differs from LegendBorderDefaultColor.
            return !LegendBorderColor.Equals(LegendBorderDefaultColor);
        }

        public SerializableGradient LegendBackgroundFill 
        {
            get { return _legendBackgroundFill; }
            set
            {
                EditGradientOperation editOperation = new EditGradientOperation(this, "LegendBackgroundFill", _legendBackgroundFill, value);
                _legendBackgroundFill = value;
                SignalPropertyChanged(editOperation);
            }
        }

        private bool ShouldSerializeLegendBackgroundFill()
        {
            // True when the legend fill differs from LegendBackgroundDefaultFill.
            return !LegendBackgroundFill.Equals(LegendBackgroundDefaultFill);
        }

        /// <summary>
        /// No range check is applied here against LegendTextMinimumSize or LegendTextMaximumSize.
        /// </summary>
        public double LegendTextSize 
        {
            get { return _legendTextSize; }
            set
            {
                var operation = new EditOperation<double>(this, "LegendTextSize", _legendTextSize, value);
                _legendTextSize = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The base adds the child first. If Data has not been built yet, reading it builds it from
        /// Children, which already holds the new series, so Contains is true and the series is not
        /// added a second time.
        /// </summary>
        public override void AddChild(IToolGraphNode child)
        {
            base.AddChild(child);
            // Only DataSeries children are mirrored into Data; the help descriptor and other nodes
            // are not.
            var dataSeries = child as DataSeries;
            if (dataSeries != null)
            {
                if (!Data.Contains(dataSeries))
                {
                    Data.Add(dataSeries);
                }
            }
        }

        /// <summary>
        /// The base removes the child first, so a Data collection built at this moment already
        /// lacks it, and the Contains check finds nothing to remove.
        /// </summary>
        public override void RemoveChild(IToolGraphNode child)
        {
            base.RemoveChild(child);
            var dataSeries = child as DataSeries;
            if (dataSeries != null)
            {
                if (Data.Contains(dataSeries))
                {
                    Data.Remove(dataSeries);
                }
            }
        }

        /// <summary>
        /// Depends only on the child count. A new chart has one series plus the help descriptor, so
        /// Count is 2 and removal is refused; with three series Count is 4 and removal is allowed.
        /// </summary>
        public override bool CanRemoveChild(IToolGraphNode child)
        {
            // Disallow removing last DataSeries
            return Children.Count > 2;
        }

        /// <summary>
        /// Allowed only if at least two children remain. With 3 series plus help (Count 4),
        /// removing 2 gives 4 &gt; 3, which is allowed; removing 3 gives 4 &gt; 4, which is
        /// refused.
        /// </summary>
        public override bool CanRemoveChildren(IToolGraphNode[] children)
        {
            // Disallow removing the last DataSeries
            return Children.Count > children.Length + 1;
        }


        /// <summary>
        /// Children can never be moved down.
        /// </summary>
        public override bool CanMoveChildDown(IToolGraphNode child)
        {
            return false;
        }

        /// <summary>
        /// Children can never be moved up.
        /// </summary>
        public override bool CanMoveChildUp(IToolGraphNode child)
        {
            return false;
        }

        #region ILocalizable

        /// <summary>
        /// Adds the localization index of each of the three titles, in the order title, horizontal
        /// axis, vertical axis.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Title.LocalizationIndex);
            indices.Add(HorizontalAxisTitle.LocalizationIndex);
            indices.Add(VerticalAxisTitle.LocalizationIndex);
        }

        /// <summary>
        /// Replaces each title with a new LocalizedString that keeps the default text and takes an
        /// index from LocalizationProvider. Each assignment goes through its setter, so this
        /// produces three separate edit operations and three change signals.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Title = new LocalizedString(Title.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Title.DefaultText));
            HorizontalAxisTitle = new LocalizedString(HorizontalAxisTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, HorizontalAxisTitle.DefaultText));
            VerticalAxisTitle = new LocalizedString(VerticalAxisTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, VerticalAxisTitle.DefaultText));
        }

        /// <summary>
        /// Rebuilds each title from its default text alone, again through the setters, so each
        /// change is recorded and signalled.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            Title = new LocalizedString(Title.DefaultText);
            HorizontalAxisTitle = new LocalizedString(HorizontalAxisTitle.DefaultText);
            VerticalAxisTitle = new LocalizedString(VerticalAxisTitle.DefaultText);
        }

        #endregion

        #region ISearchable

        /// <summary>
        /// Resource key for this node's image; every searchable property below uses it.
        /// </summary>
        public string ImageResourceKey => "XYChartTreeXAML";

        /// <summary>
        /// Passes the title's text and the fallback label "[XY Chart]" to GetDisplayName.
        /// </summary>
        public string DisplayName => GetDisplayName(Title.ToString(), "[XY Chart]");

        /// <summary>
        /// Returns five entries: the three titles in the Identifier category, and the help text and
        /// help link in the Help category. Each setter lambda writes through the matching property,
        /// so a replace made through search is recorded and signalled like any other edit.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Title), () => Title, (value) => Title = value,
                    ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(HorizontalAxisTitle), () => HorizontalAxisTitle,
                    (value) => HorizontalAxisTitle = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(VerticalAxisTitle), () => VerticalAxisTitle,
                    (value) => VerticalAxisTitle = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description,
                    (value) => HelpInformation.Description = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink,
                    (value) => HelpInformation.HelpLink = value, ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help)
            };
        }

        /// <summary>
        /// Setting it signals a change by name only; no edit operation is created, so it is not
        /// recorded the way the chart settings are.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }
        #endregion
        /// <summary>
        /// Only the title, location, size and IsShared are handed to the renderer's RenderXYChart;
        /// none of the other settings are passed here.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderXYChart(Title, Location, Size, IsShared);
        }
    }
}
