/*
 * Keeps the look of one XY chart line and its points. The points are DataPoint children of the
 * node, and the DataPoints property mirrors them in order as an observable collection. That
 * collection is built lazily from Children and then kept in step by the InsertChild and
 * RemoveChild overrides, and by ResetDataPoints after every move. CanParent admits only points as
 * children. The look settings change through Set, which records an EditOperation and raises the
 * property change. The look fields are saved either as JSON or through SerializationInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// One line of an XY chart: its points (the children, in order), drawn in its colour and
    /// thickness, optionally closed into a polygon and with markers at the points.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DataSeries : Node, ILocalizable
    {
        /// <summary>
        /// The JSON names differ from the SerializationInfo keys, "Name" against "_name"; both must
        /// stay as saved files expect them.
        /// </summary>
        [JsonProperty("Name")]
        private LocalizedString _name;

        /// <summary>
        /// A new series is steel blue with thickness 2, shows markers of size 6, is listed in the
        /// legend and is left open.
        /// </summary>
        [JsonProperty("Color")]
        private SerializableColor _color = new SerializableColor(SerializableColor.KnownColor.SteelBlue);

        [JsonProperty("LineThickness")]
        private double _lineThickness = 2;

        [JsonProperty("DataPointSize")]
        private double _dataPointSize = 6;

        [JsonProperty("ShowDataPoints")]
        private bool _showDataPoints = true;

        [JsonProperty("ShowInLegend")]
        private bool _showInLegend = true;

        [JsonProperty("IsClosed")]
        private bool _isClosed;

        /// <summary>
        /// The DataPoint children in order; built on first use, then kept in step by AddChild,
        /// RemoveChild and moves.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<DataPoint> _dataPoints;

        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        /// <param name="serviceProvider">Services of the chart's designer; a new series needs none.</param>
        public DataSeries(string name, IServiceProvider serviceProvider)
        {
            _name = new LocalizedString(name);
            // ServiceProvider is set only here; the copy constructor does not carry it over.
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// A copy with copies of the points.
        /// </summary>
        public DataSeries(DataSeries other)
        {
            _name = new LocalizedString(other._name);
            _color = new SerializableColor(other._color);
            _lineThickness = other._lineThickness;
            _dataPointSize = other._dataPointSize;
            _showDataPoints = other._showDataPoints;
            _showInLegend = other._showInLegend;
            _isClosed = other._isClosed;
            // Reading other.DataPoints builds the original's list if it has none yet; each point
            // is added as a new DataPoint made from the old one, in the same order.
            foreach (var dataPoint in other.DataPoints)
            {
                AddChild(new DataPoint(dataPoint));
            }
        }

        [JsonConstructor]
        public DataSeries()
        {
        }

        /// <summary>
        /// Every key is read without a check, so all seven written by GetObjectData must be
        /// present; the points are not among them.
        /// </summary>
        protected DataSeries(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _name = info.Get<LocalizedString>("_name");
            _color = info.Get<SerializableColor>("_color");
            _lineThickness = info.GetDouble("_lineThickness");
            _dataPointSize = info.GetDouble("_dataPointSize");
            _showDataPoints = info.GetBoolean("_showDataPoints");
            _showInLegend = info.GetBoolean("_showInLegend");
            _isClosed = info.GetBoolean("_isClosed");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_color", _color);
            info.AddValue("_lineThickness", _lineThickness);
            info.AddValue("_dataPointSize", _dataPointSize);
            info.AddValue("_showDataPoints", _showDataPoints);
            info.AddValue("_showInLegend", _showInLegend);
            info.AddValue("_isClosed", _isClosed);
        }

        public LocalizedString Name
        {
            get { return _name; }
            set { Set(ref _name, value, nameof(Name)); }
        }

        public SerializableColor Color
        {
            get { return _color; }
            set { Set(ref _color, value, nameof(Color)); }
        }

        public double LineThickness
        {
            get { return _lineThickness; }
            set { Set(ref _lineThickness, value, nameof(LineThickness)); }
        }

        public double DataPointSize
        {
            get { return _dataPointSize; }
            set { Set(ref _dataPointSize, value, nameof(DataPointSize)); }
        }

        public bool ShowDataPoints
        {
            get { return _showDataPoints; }
            set { Set(ref _showDataPoints, value, nameof(ShowDataPoints)); }
        }

        public bool ShowInLegend
        {
            get { return _showInLegend; }
            set { Set(ref _showInLegend, value, nameof(ShowInLegend)); }
        }

        /// <summary>
        /// Whether the last point joins the first.
        /// </summary>
        public bool IsClosed
        {
            get { return _isClosed; }
            set { Set(ref _isClosed, value, nameof(IsClosed)); }
        }

        public ObservableCollection<DataPoint> DataPoints
        {
            get
            {
                // The list is null after construction and after loading because the field is not
                // saved; the first read copies the DataPoint children in their current order.
                if (_dataPoints == null)
                {
                    _dataPoints = new ObservableCollection<DataPoint>(Children.OfType<DataPoint>());
                }
                return _dataPoints;
            }
        }

        public override IToolGraphNode InsertChild(IToolGraphNode child, int index)
        {
            // The base inserts the child first, so its position among the DataPoint children can
            // be found; children of other kinds are not added to the list.
            var inserted = base.InsertChild(child, index);
            // The Contains check prevents a double entry: if the list did not exist yet, the
            // getter has just built it from Children, which already hold the new point. Example:
            // with children A, B, C, inserting D at 1 gives children A, D, B, C; D is second among
            // the points, so the list A, B, C becomes A, D, B, C.
            if (child is DataPoint dataPoint && !DataPoints.Contains(dataPoint))
            {
                DataPoints.Insert(Children.OfType<DataPoint>().ToList().IndexOf(dataPoint), dataPoint);
            }
            return inserted;
        }

        public override void RemoveChild(IToolGraphNode child)
        {
            // The child is removed first; if the list was not built yet, the getter builds it
            // without the point, and Remove then finds nothing and changes nothing.
            base.RemoveChild(child);
            if (child is DataPoint dataPoint)
            {
                DataPoints.Remove(dataPoint);
            }
        }

        public override void MoveChildUp(IToolGraphNode child)
        {
            // The base moves the children; the list is then reordered to match them.
            base.MoveChildUp(child);
            ResetDataPoints();
        }

        public override void MoveChildDown(IToolGraphNode child)
        {
            base.MoveChildDown(child);
            ResetDataPoints();
        }

        public override void MoveChildrenUp(IToolGraphNode[] children)
        {
            base.MoveChildrenUp(children);
            ResetDataPoints();
        }

        public override void MoveChildrenDown(IToolGraphNode[] children)
        {
            base.MoveChildrenDown(children);
            ResetDataPoints();
        }

        public override bool CanParent(IToolGraphNode child)
        {
            // Only DataPoint children are accepted, and only where the base node also allows them,
            // so Children and DataPoints hold the same points.
            return child is DataPoint && base.CanParent(child);
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Name), () => Name, value => Name = value, "XYChartTreeXAML",
                    new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier)
            };
        }

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Only the name is passed to the renderer.
            formatter.RenderDataSeries(Name);
        }

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(_name.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Assigns through Name, so the change goes through Set and is recorded like a user
            // edit; the default text is kept and a new index is taken from the provider.
            Name = new LocalizedString(_name.DefaultText, LocalizationProvider.GetLocalizationIndex(null, _name.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the index, again through Name.
            Name = new LocalizedString(_name.DefaultText);
        }

        #endregion

        /// <summary>
        /// After a move the points are listed again in the children's order.
        /// </summary>
        private void ResetDataPoints()
        {
            // Reorders by moving items instead of rebuilding the list, so the same DataPoint
            // objects stay in it and each move raises a Move change. It relies on the list holding
            // exactly the DataPoint children. Example: with the list A, B, C and the children
            // reordered to B, A, C, index 0 finds B at 1 and moves it to 0, giving B, A, C; the
            // rest are already in place.
            var ordered = Children.OfType<DataPoint>().ToList();
            for (int index = 0; index < ordered.Count; index++)
            {
                int current = DataPoints.IndexOf(ordered[index]);
                if (current != index)
                {
                    DataPoints.Move(current, index);
                }
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The EditOperation takes the old value before the field changes; unlike Plot's Set,
            // no other event follows, and an unchanged value still signals.
            var operation = new EditOperation<T>(this, propertyName, field, value);
            field = value;
            SignalPropertyChanged(operation);
        }
    }
}
