/*
 * Drives a SciChart column chart from a BarChartDescriptor. Each descriptor bar becomes a
 * BarViewModel whose value is one point in _dataSeries, placed at an x equal to its position in
 * BarViewModels, and it also gets a status-image annotation and a label annotation in
 * BarChartAnnotations. Reference lines and thresholds from the descriptor become further
 * annotations in that same collection. LowValue and HighValue set the value axis range and the
 * column baseline. Descriptor collection events and property changes keep the view models, data
 * series and annotations in step, and Dispose unhooks the handlers attached here and disposes the
 * view models created here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

using SciChart.Charting.Model.ChartSeries;
using Obtanix.ToolKit.Tool.ReferenceLine;

using IRange = SciChart.Data.Model.IRange;

namespace Obtanix.ToolKitWpf.Tool
{
    public class BarChartViewModel : ParameterDocumentUserViewModel, IDisposable
    {
        /// <summary>
        /// Kept only to hand to each bar, reference line and threshold view model created later.
        /// </summary>
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Raised when a bar label, a grid count or the bar color changes; Dispose sets it to null
        /// so subscribers are released.
        /// </summary>
        public event Action RefreshBarChart;
        /// <summary>
        /// The only series placed in RenderableSeries; its ZeroLineY baseline follows LowValue.
        /// </summary>
        private readonly ColumnRenderableSeriesViewModel _seriesViewModel = new ColumnRenderableSeriesViewModel();
        /// <summary>
        /// One point per bar: x is the bar's index in BarViewModels and y is its value. Points are
        /// appended in SynchronizeBarViewModels and updated in place by
        /// BarViewModelPropertyChanged.
        /// </summary>
        private readonly SciChart.Charting.Model.DataSeries.XyDataSeries<double, double> _dataSeries =
            new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();

        public ObservableCollection<BarViewModel> BarViewModels { get; } =
            new ObservableCollection<BarViewModel>();

        /// <summary>
        /// Mixes per-bar status-image and label annotations with reference-line and threshold
        /// annotations, so lookups filter by type or by owning bar.
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> BarChartAnnotations { get; } =
            new ObservableCollection<IAnnotationViewModel>();

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeries { get; } =
            new ObservableCollection<IRenderableSeriesViewModel>();

        public BarChartViewModel(BarChartDescriptor descriptor,
                                 ParameterDocumentUserRegistry registry,
                                 ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                 IServiceProvider serviceProvider,
                                 IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            BarChartDescriptor = descriptor;
            _userInteraction = userInteraction;

            // LowValue must exist before ZeroLineY is set from it below.
            LowValue = new DoubleValueSourceViewModel(BarChartDescriptor.LowValue, registry, pollingGroupProvider, serviceProvider, userInteraction);
            LowValue.PropertyChanged += LowValue_PropertyChanged;

            HighValue = new DoubleValueSourceViewModel(BarChartDescriptor.HighValue, registry, pollingGroupProvider, serviceProvider, userInteraction);
            HighValue.PropertyChanged += HighValue_PropertyChanged;

            // Each subscription here is removed again in Dispose.
            BarChartDescriptor.Bars.CollectionChanged += BarsChanged;
            BarChartDescriptor.ChildrenOrderChanged += SynchronizeBarViewModels;
            BarChartDescriptor.ReferenceLines.CollectionChanged += ReferenceLinesChanged;
            BarChartDescriptor.Thresholds.CollectionChanged += ThresholdsChanged;

            _seriesViewModel.DataSeries = _dataSeries;
            _seriesViewModel.PaletteProvider = new BarPalletProvider(this);
            // SciChart treats DataPointWidth as the fraction of each point's slot that a column
            // fills.
            _seriesViewModel.DataPointWidth = 0.6;
            _seriesViewModel.ZeroLineY = LowValue.Value;
            _seriesViewModel.AntiAliasing = false;

            RenderableSeries.Add(_seriesViewModel);

            // Bars are built before BarsLabelProvider is created, because it is handed the
            // BarViewModels collection, and before the tick provider.
            SynchronizeBarViewModels();
            BarsLabelProvider = new BarsLabelProvider(BarViewModels);
            TickProvider = new BarChartTickProvider(this);

            AddReferenceLines(BarChartDescriptor.ReferenceLines);
            AddThresholds(BarChartDescriptor.Thresholds);
        }

        public override void Dispose()
        {
            base.Dispose();

            LowValue.PropertyChanged -= LowValue_PropertyChanged;
            HighValue.PropertyChanged -= HighValue_PropertyChanged;
            LowValue.Dispose();
            HighValue.Dispose();

            if (_seriesViewModel.PaletteProvider is IDisposable pp)
            {
                pp.Dispose();
            }
            BarChartDescriptor.Bars.CollectionChanged -= BarsChanged;
            BarChartDescriptor.ChildrenOrderChanged -= SynchronizeBarViewModels;
            BarChartDescriptor.ReferenceLines.CollectionChanged -= ReferenceLinesChanged;
            BarChartDescriptor.Thresholds.CollectionChanged -= ThresholdsChanged;

            // Each bar is unhooked from BarViewModelPropertyChanged before it is removed and
            // disposed.
            while (BarViewModels.Count > 0)
            {
                var bar = BarViewModels[0];
                bar.PropertyChanged -= BarViewModelPropertyChanged;
                BarViewModels.Remove(bar);
                bar.Dispose();
            }

            // Reference and threshold lines are unhooked and disposed through their shared
            // base-line type before the collection is cleared.
            foreach (var refLine in BarChartAnnotations.OfType<BaseLineAnnotationViewModel>())
            {
                refLine.PropertyChanged -= ReferenceLineAnnotationVmPropertyChanged;
                refLine.Dispose();
            }
            BarChartAnnotations.Clear();

            _dataSeries.Clear(false);

            RefreshBarChart = null;

            BarsLabelProvider?.Dispose();
            BarsLabelProvider = null;
            TickProvider = null;
        }

        public BarChartDescriptor BarChartDescriptor { get; }

        public string ChartTitle => BarChartDescriptor.ChartTitle.ToString();

        /// <summary>
        /// The first bar whose connected-units text differs from the descriptor's default text
        /// wins. For example, with default "Value" and bars giving "Value", "bar", "bar", the
        /// result is "bar". Otherwise the descriptor's title is used, and a single space is
        /// returned when that title is empty. ConnectedBarUnitsDiffer signals this property.
        /// </summary>
        public string GridAxisTitle
        {
            get
            {
                foreach (var barVm in BarViewModels)
                {
                    var text = barVm.GetConnectedUnits(BarChartDescriptor.GridAxisTitle.DefaultText);
                    if (!text.Equals(BarChartDescriptor.GridAxisTitle.DefaultText))
                    {
                        return text;
                    }
                }
                var title = BarChartDescriptor.GridAxisTitle.ToString();
                if (!string.IsNullOrEmpty(title))
                {
                    return title;
                }

                return " ";
            }
        }

        public string ParameterNameAxisTitle => BarChartDescriptor.ParameterNameAxisTitle.ToString();
        
        public MatchCollection HighlightedChartTitleText => GetHighlightText("ChartTitle");
        
        public MatchCollection HighlightedGridAxisText => GetHighlightText("GridAxisTitle");

        public MatchCollection HighlightedParameterNameAxisText => GetHighlightText("ParameterNameAxisTitle");
        
        /// <summary>
        /// Returns matches only when the descriptor's highlighted property has exactly this name,
        /// and null otherwise; DescriptorPropertyChanged re-signals all three highlight properties.
        /// </summary>
        private MatchCollection GetHighlightText(string propertyName)
        {
            if (null != BarChartDescriptor.HighlightedProperty && BarChartDescriptor.HighlightedProperty.PropertyName == propertyName)
            {
                return BarChartDescriptor.HighlightedProperty.MatchingTextValues;
            }
            return null;
        }

        /// <summary>
        /// A horizontal chart puts the bar axis (x data) on the left and the values along the
        /// bottom; a vertical chart does the reverse.
        /// </summary>
        public SciChart.Charting.Visuals.Axes.AxisAlignment XAxisAlignment => 
            BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                ? SciChart.Charting.Visuals.Axes.AxisAlignment.Left
                : SciChart.Charting.Visuals.Axes.AxisAlignment.Bottom;

        public SciChart.Charting.Visuals.Axes.AxisAlignment YAxisAlignment =>
            BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                ? SciChart.Charting.Visuals.Axes.AxisAlignment.Bottom
                : SciChart.Charting.Visuals.Axes.AxisAlignment.Left;

        /// <summary>
        /// A new range is built on every read; both LowValue and HighValue changes signal it.
        /// </summary>
        public IRange VisibleRange => new SciChart.Data.Model.DoubleRange(LowValue.Value, HighValue.Value);

        public DoubleValueSourceViewModel LowValue { get; }

        public DoubleValueSourceViewModel HighValue { get; }

        public int MajorGrid => BarChartDescriptor.MajorGrid;

        public int MinorGrid => BarChartDescriptor.MinorGrid;

        public BarsLabelProvider BarsLabelProvider { get; private set; }

        public SciChart.Charting.Numerics.TickProviders.ITickProvider TickProvider { get; private set; }

        public ChartOrientation Orientation => BarChartDescriptor.Orientation;

        /// <summary>
        /// In both orientations the one-pixel border lies on the side of the axis that faces the
        /// plot area.
        /// </summary>
        public Thickness XAxisBorderThickness =>
            BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                ? new Thickness(0, 0, 1, 0)
                : new Thickness(0, 1, 0, 0);

        public Thickness YAxisBorderThickness =>
            BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                ? new Thickness(0, 1, 0, 0)
                : new Thickness(0, 0, 1, 0);

        public Thickness YAxisTitleMargin =>
            BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                ? new Thickness(0, 0, -4, 0)
                : new Thickness(0, 0, 8, 0);

        /// <summary>
        /// The tool's layout version; -1 when the services hold no ILayoutVersionProvider.
        /// </summary>
        public int LayoutVersion => GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;

        /// <summary>
        /// Only layout version 0 gets the offset margins, with a -7 bottom when horizontal. Any
        /// other version, including -1 when no provider is registered, gets (0,0,5,0).
        /// </summary>
        public Thickness ChartMargin
        {
            get
            {
                if (LayoutVersion == 0)
                {
                    return BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                        ? new Thickness(2, 17, 11, -7)
                        : new Thickness(2, 17, 11, 0);
                }
                return new Thickness(0, 0, 5, 0);
            }
        }

        /// <summary>
        /// This getter has a side effect. Besides returning the largest MinimumSize.Width among the
        /// line annotations, it pushes that maximum back to each of them, so all lines share one
        /// width. For example, widths 40 and 65 return 65 and set 65 on both. It returns 0 when
        /// there are no lines.
        /// </summary>
        public double AnnotationMinimumWidth
        {
            get
            {
                var referenceLinesAnnotationViewModels = BarChartAnnotations.OfType<BaseLineAnnotationViewModel>();
                var maxMinimumWidth = 0d;
                foreach (var referenceLinesAnnotationViewModel in referenceLinesAnnotationViewModels)
                {
                    maxMinimumWidth = Math.Max(maxMinimumWidth, referenceLinesAnnotationViewModel.MinimumSize.Width);
                }
                // The OfType query is lazy, so this second pass enumerates BarChartAnnotations
                // again.
                foreach (var referenceLinesAnnotationViewModel in referenceLinesAnnotationViewModels)
                {
                    referenceLinesAnnotationViewModel.SetAnnotationGroupMinimumSize(maxMinimumWidth);
                }
                return maxMinimumWidth;
            }
        }

        /// <summary>
        /// Same maximum as the width, but nothing is pushed back to the annotations; it returns 0
        /// when there are no lines.
        /// </summary>
        public double AnnotationMinimumHeight
        {
            get
            {
                var referenceLinesAnnotationViewModels = BarChartAnnotations.OfType<BaseLineAnnotationViewModel>();
                var maxMinimumHeight = 0d;
                foreach (var referenceLinesAnnotationViewModel in referenceLinesAnnotationViewModels)
                {
                    maxMinimumHeight = Math.Max(maxMinimumHeight, referenceLinesAnnotationViewModel.MinimumSize.Height);
                }
                return maxMinimumHeight;
            }
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The description is passed as a lambda, so each call reads the descriptor's current
            // text.
            return new HelpInformationDescriptorViewModel(BarChartDescriptor.HelpInformation, ServiceProvider, () => BarChartDescriptor.HelpInformation.Description);
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroup)
        {
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroup)
        {
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroup)
        {
        }

        private void BarsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SynchronizeBarViewModels();
        }

        /// <summary>
        /// A Value change rewrites only that bar's point, found by its index in BarViewModels,
        /// which equals its x. A Label change only requests a full redraw.
        /// </summary>
        private void BarViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Value"))
            {
                var barVm = (BarViewModel)sender;
                _dataSeries.Update(BarViewModels.IndexOf(barVm), barVm.Value);
            }

            if (e.PropertyName.Equals("Label"))
            {
                RefreshBarChart?.Invoke();
            }
        }

        /// <summary>
        /// Returns early when AreBarViewModelsSynchronized reports no change. Otherwise it tears
        /// down every bar view model together with its two annotations, clears the series, and
        /// rebuilds everything from the descriptor.
        /// </summary>
        private void SynchronizeBarViewModels()
        {
            if (AreBarViewModelsSynchronized())
            {
                return;
            }

            foreach (var removedBarVm in BarViewModels)
            {
                removedBarVm.PropertyChanged -= BarViewModelPropertyChanged;

                // Each bar gets exactly one status-image and one label annotation, both added in
                // the loop below; First finds them by their owning BarViewModel.
                var barValue = (StatusImageAnnotationViewModel)BarChartAnnotations.First(
                        annotation => annotation is StatusImageAnnotationViewModel statusImage
                            && statusImage.BarViewModel == removedBarVm);
                BarChartAnnotations.Remove(barValue);
                barValue.Dispose();

                var barLabel = (BarLabelAnnotationViewModel)BarChartAnnotations.First(
                        annotation => annotation is BarLabelAnnotationViewModel label
                            && label.BarViewModel == removedBarVm);
                BarChartAnnotations.Remove(barLabel);
                barLabel.Dispose();

                removedBarVm.Dispose();
            }
            BarViewModels.Clear();
            // The points are cleared without touching RenderableSeries, so the series view model
            // and its palette stay in place.
            _dataSeries.Clear(false);

            // Horizontal charts take the bars in reverse order. With descriptor bars A, B, C, the
            // series gets C at x 0, B at x 1 and A at x 2.
            var bars = BarChartDescriptor.Orientation == ChartOrientation.Horizontal
                ? (IEnumerable<Bar>)BarChartDescriptor.Bars.Reverse()
                : BarChartDescriptor.Bars;

            foreach (var bar in bars)
            {
                // Count is read before Add, so it equals this bar's index and matches the x
                // appended below.
                var barVm = new BarViewModel(bar, BarViewModels.Count, BarChartDescriptor, this, ConnectedBarUnitsDiffer, Registry, PollingGroupProvider, ServiceProvider, _userInteraction);
                BarViewModels.Add(barVm);
                barVm.PropertyChanged += BarViewModelPropertyChanged;

                BarChartAnnotations.Add(new StatusImageAnnotationViewModel(barVm));
                BarChartAnnotations.Add(new BarLabelAnnotationViewModel(barVm));
                _dataSeries.Append(BarViewModels.IndexOf(barVm), barVm.Value);
            }
        }

        private bool AreBarViewModelsSynchronized()
        {
            // A different number of bars always forces a rebuild; with no bars on either side the
            // method returns true.
            if (BarChartDescriptor.Bars.Count != BarViewModels.Count)
            {
                return false;
            }
            var i = 0;
            foreach (var bar in BarChartDescriptor.Bars)
            {
                if (BarViewModels[i].Descriptor != bar)
                {
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// Takes an untyped IEnumerable so that both the descriptor's collection and an event's
        /// NewItems can be passed; each item is cast to ReferenceLine. Each line receives
        /// UpdateThresholds, which refreshes every threshold annotation.
        /// </summary>
        private void AddReferenceLines(System.Collections.IEnumerable referenceLines)
        {
            foreach (ReferenceLine referenceLineDescriptor in referenceLines)
            {
                var referenceLineVm = new ReferenceLineAnnotationViewModel(referenceLineDescriptor, BarChartDescriptor,
                                                                           UpdateThresholds, Registry,
                                                                           PollingGroupProvider, ServiceProvider, _userInteraction);
                referenceLineVm.PropertyChanged += ReferenceLineAnnotationVmPropertyChanged;
                BarChartAnnotations.Add(referenceLineVm);
            }
        }

        /// <summary>
        /// Shared by reference and threshold lines. It re-raises the annotation's property name as
        /// this view model's own and also signals AnnotationMinimumWidth, so the view re-reads the
        /// width, which in turn re-pushes the shared group width.
        /// </summary>
        private void ReferenceLineAnnotationVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(e.PropertyName);
            SignalPropertyChanged("AnnotationMinimumWidth");
        }

        /// <summary>
        /// Only Add and Remove are handled; Reset, Replace and Move leave the annotations
        /// unchanged. A removed item's annotation is matched with IsFor, then unhooked, removed and
        /// disposed.
        /// </summary>
        private void ReferenceLinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                AddReferenceLines(e.NewItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DoubleValueSourceDescriptor removedItem in e.OldItems)
                {
                    var referenceLineVm = BarChartAnnotations.OfType<ReferenceLineAnnotationViewModel>().First(
                        (referenceLineViewModel) => referenceLineViewModel.IsFor(removedItem));
                    referenceLineVm.PropertyChanged -= ReferenceLineAnnotationVmPropertyChanged;
                    BarChartAnnotations.Remove(referenceLineVm);
                    referenceLineVm.Dispose();
                }
            }
        }

        private void RecreateReferenceLines()
        {
            // ToArray takes a snapshot, because the loop removes items from the same collection it
            // would otherwise be enumerating.
            var oldReferenceLines = BarChartAnnotations.OfType<ReferenceLineAnnotationViewModel>().ToArray();
            foreach (var referenceLine in oldReferenceLines)
            {
                referenceLine.PropertyChanged -= ReferenceLineAnnotationVmPropertyChanged;
                BarChartAnnotations.Remove(referenceLine);
                referenceLine.Dispose();
            }

            AddReferenceLines(BarChartDescriptor.ReferenceLines);
        }

        private void AddThresholds(System.Collections.IEnumerable thresholds)
        {
            foreach (Threshold thresholdDescriptor in thresholds)
            {
                // Threshold lines also receive FindThresholdLineColor, so their color can depend
                // on the other thresholds and the current range.
                var thresholdLineVm = new ThresholdLineAnnotationViewModel(thresholdDescriptor, BarChartDescriptor, FindThresholdLineColor,
                                                                           UpdateThresholds, Registry,
                                                                           PollingGroupProvider, ServiceProvider, _userInteraction);
                thresholdLineVm.PropertyChanged += ReferenceLineAnnotationVmPropertyChanged;
                BarChartAnnotations.Add(thresholdLineVm);
            }
        }

        /// <summary>
        /// Handled like ReferenceLinesChanged: only Add and Remove act, and removed items are
        /// matched with IsFor.
        /// </summary>
        private void ThresholdsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
           if (e.Action == NotifyCollectionChangedAction.Add)
            {
                AddThresholds(e.NewItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DoubleValueSourceDescriptor removedItem in e.OldItems)
                {
                    var thresholdLineVm = BarChartAnnotations.OfType<ThresholdLineAnnotationViewModel>().First(
                        (referenceLineViewModel) => referenceLineViewModel.IsFor(removedItem));
                    thresholdLineVm.PropertyChanged -= ReferenceLineAnnotationVmPropertyChanged;
                    BarChartAnnotations.Remove(thresholdLineVm);
                    thresholdLineVm.Dispose();
                }
            }
        }

        private void RecreateThresholds()
        {
            // Snapshot for the same reason as in RecreateReferenceLines.
            var oldThresholds = BarChartAnnotations.OfType<ThresholdLineAnnotationViewModel>().ToArray();
            foreach (var threshold in oldThresholds)
            {
                threshold.PropertyChanged -= ReferenceLineAnnotationVmPropertyChanged;
                BarChartAnnotations.Remove(threshold);
                threshold.Dispose();
            }

            AddThresholds(BarChartDescriptor.Thresholds);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // An orientation change re-signals every orientation-dependent layout property, then
            // runs the bar rebuild and recreates all reference and threshold annotations.
            if (e.PropertyName.Equals("Orientation"))
            {
                SignalPropertyChanged("XAxisAlignment");
                SignalPropertyChanged("YAxisAlignment");
                SignalPropertyChanged("XAxisBorderThickness");
                SignalPropertyChanged("YAxisBorderThickness");
                SignalPropertyChanged("YAxisTitleMargin");
                SignalPropertyChanged("ChartMargin");
                SignalPropertyChanged("Orientation");
                SynchronizeBarViewModels();
                RecreateReferenceLines();
                RecreateThresholds();
            }
            else if (e.PropertyName.Equals("MinorGrid") || e.PropertyName.Equals("MajorGrid"))
            {
                RefreshBarChart?.Invoke();
            }
            else if (e.PropertyName.Equals("BarColor"))
            {
                RefreshBarChart?.Invoke();
            }
            else if (e.PropertyName == "HighlightedProperty")
            {
                SignalPropertyChanged("HighlightedParameterNameAxisText");
                SignalPropertyChanged("HighlightedGridAxisText");
                SignalPropertyChanged("HighlightedChartTitleText");
            }
        }

        /// <summary>
        /// HighValue affects only the visible range, not the column baseline.
        /// </summary>
        private void HighValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Value"))
            {
                SignalPropertyChanged("VisibleRange");
            }
        }

        private void LowValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Value"))
            {
                // The column baseline is kept at the bottom of the range. With LowValue 10, a bar
                // of 25 is drawn from 10 up to 25.
                _seriesViewModel.ZeroLineY = LowValue.Value;
                SignalPropertyChanged("VisibleRange");
            }
        }

        /// <summary>
        /// Passed to each BarViewModel as a callback so that the axis title is re-read.
        /// </summary>
        private void ConnectedBarUnitsDiffer()
        {
            SignalPropertyChanged("GridAxisTitle");
        }
        /// <summary>
        /// Passed to every reference and threshold line as a callback; it refreshes each threshold
        /// annotation.
        /// </summary>
        private void UpdateThresholds()
        {
            foreach (var thresholdlineAnnotation in BarChartAnnotations.OfType<ThresholdLineAnnotationViewModel>())
            {
                thresholdlineAnnotation.Refresh();
            }
        }
        /// <summary>
        /// Starts from the descriptor's BarColor, with LowValue as the running value. It visits
        /// only the thresholds whose value lies within [LowValue, HighValue] inclusive, and each
        /// one may replace the color and advance currentValue by ref. With no thresholds in range,
        /// the result is BarColor.
        /// </summary>
        private SerializableColor FindThresholdLineColor(Threshold threshold, double value)
        {
            var barColor = BarChartDescriptor.BarColor;
            var currentValue = LowValue.Value;
            foreach (var thresholdlineAnnotation in BarChartAnnotations.OfType<ThresholdLineAnnotationViewModel>())
            {
                if (thresholdlineAnnotation.Value >= LowValue.Value && thresholdlineAnnotation.Value <= HighValue.Value)
                {
                    barColor = thresholdlineAnnotation.CheckThresholdLineColor(value, ref currentValue, barColor);
                }
            }
            return barColor;
        }
    }
}
