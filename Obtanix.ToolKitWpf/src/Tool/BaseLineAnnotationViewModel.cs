using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Events;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit;
using ValueSource = Obtanix.ToolKit.Tool.ValueSource;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Note when assigning this view model to a SciChart LineAnnotation, it goes on the primary axis of the plot area, but when
    /// assigning this view model to a SciChart HorizontalLineAnnotation it goes on the alternate axis (i.e. on the other side).
    /// </summary>
    internal abstract class BaseLineAnnotationViewModel : SingleParameterComponentViewModel, IAnnotationViewModel
    {
        /// <summary>
        /// Events for User interactions
        /// </summary>
        #region events
        public event EventHandler Selected;
        public event EventHandler Unselected;
        public event EventHandler<EventArgs> DragStarted;
        public event EventHandler<EventArgs> DragEnded;
        public event EventHandler<AnnotationDragDeltaEventArgs> DragDelta;
        public event EventHandler IsHiddenChanged;
        #endregion events

        /// <summary>
        /// Private fields
        /// </summary>
        #region fields
        private readonly DoubleValueSourceDescriptor _valueSourceDescriptor;

        private readonly BarChartDescriptor _barChartDescriptor;

        private Action _refreshRequested;

        private IBasicOrArrayParameter _parameter;

        /// <summary>
        /// The minimum size of the line, either height or width 
        /// </summary>
        private Size _minimumSize;

        /// <summary>
        /// The margin of the label
        /// </summary>
        private Thickness _labelMargin;
        #endregion fields

        #region Construction

        /// <summary>
        /// Initialize a new instance of the <see cref="BaseLineAnnotationViewModel"/> class
        /// </summary>
        /// <param name="valueSourceDescriptor">the value soucrce descriptor for this class</param>
        /// <param name="barChartDescriptor">the bar chart descriptor object asociated with this class</param>
        /// <param name="refreshRequested">the action called when a refresh is requested</param>
        /// <param name="registry">the registry associated with this class</param>
        /// <param name="pollingGroupProvider">the polling gropu provided for this class </param>
        /// <param name="serviceProvider">the service provider</param>
        /// <param name="userInteraction">the user interaction</param>
        public BaseLineAnnotationViewModel(DoubleValueSourceDescriptor valueSourceDescriptor, BarChartDescriptor barChartDescriptor, Action refreshRequested,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IServiceProvider serviceProvider, IUserInteraction userInteraction) :
            base(valueSourceDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _valueSourceDescriptor = valueSourceDescriptor;
            // Both descriptor subscriptions are removed in Dispose; without that the descriptors
            // keep this view model alive.
            _valueSourceDescriptor.PropertyChanged += _valueSourceDescriptor_PropertyChanged;

            _barChartDescriptor = barChartDescriptor;
            _barChartDescriptor.PropertyChanged += _barChartDescriptor_PropertyChanged;

            // Cleared in Dispose so a late notification cannot request a refresh of a chart that
            // is gone.
            _refreshRequested = refreshRequested;
        }

        public override void Dispose()
        {
            base.Dispose();

            _valueSourceDescriptor.PropertyChanged -= _valueSourceDescriptor_PropertyChanged;
            _barChartDescriptor.PropertyChanged -= _barChartDescriptor_PropertyChanged;

            _refreshRequested = null;
        }


        /// <summary>
        /// Method override the initialize to add the parameter 
        /// </summary>
        protected override void Initialize()
        {
            // Only a waveform parameter with both names set is registered; any other source
            // unregisters and drops the parameter.
            if( _valueSourceDescriptor.Source == ValueSource.Parameter && 
                _valueSourceDescriptor.ParameterName != null &&
                _valueSourceDescriptor.DeviceName != null )
            {
                base.Initialize();
            }
            else
            {
                _parameter = null;
                // Registry may be null, so unregistering is skipped in that case.
                Registry?.UnregisterParameterDocumentUser(this);
            }
        }
        #endregion Construction

        #region properties

        /// <summary>
        /// Gets the value for the reference line or alarm and warning thresholds
        /// </summary>
        public double Value
        {
            get
            {
                if (_valueSourceDescriptor.Source == ValueSource.Constant)
                {
                    // A constant source never reads the parameter.
                    return _valueSourceDescriptor.ConstantValue;
                }

                // WebIDParameter now may stay in non-end state (not bound)
                if (double.TryParse(ParameterValue, out double value))
                {
                    return value;
                }

                // Text that does not parse returns positive infinity instead of throwing.
                return double.PositiveInfinity;
            }
        }

        /// <summary>
        /// Returns the view type according to the orientation of the bar
        /// </summary>
        public Type ViewType
        {
            get
            {
                return _barChartDescriptor.Orientation == ChartOrientation.Horizontal ?
                    typeof(HorzReferenceLineAnnotationView) : typeof(VertReferenceLineAnnotationView);
            }
        }

        /// <summary>
        /// Gets or sets the minimum size for the y axis
        /// </summary>
        public Size MinimumSize
        {
            get
            {
                return _minimumSize;
            }
            set
            {
                // Equal sizes return early so no change is raised.
                if (_minimumSize == value)
                {
                    return;
                }

                _minimumSize = value;
                SignalPropertyChanged(nameof(MinimumSize));
            }
        }

        /// <summary>
        /// Gets the margin of the label
        /// </summary>
        public Thickness LabelMargin
        {
            get
            {
                return _labelMargin;
            }
        }

        /// <summary>
        /// Set the minimum annotation group size 
        /// </summary>
        /// <param name="minimumSize">Set the minimum size for any annotation based on the view model size</param>
        public void SetAnnotationGroupMinimumSize(double minimumSize)
        {
            // check to see if we already have the right bottom margin set 
            if (minimumSize == -_labelMargin.Bottom)          
                return;

            // update the label margin
            _labelMargin = new Thickness(0, 0, 0, -minimumSize);

            // signal the change
            SignalPropertyChanged(nameof(LabelMargin));
        }
        #endregion Properties

        #region public methods

        /// <summary>
        /// Checks if the ValueSourceDescriptor passed as argument equals the annotation's ValueSourceDescriptor descriptor
        /// </summary>
        /// <param name="valueSourceDescriptor">The ValueSourceDescriptor to compare</param>
        /// <returns>True, if ValueSourceDescriptor passed as argument matches the annotation's value source descriptor. False, if doesn't match.</returns>
        public bool IsFor(DoubleValueSourceDescriptor valueSourceDescriptor)
        {
            // Matches by descriptor equality, so the annotation can be found for a given reference
            // line or threshold.
            return valueSourceDescriptor.Equals(_valueSourceDescriptor);
        }
        #endregion public methods

        #region IAnnotationViewModel
        /// <summary>
        /// Gets or sets the IsHidden, set to avoid the warning
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets or sets whether this <see cref="IAnnotationViewModel"/> has a defined position in chart surface X-Axis coordinates, i.e. is dependent
        /// on X-Scaling
        /// </summary>
        public string XAxisId { get; set; }

        /// <summary>
        /// Gets or sets whether this <see cref="IAnnotationViewModel"/> has a defined position in chart surface Y-Axis coordinates, i.e. is dependent
        /// on Y-Scaling
        /// </summary>
        public string YAxisId { get; set; }

        /// <summary>
        /// Gets or sets drag directions of this Annotation such as XCoordinate, YCoordinate, or Both
        /// </summary>
        public XyDirection DragDirections { get; set; }

        /// <summary>
        /// Gets or sets AnnotationEditMode of this Annotation  XCoordinates, YCoordinates, or Resize
        /// </summary>
        public XyDirection ResizeDirections { get; set; }

        /// <summary>
        /// Gets or sets the anchor point of this Annotation
        /// </summary>
        public AnnotationCoordinateMode CoordinateMode { get; set; }

        /// <summary>
        /// Gets or sets the parent <see cref="AnnotationCanvas"/> instance of this Annotation
        /// </summary>
        public AnnotationCanvas AnnotationCanvas { get; set; }

        /// <summary>
        /// Gets or sets whether this <see cref="IAnnotationViewModel"/> is editable
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Gets or sets whether this <see cref="IAnnotationViewModel"/> is currently selected by the user
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets the left-most X-Coordinate where this <see cref="IAnnotationViewModel"/> is anchored to the chart surface
        /// </summary>
        public IComparable X1 { get; set; }

        /// <summary>
        /// Gets or sets the right-most X-Coordinate where this <see cref="IAnnotationViewModel"/> is anchored to the chart surface
        /// </summary>
        public IComparable X2 { get; set; }

        /// <summary>
        /// Gets or sets the bottom-most Y-Coordinate where this <see cref="IAnnotationViewModel"/> is anchored to the chart surface
        /// </summary>
        public IComparable Y1 { get; set; }

        /// <summary>
        /// Gets or sets the top-most Y-Coordinate where this <see cref="IAnnotationViewModel"/> is anchored to the chart surface
        /// </summary>
        public IComparable Y2 { get; set; }

        /// <summary>
        /// Gets or sets whether this <see cref="IAnnotationViewModel"/> is able to edit its TextAnnotation 
        /// </summary>
        public bool CanEditText { get; set; }

        /// <summary>
        /// Gets or sets the control which should be created from this <see cref="IAnnotationViewModel"/> using the
        /// <see href="http://www.scichart.com/styling-support-and-templates-for-custom-annotations-in-scichart-wpf/">Annotations Styling API</see>.
        /// </summary>
        public string StyleKey { get; set; }

        /// <summary>
        /// Gets a value that indicates whether to update the current value continuously.
        /// </summary>
        public override bool UpdateContinuously
        {
            get
            {
                return _valueSourceDescriptor.UpdateContinuously;
            }
        }

        /// <summary>
        /// Gets the update priority.
        /// </summary>
        /// <returns>the update priority for the value source desc</returns>
        public override Priority UpdatePriority
        {
            get
            {
                return _valueSourceDescriptor.UpdatePriority;
            }
        }
        #endregion

        #region SingleParameterComponentViewModel
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            IDataTypeDescriptor descriptor = parameter.Descriptor.DataTypeDescriptor;
            return descriptor is FloatDescriptor || descriptor is IntegerDescriptor || descriptor is FixedRealDescriptor;
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            // fetch the parameter 
            _parameter = parameter;
        }

        protected override void ParameterUnassigned()
        {
            _parameter = null;

            // signal the value change
            SignalPropertyChanged(nameof(Value));
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // fetch the paramter 
            base.SetValue(parameter);

            // update value
            SignalPropertyChanged(nameof(Value));

            // suppose to update the UI as well for the reference line. 
            SignalRefreshRequested();
        }
        #endregion

        #region abstract members
        /// <summary>
        /// Gets the color of the annotation
        /// </summary>
        public abstract Color Color { get; }

        /// <summary>
        /// Gets the label associated with this annotation
        /// </summary>
        public abstract string Label { get; }
        #endregion abstract members

        #region protected methods
        /// <summary>
        /// Protected method to call refresh requested if on the refresh requested
        /// </summary>
        protected void SignalRefreshRequested()
        {
            _refreshRequested?.Invoke();
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Event handler if there are any changes made to the ValueSourceDescriptor
        /// </summary>
        /// <param name="sender">the ValueSourceDescriptor</param>
        /// <param name="e">the PropertyChangedEventArgs of the ValueSourceDescriptor</param>
        private void _valueSourceDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DoubleValueSourceDescriptor.ConstantValue))
            {
                SignalPropertyChanged(nameof(Value));
                // A new constant moves the line, so the chart must redraw.
                SignalRefreshRequested();
            }

            if (e.PropertyName == nameof(DoubleValueSourceDescriptor.Source) ||
                e.PropertyName == nameof(DoubleValueSourceDescriptor.ParameterName) ||
                e.PropertyName == nameof(DoubleValueSourceDescriptor.DeviceName))
            {
                // Source, parameter or device changes decide whether a parameter is registered, so
                // Initialize runs again first.
                Initialize();
                SignalRefreshRequested();
            }
        }


        /// <summary>
        /// Event handler if the bar chart descriptor (bar color) changes
        /// </summary>
        /// <param name="sender">the bar chart descriptor</param>
        /// <param name="e">the PropertyChangedEventArgs of the bar chart descriptor</param>
        private void _barChartDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BarChartDescriptor.BarColor))
            {
                // The annotation color may follow the bar color, so it is re-raised here.
                SignalPropertyChanged(nameof(Color));
                return;
            }
        }
        #endregion
    }
}
