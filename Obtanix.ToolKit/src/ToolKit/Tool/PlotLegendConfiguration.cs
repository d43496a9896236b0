/*
 * Holds the layout of an eighteen-column plot legend: for each column a visibility flag, a display
 * position and a width. These live in private fields that Json.NET reads and writes directly, and
 * are exposed through setters that raise PropertyChanged. Two static factories start from the
 * field defaults and hide chosen columns. DeepCopy clones every field, Equals compares them all,
 * and Update pushes another instance's values in through the setters so that listeners hear only
 * of values that differ. IsValid rejects positions that repeat or that equal the column count.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Serializable opens the class to runtime serialization such as BinaryFormatter.
    /// MemberSerialization.OptIn limits JSON to members marked JsonProperty, and only the private
    /// fields carry that mark. So the public properties and the event are never written. Reading
    /// JSON fills the fields without running any setter, so no PropertyChanged fires during
    /// deserialization.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PlotLegendConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// The field target puts NonSerialized on the event's compiler-generated backing field.
        /// Runtime serialization therefore skips the subscriber list, and a deserialized instance
        /// starts with no handlers. Json.NET ignores the event anyway under OptIn.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is both the column count and the first out-of-range position. Positions run from 0
        /// to 17 across the eighteen column groups below, IsValid treats a position equal to 18 as
        /// invalid, and UpdateDisplayIndexes scans from 17 down to 0. Adding or removing a column
        /// means changing this value together with the field defaults, the copy constructor,
        /// Update, IsValid, Equals, DisplayIndexesEquals and the UpdateDisplayIndexes chain.
        /// </summary>
        private const uint NumberOfColumns = 18;

        #region Show
        /// <summary>
        /// Every column follows the same three-field pattern of Visible, DisplayIndex and Width.
        /// Each JSON key is given explicitly, so renaming a field or property leaves saved files
        /// readable as long as the PropertyName string stays the same. By default every column is
        /// visible and takes positions 0 through 17 in declaration order with no repeats, so a
        /// freshly constructed instance passes IsValid.
        /// </summary>
        [JsonProperty(PropertyName = "ShowVisible")]
        private bool _showVisible = true;

        /// <summary>
        /// For IsValid to return true, the positions across all eighteen columns must be distinct
        /// and none may equal NumberOfColumns. A key missing from the JSON leaves this initializer
        /// value in place, because the parameterless constructor runs before the fields are filled.
        /// </summary>
        [JsonProperty(PropertyName = "ShowDisplayIndex")]
        private uint _showDisplayIndex = 0;

        /// <summary>
        /// Widths are doubles, and this class applies no range check to them. The default widths
        /// differ per column and add up to 790 across all eighteen, for example 35 here, 30 for
        /// bold and 20 for color.
        /// </summary>
        [JsonProperty(PropertyName = "ShowWidth")]
        private double _showWidth = 35;
        #endregion

        #region Bold
        [JsonProperty(PropertyName = "BoldVisible")]
        private bool _boldVisible = true;

        [JsonProperty(PropertyName = "BoldDisplayIndex")]
        private uint _boldDisplayIndex = 1;

        [JsonProperty(PropertyName = "BoldWidth")]
        private double _boldWidth = 30;
        #endregion

        #region Color
        [JsonProperty(PropertyName = "ColorVisible")]
        private bool _colorVisible = true;

        [JsonProperty(PropertyName = "ColorDisplayIndex")]
        private uint _colorDisplayIndex = 2;

        [JsonProperty(PropertyName = "ColorWidth")]
        private double _colorWidth = 20;
        #endregion

        #region Source
        [JsonProperty(PropertyName = "SourceVisible")]
        private bool _sourceVisible = true;

        [JsonProperty(PropertyName = "SourceDisplayIndex")]
        private uint _sourceDisplayIndex = 3;

        [JsonProperty(PropertyName = "SourceWidth")]
        private double _sourceWidth = 45;
        #endregion

        #region Name
        [JsonProperty(PropertyName = "NameVisible")]
        private bool _nameVisible = true;

        [JsonProperty(PropertyName = "NameDisplayIndex")]
        private uint _nameDisplayIndex = 4;

        [JsonProperty(PropertyName = "NameWidth")]
        private double _nameWidth = 40;
        #endregion

        #region Parameter Name
        /// <summary>
        /// The field and its JSON key use the short form ParamName, while the public properties are
        /// named ParameterNameVisible, ParameterNameDisplayIndex and ParameterNameWidth. Code that
        /// maps JSON keys to property names must not assume they match.
        /// </summary>
        [JsonProperty(PropertyName = "ParamNameVisible")]
        private bool _paramNameVisible = true;

        [JsonProperty(PropertyName = "ParamNameDisplayIndex")]
        private uint _paramNameDisplayIndex = 5;

        /// <summary>
        /// At 100 this is the widest default column. The next widest are the scale position column
        /// at 80 and the change-per-second column at 70.
        /// </summary>
        [JsonProperty(PropertyName = "ParamNameWidth")]
        private double _paramNameWidth = 100;
        #endregion

        #region Value
        [JsonProperty(PropertyName = "ValueVisible")]
        private bool _valueVisible = true;

        [JsonProperty(PropertyName = "ValueDisplayIndex")]
        private uint _valueDisplayIndex = 6;

        [JsonProperty(PropertyName = "ValueWidth")]
        private double _valueWidth = 35;
        #endregion

        #region Units
        [JsonProperty(PropertyName = "UnitsVisible")]
        private bool _unitsVisible = true;

        [JsonProperty(PropertyName = "UnitsDisplayIndex")]
        private uint _unitsDisplayIndex = 7;

        [JsonProperty(PropertyName = "UnitsWidth")]
        private double _unitsWidth = 35;
        #endregion

        #region ScaleLow
        [JsonProperty(PropertyName = "ScaleLowVisible")]
        private bool _scaleLowVisible = true;

        [JsonProperty(PropertyName = "ScaleLowDisplayIndex")]
        private uint _scaleLowDisplayIndex = 8;

        [JsonProperty(PropertyName = "ScaleLowWidth")]
        private double _scaleLowWidth = 60;
        #endregion

        #region ScaleHigh
        [JsonProperty(PropertyName = "ScaleHighVisible")]
        private bool _scaleHighVisible = true;

        [JsonProperty(PropertyName = "ScaleHighDisplayIndex")]
        private uint _scaleHighDisplayIndex = 9;

        [JsonProperty(PropertyName = "ScaleHighWidth")]
        private double _scaleHighWidth = 65;
        #endregion

        #region Yaxis1
        /// <summary>
        /// Y1 and Y2 share the narrowest default width, 20, with the color column.
        /// </summary>
        [JsonProperty(PropertyName = "Y1Visible")]
        private bool _y1Visible = true;

        [JsonProperty(PropertyName = "Y1DisplayIndex")]
        private uint _y1DisplayIndex = 10;

        [JsonProperty(PropertyName = "Y1Width")]
        private double _y1Width = 20;
        #endregion

        #region Yaxis2
        [JsonProperty(PropertyName = "Y2Visible")]
        private bool _y2Visible = true;

        [JsonProperty(PropertyName = "Y2DisplayIndex")]
        private uint _y2DisplayIndex = 11;

        [JsonProperty(PropertyName = "Y2Width")]
        private double _y2Width = 20;
        #endregion

        #region YDelta
        [JsonProperty(PropertyName = "YDeltaVisible")]
        private bool _yDeltaVisible = true;

        [JsonProperty(PropertyName = "YDeltaDisplayIndex")]
        private uint _yDeltaDisplayIndex = 12;

        [JsonProperty(PropertyName = "YDeltaWidth")]
        private double _yDeltaWidth = 45;
        #endregion

        #region Min
        [JsonProperty(PropertyName = "MinVisible")]
        private bool _minVisible = true;

        [JsonProperty(PropertyName = "MinDisplayIndex")]
        private uint _minDisplayIndex = 13;

        [JsonProperty(PropertyName = "MinWidth")]
        private double _minWidth = 30;
        #endregion

        #region Max
        [JsonProperty(PropertyName = "MaxVisible")]
        private bool _maxVisible = true;

        [JsonProperty(PropertyName = "MaxDisplayIndex")]
        private uint _maxDisplayIndex = 14;

        [JsonProperty(PropertyName = "MaxWidth")]
        private double _maxWidth = 30;
        #endregion

        #region Avg
        [JsonProperty(PropertyName = "AvgVisible")]
        private bool _avgVisible = true;

        [JsonProperty(PropertyName = "AvgDisplayIndex")]
        private uint _avgDisplayIndex = 15;

        [JsonProperty(PropertyName = "AvgWidth")]
        private double _avgWidth = 30;
        #endregion

        #region ChangePerSec
        [JsonProperty(PropertyName = "ChangePerSecVisible")]
        private bool _changePerSecVisible = true;

        [JsonProperty(PropertyName = "ChangePerSecDisplayIndex")]
        private uint _changePerSecDisplayIndex = 16;

        [JsonProperty(PropertyName = "ChangePerSecWidth")]
        private double _changePerSecWidth = 70;
        #endregion

        #region ScalePosition
        [JsonProperty(PropertyName = "ScalePositionVisible")]
        private bool _scalePositionVisible = true;

        /// <summary>
        /// The last column takes position 17, one below NumberOfColumns, which completes the 0 to
        /// 17 run of the defaults.
        /// </summary>
        [JsonProperty(PropertyName = "ScalePositionDisplayIndex")]
        private uint _scalePositionDisplayIndex = 17;

        [JsonProperty(PropertyName = "ScalePositionWidth")]
        private double _scalePositionWidth = 80;
        #endregion

        /// <summary>
        /// Json.NET is told to use this constructor. It does nothing itself, so every field keeps
        /// its initializer value until the serializer overwrites the ones present in the JSON. The
        /// static factories rely on the same defaults.
        /// </summary>
        [JsonConstructor]
        public PlotLegendConfiguration() { }

        /// <summary>
        /// Copies all fifty-four fields straight from the other instance without going through the
        /// setters, so nothing is signaled. The event is not copied, which leaves the new instance
        /// with no subscribers. Every field is a bool, uint or double, so the copy shares no state
        /// with its source. A null argument throws NullReferenceException on the first read.
        /// </summary>
        private PlotLegendConfiguration(PlotLegendConfiguration other)
        {
            #region Show
            _showVisible = other._showVisible;
            _showDisplayIndex = other._showDisplayIndex;
            _showWidth = other._showWidth;
            #endregion

            #region Bold
            _boldVisible = other._boldVisible;
            _boldDisplayIndex= other._boldDisplayIndex;
            _boldWidth = other._boldWidth;
            #endregion

            #region Color
            _colorVisible= other._colorVisible;
            _colorDisplayIndex = other._colorDisplayIndex;
            _colorWidth = other._colorWidth;
            #endregion

            #region Source
            // The order of assignments within a group differs from the groups above, but this has
            // no effect because plain field writes have no side effects.
            _sourceDisplayIndex = other._sourceDisplayIndex;
            _sourceVisible = other._sourceVisible;
            _sourceWidth = other._sourceWidth;
            #endregion

            #region Name
            _nameDisplayIndex = other._nameDisplayIndex;
            _nameVisible = other._nameVisible;
            _nameWidth = other._nameWidth;
            #endregion

            #region ParamName
            _paramNameDisplayIndex = other._paramNameDisplayIndex;
            _paramNameVisible = other._paramNameVisible;
            _paramNameWidth = other._paramNameWidth;
            #endregion

            #region Value
            _valueDisplayIndex = other._valueDisplayIndex;
            _valueVisible = other._valueVisible;
            _valueWidth = other._valueWidth;
            #endregion

            #region Units
            _unitsDisplayIndex = other._unitsDisplayIndex;
            _unitsVisible = other._unitsVisible;
            _unitsWidth = other._unitsWidth;
            #endregion

            #region ScaleLow
            _scaleLowDisplayIndex = other._scaleLowDisplayIndex;
            _scaleLowVisible = other._scaleLowVisible;
            _scaleLowWidth = other._scaleLowWidth;
            #endregion

            #region ScaleHigh
            _scaleHighDisplayIndex = other._scaleHighDisplayIndex;
            _scaleHighVisible = other._scaleHighVisible;
            _scaleHighWidth = other._scaleHighWidth;
            #endregion

            #region Y1
            _y1DisplayIndex = other._y1DisplayIndex;
            _y1Visible = other._y1Visible;
            _y1Width = other._y1Width;
            #endregion

            #region Y2
            _y2DisplayIndex = other._y2DisplayIndex;
            _y2Visible = other._y2Visible;
            _y2Width = other._y2Width;
            #endregion

            #region YDelta
            _yDeltaDisplayIndex = other._yDeltaDisplayIndex;
            _yDeltaVisible = other._yDeltaVisible;
            _yDeltaWidth = other._yDeltaWidth;
            #endregion

            #region Min
            _minDisplayIndex = other._minDisplayIndex;
            _minVisible = other._minVisible;
            _minWidth = other._minWidth;
            #endregion

            #region Max
            _maxDisplayIndex = other._maxDisplayIndex;
            _maxVisible = other._maxVisible;
            _maxWidth = other._maxWidth;
            #endregion

            #region Avg
            _avgDisplayIndex = other._avgDisplayIndex;
            _avgVisible = other._avgVisible;
            _avgWidth = other._avgWidth;
            #endregion

            #region ChangePerSec
            _changePerSecDisplayIndex = other._changePerSecDisplayIndex;
            _changePerSecVisible = other._changePerSecVisible;
            _changePerSecWidth = other._changePerSecWidth;
            #endregion

            #region ScalePosition
            _scalePositionDisplayIndex = other._scalePositionDisplayIndex;
            _scalePositionVisible = other._scalePositionVisible;
            // After this assignment the new instance compares equal to the source under Equals.
            _scalePositionWidth = other._scalePositionWidth;
            #endregion
        }

        #region Show
        /// <summary>
        /// Each setter stores the value and then raises PropertyChanged with the property's own
        /// name, which CallerMemberName supplies, for example "ShowVisible". The setters do not
        /// compare against the old value, so assigning the same value still notifies. Update makes
        /// that comparison itself before it calls them.
        /// </summary>
        public bool ShowVisible
        {
            get { return _showVisible; }
            set
            {
                _showVisible = value;
                SignalPropertyChanged();
            }
        }

        /// <summary>
        /// Setting a position does not move any other column. A caller that changes one position
        /// can therefore leave two columns sharing a slot until the other one is changed as well,
        /// and IsValid reports false in that state.
        /// </summary>
        public uint ShowDisplayIndex
        {
            get { return _showDisplayIndex; }
            set
            {
                _showDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ShowWidth
        {
            get { return _showWidth; }
            set
            {
                _showWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Bold
        public bool BoldVisible
        {
            get { return _boldVisible; }
            set
            {
                _boldVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint BoldDisplayIndex
        {
            get { return _boldDisplayIndex; }
            set
            {
                _boldDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double BoldWidth
        {
            get { return _boldWidth; }
            set
            {
                _boldWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Color
        public bool ColorVisible
        {
            get { return _colorVisible; }
            set
            {
                _colorVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ColorDisplayIndex
        {
            get { return _colorDisplayIndex; }
            set
            {
                _colorDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ColorWidth
        {
            get { return _colorWidth; }
            set
            {
                _colorWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Source
        public bool SourceVisible
        {
            get { return _sourceVisible; }
            set
            {
                _sourceVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint SourceDisplayIndex
        {
            get { return _sourceDisplayIndex; }
            set
            {
                _sourceDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double SourceWidth
        {
            get { return _sourceWidth; }
            set
            {
                _sourceWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Name
        public bool NameVisible
        {
            get { return _nameVisible; }
            set
            {
                _nameVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint NameDisplayIndex
        {
            get { return _nameDisplayIndex; }
            set
            {
                _nameDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double NameWidth
        {
            get { return _nameWidth; }
            set
            {
                _nameWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Parameter Name
        /// <summary>
        /// This property is named ParameterName while its backing fields and JSON keys use
        /// ParamName. The name sent with the notification is "ParameterNameVisible".
        /// </summary>
        public bool ParameterNameVisible
        {
            get { return _paramNameVisible; }
            set
            {
                _paramNameVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ParameterNameDisplayIndex
        {
            get { return _paramNameDisplayIndex; }
            set
            {
                _paramNameDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ParameterNameWidth
        {
            get { return _paramNameWidth; }
            set
            {
                _paramNameWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Value
        public bool ValueVisible
        {
            get { return _valueVisible; }
            set
            {
                _valueVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ValueDisplayIndex
        {
            get { return _valueDisplayIndex; }
            set
            {
                _valueDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ValueWidth
        {
            get { return _valueWidth; }
            set
            {
                _valueWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Units
        public bool UnitsVisible
        {
            get { return _unitsVisible; }
            set
            {
                _unitsVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint UnitsDisplayIndex
        {
            get { return _unitsDisplayIndex; }
            set
            {
                _unitsDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double UnitsWidth
        {
            get { return _unitsWidth; }
            set
            {
                _unitsWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region LowScale
        public bool ScaleLowVisible
        {
            get { return _scaleLowVisible; }
            set
            {
                _scaleLowVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ScaleLowDisplayIndex
        {
            get { return _scaleLowDisplayIndex; }
            set
            {
                _scaleLowDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ScaleLowWidth
        {
            get { return _scaleLowWidth; }
            set
            {
                _scaleLowWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region HighScale
        public bool ScaleHighVisible
        {
            get { return _scaleHighVisible; }
            set
            {
                _scaleHighVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ScaleHighDisplayIndex
        {
            get { return _scaleHighDisplayIndex; }
            set
            {
                _scaleHighDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ScaleHighWidth
        {
            get { return _scaleHighWidth; }
            set
            {
                _scaleHighWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Y1
        public bool Y1Visible
        {
            get { return _y1Visible; }
            set
            {
                _y1Visible = value;
                SignalPropertyChanged();
            }
        }

        public uint Y1DisplayIndex
        {
            get { return _y1DisplayIndex; }
            set
            {
                _y1DisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double Y1Width
        {
            get { return _y1Width; }
            set
            {
                _y1Width = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Y2
        public bool Y2Visible
        {
            get { return _y2Visible; }
            set
            {
                _y2Visible = value;
                SignalPropertyChanged();
            }
        }

        public uint Y2DisplayIndex
        {
            get { return _y2DisplayIndex; }
            set
            {
                _y2DisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double Y2Width
        {
            get { return _y2Width; }
            set
            {
                _y2Width = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region YDelta
        public bool YDeltaVisible
        {
            get { return _yDeltaVisible; }
            set
            {
                _yDeltaVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint YDeltaDisplayIndex
        {
            get { return _yDeltaDisplayIndex; }
            set
            {
                _yDeltaDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double YDeltaWidth
        {
            get { return _yDeltaWidth; }
            set
            {
                _yDeltaWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Min
        public bool MinVisible
        {
            get { return _minVisible; }
            set
            {
                _minVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint MinDisplayIndex
        {
            get { return _minDisplayIndex; }
            set
            {
                _minDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                _minWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Max
        public bool MaxVisible
        {
            get { return _maxVisible; }
            set
            {
                _maxVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint MaxDisplayIndex
        {
            get { return _maxDisplayIndex; }
            set
            {
                _maxDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double MaxWidth
        {
            get { return _maxWidth; }
            set
            {
                _maxWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region Avg
        public bool AvgVisible
        {
            get { return _avgVisible; }
            set
            {
                _avgVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint AvgDisplayIndex
        {
            get { return _avgDisplayIndex; }
            set
            {
                _avgDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double AvgWidth
        {
            get { return _avgWidth; }
            set
            {
                _avgWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region ChangePerSec
        public bool ChangePerSecVisible
        {
            get { return _changePerSecVisible; }
            set
            {
                _changePerSecVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ChangePerSecDisplayIndex
        {
            get { return _changePerSecDisplayIndex; }
            set
            {
                _changePerSecDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ChangePerSecWidth
        {
            get { return _changePerSecWidth; }
            set
            {
                _changePerSecWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        #region ScalePosition
        public bool ScalePositionVisible
        {
            get { return _scalePositionVisible; }
            set
            {
                _scalePositionVisible = value;
                SignalPropertyChanged();
            }
        }

        public uint ScalePositionDisplayIndex
        {
            get { return _scalePositionDisplayIndex; }
            set
            {
                _scalePositionDisplayIndex = value;
                SignalPropertyChanged();
            }
        }

        public double ScalePositionWidth
        {
            get { return _scalePositionWidth; }
            set
            {
                _scalePositionWidth = value;
                SignalPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Get the Default Data Log Configuration
        /// </summary>
        /// <returns>The PlotLegendConfigiruation that is the Default Data Log Configuration</returns>
        public static PlotLegendConfiguration GetDefaultDataLogConfiguration()
        {
            // The object initializer runs after the parameterless constructor, so the result is
            // the default layout with only the value column hidden. The setter raises
            // PropertyChanged while nothing is subscribed yet, so the notification goes nowhere.
            return new PlotLegendConfiguration
            {
                ValueVisible = false
            };
        }

        /// <summary>
        /// Get the default Trend Chart Configuration
        /// </summary>
        /// <returns>The PlotLegendConfiguration that is the default Trend Chart Configuration</returns>
        public static PlotLegendConfiguration GetDefaultTrendChartConfiguration()
        {
            // Uses the same defaults, with the source and parameter name columns hidden and
            // everything else unchanged, including positions 0 to 17. Each call returns a new
            // instance, so a caller can modify it without affecting other callers.
            return new PlotLegendConfiguration
            {
                SourceVisible = false,
                ParameterNameVisible = false
            };
        }

        /// <summary>
        /// Do a deep copy of the PlotLegendConfiguration
        /// </summary>
        /// <returns>A Deep Copy of the PlotLegendConfiguration</returns>
        public PlotLegendConfiguration DeepCopy()
        {
            // Hands off to the private copy constructor. The result equals this instance under
            // Equals but is a separate object with no event subscribers.
            return new PlotLegendConfiguration(this);
        }

        /// <summary>
        /// Update this to match the items from the passed in <see cref="PlotLegendConfiguration"/>.
        /// The properties that are not in the passed in <see cref="PlotLegendConfiguration"/> would not be touched in this.
        /// </summary>
        /// <param name="other">The PlotLegendConfiguration to be used as the source of the update</param>
        public void Update(PlotLegendConfiguration other)
        {
            #region Show

            // Walks the eighteen columns in declaration order and copies visibility and width only
            // when they differ. Each changed value therefore produces exactly one PropertyChanged,
            // and unchanged values produce none. The other instance's fields are read directly,
            // which yields the same values as its properties. A null argument throws
            // NullReferenceException here, before anything changes.
            if (this.ShowVisible != other._showVisible)
            {
                this.ShowVisible = other._showVisible;
            }

            // Widths use exact double comparison, so 35 against 35.0000001 counts as a change and
            // is copied.
            if (this.ShowWidth != other._showWidth)
            {
                this.ShowWidth = other._showWidth;
            }
            #endregion

            #region Bold
            if (this.BoldVisible != other._boldVisible)
            {
                this.BoldVisible = other._boldVisible;
            }

            if (this.BoldWidth != other._boldWidth)
            {
                this.BoldWidth = other._boldWidth;
            }
            #endregion

            #region Color
            if (this.ColorVisible != other._colorVisible)
            {
                this.ColorVisible = other._colorVisible;
            }

            if (this.ColorWidth != other._colorWidth)
            {
                this.ColorWidth = other._colorWidth;
            }
            #endregion

            #region Source
            if (this.SourceVisible != other._sourceVisible)
            {
                this.SourceVisible = other._sourceVisible;
            }

            if (this.SourceWidth != other._sourceWidth)
            {
                this.SourceWidth = other._sourceWidth;
            }
            #endregion

            #region Name
            if (this.NameVisible != other._nameVisible)
            {
                this.NameVisible = other._nameVisible;
            }

            if (this.NameWidth != other._nameWidth)
            {
                this.NameWidth = other._nameWidth;
            }
            #endregion

            #region Param Name
            // The other instance's ParamName fields are compared with this instance's
            // ParameterName properties, since both name the same data.
            if (this.ParameterNameVisible != other._paramNameVisible)
            {
                this.ParameterNameVisible = other._paramNameVisible;
            }

            if (this.ParameterNameWidth != other._paramNameWidth)
            {
                this.ParameterNameWidth = other._paramNameWidth;
            }
            #endregion

            #region Value
            // The value column is the one the data log preset hides. Updating a data log layout
            // from a trend chart layout therefore sets ValueVisible to true, then sets
            // SourceVisible and ParameterNameVisible to false. That fires three notifications, and
            // the widths and positions stay unchanged because both presets share them.
            if (this.ValueVisible != other._valueVisible)
            {
                this.ValueVisible = other._valueVisible;
            }

            if (this.ValueWidth != other._valueWidth)
            {
                this.ValueWidth = other._valueWidth;
            }
            #endregion

            #region Units
            if (this.UnitsVisible != other._unitsVisible)
            {
                this.UnitsVisible = other._unitsVisible;
            }

            if (this.UnitsWidth != other._unitsWidth)
            {
                this.UnitsWidth = other._unitsWidth;
            }
            #endregion

            #region Scale Low
            if (this.ScaleLowVisible != other._scaleLowVisible)
            {
                this.ScaleLowVisible = other._scaleLowVisible;
            }

            if (this.ScaleLowWidth != other._scaleLowWidth)
            {
                this.ScaleLowWidth = other._scaleLowWidth;
            }
            #endregion

            #region Scale High
            if (this.ScaleHighVisible != other._scaleHighVisible)
            {
                this.ScaleHighVisible = other._scaleHighVisible;
            }

            if (this.ScaleHighWidth != other._scaleHighWidth)
            {
                this.ScaleHighWidth = other._scaleHighWidth;
            }
            #endregion

            #region Y1
            if (this.Y1Visible != other._y1Visible)
            {
                this.Y1Visible = other._y1Visible;
            }

            if (this.Y1Width != other._y1Width)
            {
                this.Y1Width = other._y1Width;
            }
            #endregion

            #region Y2
            if (this.Y2Visible != other._y2Visible)
            {
                this.Y2Visible = other._y2Visible;
            }

            if (this.Y2Width != other._y2Width)
            {
                this.Y2Width = other._y2Width;
            }
            #endregion

            #region YDelta
            if (this.YDeltaVisible != other._yDeltaVisible)
            {
                this.YDeltaVisible = other._yDeltaVisible;
            }

            if (this.YDeltaWidth != other._yDeltaWidth)
            {
                this.YDeltaWidth = other._yDeltaWidth;
            }
            #endregion

            #region Min
            if (this.MinVisible != other._minVisible)
            {
                this.MinVisible = other._minVisible;
            }

            if (this.MinWidth != other._minWidth)
            {
                this.MinWidth = other._minWidth;
            }
            #endregion

            #region Max
            if (this.MaxVisible != other._maxVisible)
            {
                this.MaxVisible = other._maxVisible;
            }

            if (this.MaxWidth != other._maxWidth)
            {
                this.MaxWidth = other._maxWidth;
            }
            #endregion

            #region Avg
            if (this.AvgVisible != other._avgVisible)
            {
                this.AvgVisible = other._avgVisible;
            }

            if (this.AvgWidth != other._avgWidth)
            {
                this.AvgWidth = other._avgWidth;
            }
            #endregion

            #region ChangePerSec
            if (this.ChangePerSecVisible != other._changePerSecVisible)
            {
                this.ChangePerSecVisible = other._changePerSecVisible;
            }

            if (this.ChangePerSecWidth != other._changePerSecWidth)
            {
                this.ChangePerSecWidth = other._changePerSecWidth;
            }
            #endregion

            #region ScalePosition
            if (this.ScalePositionVisible != other._scalePositionVisible)
            {
                this.ScalePositionVisible = other._scalePositionVisible;
            }

            if (this.ScalePositionWidth != other._scalePositionWidth)
            {
                // Once this last group is done, every visibility flag and width of this instance
                // equals the other's.
                this.ScalePositionWidth = other._scalePositionWidth;
            }
            #endregion

            // Positions are handled last and as one group. Nothing happens when all eighteen
            // already match; otherwise UpdateDisplayIndexes copies them. Because visibility and
            // width are finished first, any listener reacting to a position change already sees
            // the new visibility and widths.
            if (!this.DisplayIndexesEquals(other))
            {
                this.UpdateDisplayIndexes(other);
            }
        }

        /// <summary>
        /// Property representing if this is a valid PlotLegendConfiguration
        /// </summary>
        public bool IsValid
        {
            // Gathers the eighteen positions in column order and tests them. With the defaults,
            // the positions are 0 to 17, none equals 18 and all are distinct, so the result is
            // true. If BoldDisplayIndex is then set to 0, two zeros appear, Distinct yields
            // seventeen values against eighteen, and the result is false.
            get
            {
                // A new list is built on every read, so the result always reflects the current
                // positions and nothing is cached between calls.
                List<uint> values = new List<uint>();
                values.Add(ShowDisplayIndex);
                values.Add(BoldDisplayIndex);
                values.Add(ColorDisplayIndex);
                values.Add(SourceDisplayIndex);
                values.Add(NameDisplayIndex);
                values.Add(ParameterNameDisplayIndex);
                values.Add(ValueDisplayIndex);
                values.Add(UnitsDisplayIndex);
                values.Add(ScaleLowDisplayIndex);
                values.Add(ScaleHighDisplayIndex);
                values.Add(Y1DisplayIndex);
                values.Add(Y2DisplayIndex);
                values.Add(YDeltaDisplayIndex);
                values.Add(MinDisplayIndex);
                values.Add(MaxDisplayIndex);
                values.Add(AvgDisplayIndex);
                values.Add(ChangePerSecDisplayIndex);
                values.Add(ScalePositionDisplayIndex);

                // if any one is equal to the max, then it is invalid
                if (values.Contains(NumberOfColumns))
                {
                    return false;
                }

                // if there are some number missing, but the same value repeated, then it is invalid
                if (values.Count != values.Distinct().Count())
                {
                    // Distinct collapses repeated values, so a distinct count lower than eighteen
                    // means at least two columns share one position.
                    return false;
                }

                // Reached only when no position equals NumberOfColumns and all eighteen positions
                // are distinct.
                return true;
            }
        }

        /// <summary>
        /// Copies the source's positions into this instance one slot at a time, from slot 17 down
        /// to slot 0. For each slot, the if-else chain finds the first column in declaration order
        /// whose source position equals that slot. It then assigns the slot to the same column
        /// here, which raises PropertyChanged even if the value was already equal. A source column
        /// at 18 or higher is never matched and keeps its current position here. If two source
        /// columns share a slot, only the one earlier in the chain is copied.
        /// </summary>
        private void UpdateDisplayIndexes(PlotLegendConfiguration plotLegendConfiguration)
        {
            //Go through the display indexes with the source's one first to keep them in order
            for (uint i = NumberOfColumns - 1; i >= 0 && i <= NumberOfColumns - 1; i--)
            {
                // The counter is unsigned, so i >= 0 always holds. The loop ends because
                // decrementing 0 wraps i to uint.MaxValue, which fails i <= NumberOfColumns - 1.
                // The body therefore runs for i = 17, 16 and so on down to 0, eighteen passes in
                // all.
                if (plotLegendConfiguration.ShowDisplayIndex == i)
                {
                    // Example: if the source has Show at 1 and Bold at 0, pass 1 sets
                    // ShowDisplayIndex to 1 and pass 0 sets BoldDisplayIndex to 0, swapping the
                    // two columns here as well.
                    this.ShowDisplayIndex = i;
                }
                else if (plotLegendConfiguration.BoldDisplayIndex == i)
                {
                    this.BoldDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ColorDisplayIndex == i)
                {
                    this.ColorDisplayIndex = i;
                }
                else if (plotLegendConfiguration.SourceDisplayIndex == i)
                {
                    this.SourceDisplayIndex = i;
                }
                else if (plotLegendConfiguration.NameDisplayIndex == i)
                {
                    this.NameDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ParameterNameDisplayIndex == i)
                {
                    this.ParameterNameDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ValueDisplayIndex == i)
                {
                    this.ValueDisplayIndex = i;
                }
                else if (plotLegendConfiguration.UnitsDisplayIndex == i)
                {
                    this.UnitsDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ScaleLowDisplayIndex == i)
                {
                    this.ScaleLowDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ScaleHighDisplayIndex == i)
                {
                    this.ScaleHighDisplayIndex = i;
                }
                else if (plotLegendConfiguration.Y1DisplayIndex == i)
                {
                    this.Y1DisplayIndex = i;
                }
                else if (plotLegendConfiguration.Y2DisplayIndex == i)
                {
                    this.Y2DisplayIndex = i;
                }
                else if (plotLegendConfiguration.YDeltaDisplayIndex == i)
                {
                    this.YDeltaDisplayIndex = i;
                }
                else if (plotLegendConfiguration.MinDisplayIndex == i)
                {
                    this.MinDisplayIndex = i;
                }
                else if (plotLegendConfiguration.MaxDisplayIndex == i)
                {
                    this.MaxDisplayIndex = i;
                }
                else if (plotLegendConfiguration.AvgDisplayIndex == i)
                {
                    this.AvgDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ChangePerSecDisplayIndex == i)
                {
                    this.ChangePerSecDisplayIndex = i;
                }
                else if (plotLegendConfiguration.ScalePositionDisplayIndex == i)
                {
                    // This is the last branch. A slot that no source column holds changes nothing
                    // on that pass.
                    this.ScalePositionDisplayIndex = i;
                }
            }
        }

        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Compares every visibility flag and width by exact equality, then all eighteen positions
        /// through DisplayIndexesEquals. A null argument or an object of another type returns
        /// false. An instance of a derived class passes the as-cast and is compared on these fields
        /// alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            PlotLegendConfiguration other = obj as PlotLegendConfiguration;
            if (other == null)
            {
                return false;
            }

            // Check if there is any difference in the checked items
            if (this.ShowVisible != other._showVisible ||
                this.ShowWidth != other._showWidth ||
                this.BoldVisible != other._boldVisible ||
                this.BoldWidth != other._boldWidth ||
                this.ColorVisible != other._colorVisible ||
                this.ColorWidth != other._colorWidth ||
                this.SourceVisible != other._sourceVisible ||
                this.SourceWidth != other._sourceWidth ||
                this.NameVisible != other._nameVisible ||
                this.NameWidth != other._nameWidth ||
                this.ParameterNameVisible != other._paramNameVisible ||
                this.ParameterNameWidth != other._paramNameWidth ||
                this.ValueVisible != other._valueVisible ||
                this.ValueWidth != other._valueWidth ||
                this.UnitsVisible != other._unitsVisible ||
                this.UnitsWidth != other._unitsWidth ||
                this.ScaleLowVisible != other._scaleLowVisible ||
                this.ScaleLowWidth != other._scaleLowWidth ||
                this.ScaleHighVisible != other._scaleHighVisible ||
                this.ScaleHighWidth != other._scaleHighWidth ||
                this.Y1Visible != other._y1Visible ||
                this.Y1Width != other._y1Width ||
                this.Y2Visible != other._y2Visible ||
                this.Y2Width != other._y2Width ||
                this.YDeltaVisible != other._yDeltaVisible ||
                this.YDeltaWidth != other._yDeltaWidth ||
                this.MinVisible != other._minVisible ||
                this.MinWidth != other._minWidth ||
                this.MaxVisible != other._maxVisible ||
                this.MaxWidth != other._maxWidth ||
                this.AvgVisible != other._avgVisible ||
                this.AvgWidth != other._avgWidth ||
                this.ChangePerSecVisible != other._changePerSecVisible ||
                this.ChangePerSecWidth != other._changePerSecWidth ||
                this.ScalePositionVisible != other._scalePositionVisible ||
                this.ScalePositionWidth != other._scalePositionWidth
                )
            {
                // A mismatch in any one of the thirty-six visibility and width pairs ends the
                // comparison here, before positions are looked at.
                return false;
            }

            // Positions are checked after visibility and width. Keeping this check in its own
            // method lets Update reuse it.
            if (!this.DisplayIndexesEquals(other))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when all eighteen positions match the other instance, ignoring
        /// visibility and width. Update calls it to decide whether UpdateDisplayIndexes runs at
        /// all, and Equals calls it as its final check. A null argument throws
        /// NullReferenceException on the first comparison.
        /// </summary>
        private bool DisplayIndexesEquals(PlotLegendConfiguration other)
        {
            if (this.ShowDisplayIndex != other._showDisplayIndex ||
                this.BoldDisplayIndex != other._boldDisplayIndex ||
                this.ColorDisplayIndex != other._colorDisplayIndex ||
                this.SourceDisplayIndex != other._sourceDisplayIndex ||
                this.NameDisplayIndex != other._nameDisplayIndex ||
                this.ParameterNameDisplayIndex != other._paramNameDisplayIndex ||
                this.ValueDisplayIndex != other._valueDisplayIndex ||
                this.UnitsDisplayIndex != other._unitsDisplayIndex ||
                this.ScaleLowDisplayIndex != other._scaleLowDisplayIndex ||
                this.ScaleHighDisplayIndex != other._scaleHighDisplayIndex ||
                this.Y1DisplayIndex != other._y1DisplayIndex ||
                this.Y2DisplayIndex != other._y2DisplayIndex ||
                this.YDeltaDisplayIndex != other._yDeltaDisplayIndex ||
                this.MinDisplayIndex != other._minDisplayIndex ||
                this.MaxDisplayIndex != other._maxDisplayIndex ||
                this.AvgDisplayIndex != other._avgDisplayIndex ||
                this.ChangePerSecDisplayIndex != other._changePerSecDisplayIndex ||
                this.ScalePositionDisplayIndex != other._scalePositionDisplayIndex
                )
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The compiler fills in the caller's member name, so every setter calls this with no
        /// argument and still reports its own property. A call with no argument from any other
        /// method would report that method's name instead. Because it is protected, derived classes
        /// can raise notifications for their own properties.
        /// </summary>
        protected void SignalPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // The null-conditional call does nothing when nobody is subscribed, as in the static
            // factories' initializers or just after DeepCopy. A new PropertyChangedEventArgs is
            // allocated for each notification.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
