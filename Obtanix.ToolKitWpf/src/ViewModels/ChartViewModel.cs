/*
 * Drives a trend chart: it holds the visible time window, two cursors stored as fractions of that
 * window, and parallel collections of plot view models, visible Y axes, hidden Y axes and axis
 * drag modifiers that a view binds to. SetOptions must run before anything reads TrendOptions, and
 * it hooks the options' change events so that edits to the time span, visual range, cursors, file
 * name or capacity flow back into HorizontalRange, the cursors or the plots. AddPlot creates one
 * plot view model and two axis view models that share a new Guid. RemovePlot, ReorderPlots and
 * RemoveDescriptor keep the three collections in step by matching entries with IsForPlot. Each
 * effective change to the window or a cursor pushes fresh cursor dates to every plot and raises
 * notifications for the derived text properties.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class ChartViewModel : INotifyPropertyChanged
    {
        #region Member fields
        /// <summary>
        /// The visible time window. It stays null until SetOptions or the first assignment to
        /// HorizontalRange, so GetCursorDate and the cursor text properties need it set before they
        /// are read.
        /// </summary>
        private DateRange _horizontalRange;
        private readonly CursorTextProvider _cursorTextProvider;
        private ObservableCollection<PlotViewModelBase> _plotViewModels = new ObservableCollection<PlotViewModelBase>();
        private ObservableCollection<BaseVerticalAxisViewModel> _verticalAxes = new ObservableCollection<BaseVerticalAxisViewModel>();
        /// <summary>
        /// Holds one hidden axis per plot, carrying the same Guid as that plot's visible axis, plus
        /// the tag-holder axis that SetOptions adds.
        /// </summary>
        private ObservableCollection<BaseVerticalAxisViewModel> _hiddenVerticalAxes = new ObservableCollection<BaseVerticalAxisViewModel>();
        /// <summary>
        /// Drag modifiers of the visible axes, kept in step by AddPlot, RemovePlot,
        /// RemoveDescriptor and the DragModifierChanged event.
        /// </summary>
        private ObservableCollection<YAxisDragModifier> _yAxisDragModifiers = new ObservableCollection<YAxisDragModifier>();
        private ZoomStates _zoomState;
        /// <summary>
        /// Time of the newest plotted data, set by UpdateVisualRange; the HorizontalRange setter
        /// compares the window's end with it to decide IsFrozen.
        /// </summary>
        private DateTime _lastPlotUpdateTime = DateTime.Now;
        private ZoomHistory _zoomHistory;
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Warning markers for evaluation errors of calculated plots, rebuilt whenever plots,
        /// expressions, colors or data change.
        /// </summary>
        public ObservableCollection<WarningAnnotation> ErrorAnnotations = new ObservableCollection<WarningAnnotation>();

        /// <summary>
        /// Leaves TrendOptions and HorizontalRange unset, so SetOptions has to be called before the
        /// cursor or range properties are used.
        /// </summary>
        public ChartViewModel( CursorTextProvider cursorTextProvider )
        {
            _cursorTextProvider = cursorTextProvider;

            _zoomHistory = new ZoomHistory();
            ZoomCommandsAdapter = new ZoomCommandsAdapter();
        }

        public ChartViewModel( CursorTextProvider cursorTextProvider, ITrendOptions options, DateTime originalStartTime, DateTime lastUpdateTime )
            : this( cursorTextProvider )
        {
            SetOptions( options, originalStartTime, lastUpdateTime );
        }

        #region Public properties

        public ITrendOptions TrendOptions { get; set; }

        public ZoomCommandsAdapter ZoomCommandsAdapter { get; }

        public ZoomStates ZoomState
        {
            get
            {
                return _zoomState;
            }
            set
            {
                _zoomState = value;
                SignalPropertyChanged( "ZoomState" );
            }
        }

        public ZoomHistory ZoomHistory
        {
            get
            {
                return _zoomHistory;
            }
            set
            {
                _zoomHistory = value;
                SignalPropertyChanged( "ZoomHistory" );
            }
        }

        public double Cursor1Position
        {
            get
            {
                return TrendOptions.Cursor1Pos;
            }
            set
            {
                // Snaps positions within 0.005 of either edge onto that edge: 0.003 becomes 0,
                // 0.997 becomes 1 and 0.5 stays 0.5. The stored value is then turned into dates
                // for every plot, and the dependent text properties are refreshed.
                TrendOptions.Cursor1Pos = value < 0.005 ? 0 : value;
                TrendOptions.Cursor1Pos = value > 0.995 ? 1 : TrendOptions.Cursor1Pos;
                SetPlotCursorRange();
                SignalPropertyChanged( "Cursor1Position" );
                SignalPropertyChanged( "Cursor1Text" );
                SignalPropertyChanged( "HorizontalTitle" );
            }
        }

        public double Cursor2Position
        {
            get
            {
                return TrendOptions.Cursor2Pos;
            }
            set
            {
                // Same edge snapping as Cursor1Position, so 0.996 is stored as 1 and a negative
                // value as 0.
                TrendOptions.Cursor2Pos = value < 0.005 ? 0 : value;
                TrendOptions.Cursor2Pos = value > 0.995 ? 1 : TrendOptions.Cursor2Pos;
                SetPlotCursorRange();
                SignalPropertyChanged( "Cursor2Position" );
                SignalPropertyChanged( "Cursor2Text" );
                SignalPropertyChanged( "HorizontalTitle" );
            }
        }

        /// <summary>
        /// Empty while the window ends at DateTime.MaxValue; otherwise the cursor's interpolated
        /// date, formatted by the cursor text provider.
        /// </summary>
        public string Cursor1Text
        {
            get
            {
                if ( _horizontalRange.Max != DateTime.MaxValue )
                {
                    return _cursorTextProvider.GetCursorText( GetCursorDate( Cursor1Position ) );
                }
                return string.Empty;
            }
        }

        public string Cursor2Text
        {
            get
            {
                if ( _horizontalRange.Max != DateTime.MaxValue )
                {
                    return _cursorTextProvider.GetCursorText( GetCursorDate( Cursor2Position ) );
                }
                return string.Empty;
            }
        }

        public DateTime Cursor1Date
        {
            get
            {
                return GetCursorDate( Cursor1Position );
            }
        }

        public DateTime Cursor2Date
        {
            get
            {
                return GetCursorDate( Cursor2Position );
            }
        }

        public ObservableCollection<PlotViewModelBase> PlotViewModels
        {
            get
            {
                return _plotViewModels;
            }
            set
            {
                _plotViewModels = value;
                SignalPropertyChanged( "PlotViewModels" );
            }
        }

        public ObservableCollection<BaseVerticalAxisViewModel> VerticalAxes
        {
            get
            {
                return _verticalAxes;
            }
        }

        public ObservableCollection<BaseVerticalAxisViewModel> HiddenVerticalAxes
        {
            get
            {
                return _hiddenVerticalAxes;
            }
        }

        public ObservableCollection<YAxisDragModifier> YAxisDragModifiers
        {
            get
            {
                return _yAxisDragModifiers;
            }
        }

        public string HorizontalTitle
        {
            get
            {
                // Shows the full window span while both cursors sit on the edges (0 and 1).
                // Otherwise it shows the absolute distance between the cursors, so their order
                // does not matter. Only non-zero parts are written: 1 day, 2 h, 0 min and 5 s
                // gives "1d 2h 5s", a zero span gives an empty string, and a title without days
                // starts with a space.
                TimeSpan timeSpan = TimeSpan;
                if ( Cursor1Position != 0 || Cursor2Position != 1 )
                {
                    long c1Ticks = GetCursorDate( Cursor1Position ).Ticks;
                    long c2Ticks = GetCursorDate( Cursor2Position ).Ticks;
                    timeSpan = new TimeSpan( Math.Abs( c1Ticks - c2Ticks ) );
                }

                string title = string.Empty;
                if ( timeSpan.Days > 0 )
                {
                    title += string.Format( "{0}d", timeSpan.Days );
                }
                if ( timeSpan.Hours > 0 )
                {
                    title += string.Format( " {0}h", timeSpan.Hours );
                }
                if ( timeSpan.Minutes > 0 )
                {
                    title += string.Format( " {0}m", timeSpan.Minutes );
                }
                if ( timeSpan.Seconds > 0 )
                {
                    title += string.Format( " {0}s", timeSpan.Seconds );
                }
                if ( timeSpan.Milliseconds >= 1 )
                {
                    title += string.Format( " {0}ms", timeSpan.Milliseconds );
                }
                return title;
            }
        }

        /// <summary>
        /// Width of the visible window; UpdateVisualRange reuses it to keep the window size while
        /// following new data.
        /// </summary>
        public TimeSpan TimeSpan
        {
            get
            {
                return HorizontalRange.Max - HorizontalRange.Min;
            }
        }

        public DateRange HorizontalRange
        {
            get
            {
                return _horizontalRange;
            }
            set
            {
                // An equal range returns early, before anything is written or signalled. This
                // keeps a VisualHorizontalRange notification, which DescriptorPropertyChanged maps
                // back to this setter, from repeating the work when the range already matches.
                if ( _horizontalRange != null && _horizontalRange.Equals( value ) )
                {
                    return;
                }
                _horizontalRange = value;

                // TrendOptions must already be set here, which is why SetOptions assigns it before
                // touching HorizontalRange.
                TrendOptions.VisualHorizontalRange = new Obtanix.ToolKit.Tool.Range<DateTime>( _horizontalRange.Min, _horizontalRange.Max );
                // The chart counts as frozen when the window ends more than two sample periods,
                // read as milliseconds, before the newest data. With SampleRate 500 the limit is
                // 1000 ms, so newest data at 10 s and a window ending at 8.5 s leave a 1.5 s gap
                // and IsFrozen is true.
                TrendOptions.IsFrozen = _lastPlotUpdateTime.Subtract( _horizontalRange.Max ) > TimeSpan.FromMilliseconds( TrendOptions.SampleRate * 2 );

                SetPlotCursorRange();
                SignalHorizontalRangeChanged();
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Converts both cursor fractions to dates once and hands the same pair to every plot view
        /// model.
        /// </summary>
        public void SetPlotCursorRange()
        {
            var c1 = GetCursorDate( Cursor1Position );
            var c2 = GetCursorDate( Cursor2Position );
            foreach ( PlotViewModelBase vm in _plotViewModels )
            {
                vm.SetCursorDates( c1, c2 );
            }
        }

        /// <summary>
        /// Linear interpolation over the visible window: Min plus the span's ticks times the
        /// fraction, truncated to whole ticks. A 60 s window and position 0.25 gives Min + 15 s.
        /// </summary>
        private DateTime GetCursorDate( double cursorPosition )
        {
            return new DateTime( _horizontalRange.Min.Ticks + (long)( _horizontalRange.Max.Subtract( _horizontalRange.Min ).Ticks * cursorPosition ) );
        }

        /// <summary>
        /// Moves the change subscription from the previous options to the new ones, then sets up
        /// the window. On the first call the window comes straight from the options. On later calls
        /// the current window is kept unless the new options' visual range has no overlap with the
        /// data log span; in that case it jumps to the last TimeSpan ending at lastUpdateTime.
        /// </summary>
        public void SetOptions(Obtanix.ToolKit.ITrendOptions options, DateTime originalStartTime, DateTime lastUpdateTime)
        {
            if ( TrendOptions != null )
            {
                TrendOptions.PropertyChanged -= new PropertyChangedEventHandler( DescriptorPropertyChanged );
            }

            TrendOptions = options;
            TrendOptions.PropertyChanged += new PropertyChangedEventHandler( DescriptorPropertyChanged );

            // An axis view model with no plot, added to both axis collections on each call;
            // RemoveDescriptor disposes it along with the plot axes.
            var tagHolderAxis = new BaseVerticalAxisViewModel();
            _verticalAxes.Add( tagHolderAxis );
            _hiddenVerticalAxes.Add( tagHolderAxis );

            if ( HorizontalRange == null )
            {
                HorizontalRange = ConvertDateRangeFrom( options.VisualHorizontalRange );
            }
            else
            {
                // only update horizontalRange if needed
                if ( !IsVisualHorizontalRangeWithinDataLogRange( originalStartTime, lastUpdateTime ) )
                {
                    HorizontalRange = new DateRange( lastUpdateTime - TrendOptions.TimeSpan, lastUpdateTime );
                }
            }
        }

        /// <summary>
        /// True when the visual range overlaps the log span from originalStartTime to
        /// lastUpdateTime at all: its start or end lies inside the span, or it covers the whole
        /// span. With a log from 10 to 20, a window from 5 to 12 overlaps through its end, while a
        /// window from 0 to 5 gives false.
        /// </summary>
        private bool IsVisualHorizontalRangeWithinDataLogRange( DateTime originalStartTime, DateTime lastUpdateTime )
        {
            return ( ( ( TrendOptions.VisualHorizontalRange.Min >= originalStartTime ) && ( TrendOptions.VisualHorizontalRange.Min <= lastUpdateTime ) ) || ( ( TrendOptions.VisualHorizontalRange.Max >= originalStartTime ) && ( TrendOptions.VisualHorizontalRange.Max <= lastUpdateTime ) ) || ( TrendOptions.VisualHorizontalRange.Min <= originalStartTime && TrendOptions.VisualHorizontalRange.Max >= lastUpdateTime ) );
        }

        /// <summary>
        /// A new Guid ties the plot view model, its visible axis and its hidden axis together.
        /// Cursor dates are pushed before the view model joins the collection, so it starts with
        /// the current cursors. dataLog must be non-null, even for calculated plots, because its
        /// MaxSampleCount becomes the capacity.
        /// </summary>
        public PlotViewModelBase AddPlot( Plot plot, DataLogBase dataLog, DataLogSource dataLogSource, Func<bool> isLiveTrending, TimeSpan sampleTimeOffset )
        {
            Guid id = Guid.NewGuid();
            PlotViewModelBase vm = CreatePlotViewModel( plot, id, dataLog, dataLogSource, isLiveTrending, dataLog.MaxSampleCount, sampleTimeOffset );

            vm.SetCursorDates( GetCursorDate( Cursor1Position ), GetCursorDate( Cursor2Position ) );
            vm.PropertyChanged += PlotViewModel_PropertyChanged;

            _plotViewModels.Add( vm );
            VerticalAxisViewModel vavm = new VerticalAxisViewModel( plot, id );
            vavm.PropertyChanged += VerticalAxisVm_PropertyChanged;
            _verticalAxes.Add( vavm );
            _hiddenVerticalAxes.Add( new HiddenVerticalAxisViewModel( plot, id ) );
            if ( vavm.DragModifier != null )
            {
                _yAxisDragModifiers.Add( vavm.DragModifier );
            }
            // The label provider depends on the view model's sample type, so it can only be chosen
            // after the view model exists.
            vavm.LabelProvider = GetAxisLabelProvider(vm);

            vavm.DragModifierChanged += VerticalAxisDragModifierChanged;

            // Rebuilds the error markers so they include this plot if it is a calculated one.
            UpdateErrorAnnotations();

            return vm;
        }

        /// <summary>
        /// Each of the three entries is looked up separately, and a missing one is skipped. Entries
        /// are unsubscribed and removed from their collections first, and disposed only after all
        /// three are gone, so collection listeners see the removal before disposal.
        /// </summary>
        public void RemovePlot( Plot plot )
        {
            PlotViewModelBase plotVM = _plotViewModels.FirstOrDefault( delegate( PlotViewModelBase plotViewModel )
            {
                return plotViewModel.IsForPlot( plot );
            } );
            if ( plotVM != null )
            {
                plotVM.PropertyChanged -= PlotViewModel_PropertyChanged;
                _plotViewModels.Remove( plotVM );
            }

            BaseVerticalAxisViewModel vVM = _verticalAxes.FirstOrDefault( delegate( BaseVerticalAxisViewModel axis )
            {
                return axis.IsForPlot( plot );
            } );
            if ( vVM != null )
            {
                vVM.PropertyChanged -= VerticalAxisVm_PropertyChanged;
                _verticalAxes.Remove( vVM );
                if ( vVM.DragModifier != null )
                {
                    _yAxisDragModifiers.Remove( vVM.DragModifier );
                }
                vVM.DragModifierChanged -= VerticalAxisDragModifierChanged;
            }
            BaseVerticalAxisViewModel hVM = _hiddenVerticalAxes.FirstOrDefault( delegate( BaseVerticalAxisViewModel axis )
            {
                return axis.IsForPlot( plot );
            } );
            if ( hVM != null )
            {
                _hiddenVerticalAxes.Remove( hVM );
            }

            if ( vVM != null )
            {
                vVM.Dispose();
            }
            if ( hVM != null )
            {
                hVM.Dispose();
            }
            if ( plotVM != null )
            {
                plotVM.Dispose();
            }

            UpdateErrorAnnotations();
        }

        /// <summary>
        /// A calculated plot wins even when a data log source is given, and it gets no data log.
        /// Otherwise a non-null source selects a view model backed by that source, and the fallback
        /// is a trend view model that reads the data log.
        /// </summary>
        private PlotViewModelBase CreatePlotViewModel( Plot plot, Guid id, DataLogBase dataLog, DataLogSource dataLogSource, Func<bool> isLiveTrending, int? capacity, TimeSpan sampleTimeOffset )
        {
            if ( plot.IsCalculatedPlot )
            {
                return new CalculatedPlotViewModel( plot, id, isLiveTrending, capacity, sampleTimeOffset );
            }
            if ( dataLogSource != null )
            {
                return new DataLogPlotViewModel( plot, id, dataLog, dataLogSource, isLiveTrending, capacity, sampleTimeOffset );
            }
            return new TrendPlotViewModel( plot, id, dataLog, isLiveTrending, capacity, sampleTimeOffset );
        }
        /// <summary>
        /// Compares exact Type objects, so only Enum, int and bool get special providers; any other
        /// sample type, such as double, gets the rotational provider.
        /// </summary>
        private ILabelProvider GetAxisLabelProvider( PlotViewModelBase plotVm )
        {
            var sampleType = plotVm.SampleDataType;
            var plot = plotVm.Plot;
            if ( sampleType == typeof( Enum ) )
            {
                return new EnumLabelProvider( plot );
            }
            if (sampleType == typeof(int))
            {
                return new IntegerLabelProvider(plot);
            }
            if (sampleType == typeof(bool))
            {
                return new BooleanLabelProvider(plot);
            }

            return new RotationalLabelProvider(plot);

        }


        /// <summary>
        /// On an Expression change the axis label provider is picked again from the current sample
        /// type, and the markers are rebuilt. A Color change only rebuilds the markers, which copy
        /// the plot color.
        /// </summary>
        private void PlotViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "Expression" )
            {
                var plotVm = sender as PlotViewModelBase;
                if ( plotVm != null )
                {
                    var axisVm = _verticalAxes.FirstOrDefault( delegate ( BaseVerticalAxisViewModel axis ) { return axis.IsForPlot( plotVm.Plot ); } );
                    axisVm.LabelProvider = GetAxisLabelProvider(plotVm);
                }
                UpdateErrorAnnotations();
            }

            if ( e.PropertyName == "Color" )
            {
                UpdateErrorAnnotations();
            }
        }

        /// <summary>
        /// Makes the plot view models and both axis collections follow the order of
        /// TrendOptions.Plots, moving each plot's entries to its index in that list. With view
        /// models [A, B] and plots [B, A], B moves from 1 to 0 and A is then already at 1. Entries
        /// that match no listed plot end up after the matched ones. Every listed plot needs a view
        /// model and both axes.
        /// </summary>
        public void ReorderPlots()
        {
            int index = 0;

            foreach ( var plot in TrendOptions.Plots )
            {
                var plotViewModel = _plotViewModels.FirstOrDefault(vm => vm.IsForPlot(plot));

                var oldPlotIndex = _plotViewModels.IndexOf(plotViewModel);
                _plotViewModels.Move(oldPlotIndex, index);

                var verticalAxisViewModel = _verticalAxes.First(axis => axis.IsForPlot(plot));
                var oldVertIndex = _verticalAxes.IndexOf(verticalAxisViewModel);
                _verticalAxes.Move(oldVertIndex, index);

                var hiddenVerticalAxisViewModel = _hiddenVerticalAxes.First(axis => axis.IsForPlot(plot));
                var oldHidVertIndex = _hiddenVerticalAxes.IndexOf(hiddenVerticalAxisViewModel);
                _hiddenVerticalAxes.Move(oldHidVertIndex, index);

                index++;
            }
        }

        /// <summary>
        /// Tears down everything that SetOptions and AddPlot built, and does nothing when no
        /// options are set. Plot view models are copied out and the collection is cleared before
        /// they are disposed. Axes are unsubscribed and disposed before their collections are
        /// cleared, and finally the options are unhooked and set to null.
        /// </summary>
        public void RemoveDescriptor()
        {
            if ( TrendOptions == null )
            {
                return;
            }

            var plotVms = _plotViewModels.ToArray();
            _plotViewModels.Clear();
            foreach ( PlotViewModelBase plotVm in plotVms )
            {
                plotVm.PropertyChanged -= PlotViewModel_PropertyChanged;
                plotVm.Dispose();
            }

            foreach ( BaseVerticalAxisViewModel vAxis in _verticalAxes )
            {
                vAxis.PropertyChanged -= VerticalAxisVm_PropertyChanged;
                if ( vAxis.DragModifier != null )
                {
                    _yAxisDragModifiers.Remove( vAxis.DragModifier );
                }
                vAxis.DragModifierChanged -= VerticalAxisDragModifierChanged;
                vAxis.Dispose();
            }
            _verticalAxes.Clear();

            foreach ( BaseVerticalAxisViewModel hAxis in _hiddenVerticalAxes )
            {
                hAxis.Dispose();
            }
            _hiddenVerticalAxes.Clear();

            _yAxisDragModifiers.Clear();

            TrendOptions.PropertyChanged -= new PropertyChangedEventHandler( DescriptorPropertyChanged );
            TrendOptions = null;
        }

        /// <summary>
        /// Calculated plots are always recomputed with zero offset, whatever plotsToUpdate holds;
        /// other plots update only if they are listed, using the given offset. The markers are
        /// cleared first and then rebuilt from the new evaluation errors.
        /// </summary>
        public void UpdateDataSeries( TimeSpan offset, IEnumerable<PlotViewModelBase> plotsToUpdate )
        {
            ErrorAnnotations.Clear();
            foreach ( PlotViewModelBase vm in _plotViewModels )
            {
                if ( vm is CalculatedPlotViewModel )
                {
                    vm.UpdateDataSeries( TimeSpan.Zero );
                }
                else if ( plotsToUpdate.Contains( vm ) )
                {
                    vm.UpdateDataSeries( offset );
                }
            }
            UpdateErrorAnnotations();
        }

        public void ClearPlotDataSeries()
        {
            foreach ( PlotViewModelBase vm in _plotViewModels )
            {
                vm.ClearDataSeries();
            }
        }

        /// <summary>
        /// Resets every axis's visible range, puts the window back to the options' default range,
        /// marks the chart as at extents and empties the zoom history.
        /// </summary>
        public void RestoreDefaults()
        {
            foreach ( BaseVerticalAxisViewModel avm in _verticalAxes )
            {
                avm.RestoreVisibleRangeToDefaults();
            }
            HorizontalRange = ConvertDateRangeFrom( TrendOptions.DefaultHorizontalRange );
            ZoomState = ZoomStates.AtExtents;
            ZoomHistory.Clear();
        }

        public void MoveCursor1( object amount )
        {
            // Takes the step as any object whose text parses as a double, so "0.01" moves the
            // cursor by 1% of the window. The setter's snapping also keeps the result within 0 to
            // 1.
            Cursor1Position += Double.Parse( amount.ToString() );
        }

        public void MoveCursor2( object amount )
        {
            Cursor2Position += Double.Parse( amount.ToString() );
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Stores the new data time before moving the window, so IsFrozen is judged against it. The
        /// window keeps its width and ends exactly at lastUpdateTime, which leaves IsFrozen false
        /// for a positive sample rate.
        /// </summary>
        internal void UpdateVisualRange( DateTime lastUpdateTime )
        {
            _lastPlotUpdateTime = lastUpdateTime;
            HorizontalRange = new DateRange( lastUpdateTime - TimeSpan, lastUpdateTime );
        }
        #endregion

        /// <summary>
        /// Pushes the options' MaxSampleCount to every plot; it runs when Capacity or SampleRate
        /// changes.
        /// </summary>
        private void SetCapacity()
        {
            foreach ( PlotViewModelBase vm in PlotViewModels )
            {
                vm.SetCapacity( TrendOptions.MaxSampleCount );
            }
        }

        private void VerticalAxisVm_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Re-raises VerticalAxes so that bindings on it re-read the collection when an axis
            // changes side or visibility.
            if ( e.PropertyName.Equals( "AxisAlignment" ) || e.PropertyName.Equals( "Visibility" ) )
            {
                SignalPropertyChanged( "VerticalAxes" );
            }
        }

        /// <summary>
        /// Swaps a replaced drag modifier in the shared collection; either side may be null when a
        /// modifier is added or dropped.
        /// </summary>
        private void VerticalAxisDragModifierChanged( YAxisDragModifier oldModifier, YAxisDragModifier newModifier )
        {
            if ( oldModifier != null )
            {
                _yAxisDragModifiers.Remove( oldModifier );
            }
            if ( newModifier != null )
            {
                _yAxisDragModifiers.Add( newModifier );
            }
        }

        private DateRange ConvertDateRangeFrom( Obtanix.ToolKit.Tool.Range<DateTime> dateRange )
        {
            return new DateRange( dateRange.Min, dateRange.Max );
        }

        private void DescriptorPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Maps option changes onto the chart. A new TimeSpan keeps the window's right edge and
            // moves its start: a window ending at 60 s with a TimeSpan of 20 s becomes 40 s to 60
            // s. A new file name resets the zoom and reloads every plot with zero offset, and a
            // capacity or sample rate change resizes the plots.
            if ( e.PropertyName == "TimeSpan" )
            {
                HorizontalRange = new DateRange( HorizontalRange.Max - TrendOptions.TimeSpan, HorizontalRange.Max );
            }
            else if ( e.PropertyName == "VisualHorizontalRange" )
            {
                HorizontalRange = ConvertDateRangeFrom( TrendOptions.VisualHorizontalRange );
            }
            else if ( e.PropertyName == "Cursor1Pos" )
            {
                // Assigning through the setter applies edge snapping and sends the new cursor
                // dates to the plots.
                Cursor1Position = TrendOptions.Cursor1Pos;
            }
            else if ( e.PropertyName == "Cursor2Pos" )
            {
                Cursor2Position = TrendOptions.Cursor2Pos;
            }
            else if ( e.PropertyName == "FileName" )
            {
                RestoreDefaults();
                UpdateDataSeries( TimeSpan.Zero, _plotViewModels );
            }
            else if ( e.PropertyName.Equals( "Capacity" ) || e.PropertyName.Equals( "SampleRate" ) )
            {
                SetCapacity();
            }
        }

        private void SignalHorizontalRangeChanged()
        {
            // Re-announces everything derived from the window, then tells the zoom commands to
            // check their state again.
            SignalPropertyChanged( "HorizontalRange" );
            SignalPropertyChanged( "HorizontalTitle" );
            SignalPropertyChanged( "Cursor1Text" );
            SignalPropertyChanged( "Cursor2Text" );

            SignalZoomCommandsChanged();
        }

        protected void SignalPropertyChanged( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        private void SignalZoomCommandsChanged()
        {
            ZoomCommandsAdapter.CommandChanged?.Invoke();
        }

        /// <summary>
        /// Removes markers one at a time, which raises a Remove notification per item rather than
        /// the single Reset that Clear raises. It then adds one marker for each evaluation error of
        /// each calculated plot. A marker sits at the error's timestamp, at 95% of the plot's Y
        /// axis height in relative Y coordinates, and is colored like the plot.
        /// </summary>
        private void UpdateErrorAnnotations()
        {
            foreach (var item in ErrorAnnotations.ToArray())
                ErrorAnnotations.Remove(item);

            foreach (var vm in _plotViewModels)
            {
                var calcVm = vm as CalculatedPlotViewModel;
                if (calcVm != null)
                {
                    var reports = calcVm.Plot.Expression.EvaluationErrors;
                    foreach (var error in reports)
                    {
                        ErrorAnnotations.Add(new WarningAnnotation()
                        {
                            X1 = error.Timestamp,
                            Y1 = 0.95,
                            YAxisId = vm.YAxisId,
                            CoordinateMode = AnnotationCoordinateMode.RelativeY,
                            ToolTip = $@"Calculation error: {vm.Plot.Label} : {error.Message}",
                            Color = Color.FromArgb(vm.Color.A, vm.Color.R, vm.Color.G, vm.Color.B)
                        });
                    }
                }
            }
        }
    }
}
