/*
 * Presents an XY chart descriptor to a WPF view. Most properties pass straight through to
 * XYChartViewDescriptor. The legend's grid row, column, orientation, width and alignment are
 * derived from LegendPosition and ShowLegend. Data holds one DataSeriesViewModel per descriptor
 * series. The constructor fills Data and subscribes to the descriptor's series collection and to
 * each series' PropertyChanged; the handlers keep Data in step and raise the derived property
 * names again so bindings refresh. Dispose undoes those subscriptions and disposes the child view
 * models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.PlottingData;
using Orientation = System.Windows.Controls.Orientation;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using GridLength = System.Windows.GridLength;
using GridUnitType = System.Windows.GridUnitType;

namespace Obtanix.ToolKitWpf.Tool
{
   public class XYChartViewModel : ComponentViewModelBase
   {
      /// <summary>
      /// Row and column indices for the two legend placements, returned by LegendRow and
      /// LegendColumn: a bottom legend sits at row 4, column 0, and a right legend at row 1, column
      /// 3.
      /// </summary>
      private const int LegendBottomColumn = 0;
      private const int LegendRightColumn = 3;
      private const int LegendBottomRow = 4;
      private const int LegendRightRow = 1;
      /// <summary>
      /// Fixed width, in device-independent units, that LegendColumnWidth returns for a bottom or
      /// hidden legend.
      /// </summary>
      private const double LegendMinimumWidth = 25;
      private readonly XYChartViewDescriptor _descriptor;
      private readonly IUserInteraction _userInteraction;
      /// <summary>
      /// These two are not readonly because Dispose sets both to null. Until then they are passed
      /// to each DataSeriesViewModel created at start-up, on add or on reset.
      /// </summary>
      private ParameterDocumentUserRegistry _registry;
      private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

      public XYChartViewModel(XYChartViewDescriptor descriptor,
                              ParameterDocumentUserRegistry registry,
                              ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                              IServiceProvider serviceProvider,
                              IUserInteraction userInteraction)
            : base(descriptor, serviceProvider)
      {
         _descriptor = descriptor;
         _userInteraction = userInteraction;

         _registry = registry;
         _pollingGroupProvider = pollingGroupProvider;

         // Data must exist before Initialize, which adds to it.
         Data = new ObservableCollection<DataSeriesViewModel>();
         Initialize();
      }

      private void Initialize()
      {
         // Each existing series gets a handler, so that ShowInLegend changes refresh the legend.
         // Each also gets a view model, appended in descriptor order.
         foreach (DataSeries dataSeries in _descriptor.Data)
         {
            dataSeries.PropertyChanged += DataSeriesPropertyChanged;
            Data.Add(new DataSeriesViewModel(dataSeries, _registry, _pollingGroupProvider, ServiceProvider, _userInteraction));
         }

         // From here on, additions, removals and resets of the descriptor's series reach
         // DataSeriesCollectionChanged.
         _descriptor.Data.CollectionChanged += DataSeriesCollectionChanged;
      }

      public override void Dispose()
      {
         base.Dispose();
         // Detaching from the collection and from each series drops the references they hold to
         // this view model through its handlers, so later descriptor changes no longer reach a
         // disposed instance.
         _descriptor.Data.CollectionChanged -= DataSeriesCollectionChanged;
         foreach (DataSeries dataSeries in _descriptor.Data)
         {
            dataSeries.PropertyChanged -= DataSeriesPropertyChanged;
         }
         // Child view models are disposed before Data is cleared, since nothing here can reach
         // them once they are removed.
         foreach (var viewModel in Data)
         {
            viewModel.Dispose();
         }

         Data.Clear();
         _registry = null;
         _pollingGroupProvider = null;
      }

      public int LegendRow
      {
         get
         {
            // Any position other than Right gives the bottom placement. For example, Right yields
            // row 1, column 3 with vertical orientation, and Bottom yields row 4, column 0 with
            // horizontal orientation.
            if (LegendPosition != LegendPosition.Right)
            {
               return LegendBottomRow;
            }
            return LegendRightRow;
         }
      }

      public int LegendColumn
      {
         get
         {
            if (LegendPosition != LegendPosition.Right)
            {
               return LegendBottomColumn;
            }
            return LegendRightColumn;
         }
      }

      public Orientation LegendOrientation
      {
         get
         {
            if (LegendPosition != LegendPosition.Right)
            {
               return Orientation.Horizontal;
            }
            return Orientation.Vertical;
         }
      }

      public GridLength LegendColumnWidth
      {
         get
         {
            // This test differs from the others. Only Bottom, or a hidden legend at any position,
            // gets the fixed 25 width; a visible legend at any other position gets Auto, so the
            // column sizes to its content.
            if (LegendPosition == LegendPosition.Bottom || ShowLegend == false)
            {
               return new GridLength(LegendMinimumWidth);
            }
            return new GridLength(0, GridUnitType.Auto);
         }
      }

      public HorizontalAlignment LegendHorzAlign
      {
         get
         {
            // A right legend stretches across its column and is centred vertically; a bottom
            // legend is centred horizontally and stretches vertically.
            if (LegendPosition != LegendPosition.Right)
            {
               return HorizontalAlignment.Center;
            }
            return HorizontalAlignment.Stretch;
         }
      }

      public VerticalAlignment LegendVertAlign
      {
         get
         {
            if (LegendPosition != LegendPosition.Right)
            {
               return VerticalAlignment.Stretch;
            }
            return VerticalAlignment.Center;
         }
      }

      /// <summary>
      /// True only when Data has at least one view model and at least one descriptor series has
      /// ShowInLegend set. Two series with ShowInLegend false give false, and LegendColumnWidth
      /// then returns the fixed 25.
      /// </summary>
      public bool ShowLegend => Data.Count >= 1 && _descriptor.Data.Any(dataSeries => dataSeries.ShowInLegend);

      public LegendPosition LegendPosition => _descriptor.LegendPosition;

      public SerializableColor LegendTextColor => _descriptor.LegendTextColor;

      public double LegendTextSize => _descriptor.LegendTextSize;

      public SerializableColor LegendBorderColor => _descriptor.LegendBorderColor;

      public SerializableGradient LegendBackgroundFill => _descriptor.LegendBackgroundFill;

      public SerializableGradient BackgroundFill => _descriptor.BackgroundFill;

      public SerializableGradient BorderFill => _descriptor.BorderFill;

      public double BorderThickness => _descriptor.BorderThickness;

      public SerializableColor GridBorderColor => _descriptor.GridBorderColor;

      public double GridBorderThickness => _descriptor.GridBorderThickness;

      public SerializableLineStyle GridBorderStyle => _descriptor.GridBorderStyle;

      public SerializableGradient GridBackgroundFill => _descriptor.GridBackgroundFill;

      public SerializableColor GridLineColor => _descriptor.GridLineColor;

      public double GridLineThickness => _descriptor.GridLineThickness;

      public SerializableLineStyle GridLineStyle => _descriptor.GridLineStyle;

      public LocalizedString Title => _descriptor.Title;

      public SerializableColor TitleColor => _descriptor.TitleColor;

      public double TitleSize => _descriptor.TitleSize;

      public double AxisTitleSize => _descriptor.AxisTitleSize;

      public LocalizedString HorizontalAxisTitle => _descriptor.HorizontalAxisTitle;

      public double HorizontalAxisMin => _descriptor.HorizontalAxisMin;

      public double HorizontalAxisMax => _descriptor.HorizontalAxisMax;

      public double HorizontalAxisInterval => _descriptor.HorizontalAxisInterval;

      public SerializableColor HorizontalAxisColor => _descriptor.HorizontalAxisColor;

      public double HorizontalAxisMarkerLength => _descriptor.HorizontalAxisMarkerLength;

      public double HorizontalAxisMarkerThickness => _descriptor.HorizontalAxisMarkerThickness;

      public NumberFormat HorizontalAxisNumberFormat => _descriptor.HorizontalAxisNumberFormat;

      public double HorizontalAxisTextSize => _descriptor.HorizontalAxisTextSize;

      public bool ShowHorizontalAxisLine => _descriptor.ShowHorizontalAxisLine;

      public LocalizedString VerticalAxisTitle => _descriptor.VerticalAxisTitle;

      public double VerticalAxisMin => _descriptor.VerticalAxisMin;

      public double VerticalAxisMax => _descriptor.VerticalAxisMax;

      public double VerticalAxisInterval => _descriptor.VerticalAxisInterval;

      public SerializableColor VerticalAxisColor => _descriptor.VerticalAxisColor;

      public double VerticalAxisMarkerLength => _descriptor.VerticalAxisMarkerLength;

      public double VerticalAxisMarkerThickness => _descriptor.VerticalAxisMarkerThickness;

      public NumberFormat VerticalAxisNumberFormat => _descriptor.VerticalAxisNumberFormat;

      public double VerticalAxisTextSize => _descriptor.VerticalAxisTextSize;

      public bool ShowVerticalAxisLine => _descriptor.ShowVerticalAxisLine;

      public ObservableCollection<DataSeriesViewModel> Data { get; }

      public MatchCollection HighlightedTitleText => GetHighlightText("Title");

      public MatchCollection HighlightedHorizontalAxisTitleText => GetHighlightText("HorizontalAxisTitle");

      public MatchCollection HighlightedVerticalAxisTitleText => GetHighlightText("VerticalAxisTitle");

      /// <summary>
      /// Returns the descriptor's matching text only when its highlighted property has the
      /// requested name, and null otherwise. At most one of the three highlight properties is
      /// therefore non-null at a time.
      /// </summary>
      private MatchCollection GetHighlightText(string propertyName)
      {
         if (_descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == propertyName)
         {
            return _descriptor.HighlightedProperty.MatchingTextValues;
         }
         return null;
      }

      /// <summary>
      /// The lambda reads _descriptor.HelpInformation.Description each time it is invoked rather
      /// than capturing the value now.
      /// </summary>
      protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
      {
         return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, () =>
         {
             return _descriptor.HelpInformation.Description;
         });
      }

      protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
      {
         base.DescriptorPropertyChanged(e);
         // The six legend layout properties are computed from LegendPosition, so their names are
         // raised here for bindings to re-read them.
         if (e.PropertyName.Equals("LegendPosition"))
         {
            SignalPropertyChanged("LegendRow");
            SignalPropertyChanged("LegendColumn");
            SignalPropertyChanged("LegendOrientation");
            SignalPropertyChanged("LegendColumnWidth");
            SignalPropertyChanged("LegendHorzAlign");
            SignalPropertyChanged("LegendVertAlign");
         }
         // A change of highlighted property can move highlighting from one title to another, so
         // all three highlight properties are raised.
         if (e.PropertyName == "HighlightedProperty")
         {
            SignalPropertyChanged("HighlightedTitleText");
            SignalPropertyChanged("HighlightedHorizontalAxisTitleText");
            SignalPropertyChanged("HighlightedVerticalAxisTitleText");
         }
      }

      /// <summary>
      /// Keeps Data in step with the descriptor's series list. Add, Remove and Reset are mirrored here.
      /// </summary>
      private void DataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         // Each removed series loses its handler. Its view model is found with IsViewModelFor,
         // disposed and removed, and a series with no matching view model is skipped.
         if (e.Action == NotifyCollectionChangedAction.Remove)
         {
            foreach (DataSeries dataSeries in e.OldItems)
            {
               dataSeries.PropertyChanged -= DataSeriesPropertyChanged;
               var viewModel = Data.FirstOrDefault(item => item.IsViewModelFor(dataSeries));
               if (viewModel != null)
               {
                  viewModel.Dispose();
                  Data.Remove(viewModel);
               }
            }
         }
         else if (e.Action == NotifyCollectionChangedAction.Add)
         {
            // New view models are appended to the end of Data.
            foreach (DataSeries dataSeries in e.NewItems)
            {
               dataSeries.PropertyChanged += DataSeriesPropertyChanged;
               Data.Add(new DataSeriesViewModel(dataSeries, _registry, _pollingGroupProvider, ServiceProvider, _userInteraction));
            }
         }
         else if (e.Action == NotifyCollectionChangedAction.Reset)
         {
            // A Reset carries no list of removed items, so every view model is disposed and Data
            // is rebuilt from the descriptor's current series.
            foreach (var viewModel in Data)
            {
               viewModel.Dispose();
            }
            Data.Clear();
            foreach (DataSeries dataSeries in _descriptor.Data)
            {
               // Removing the handler before adding it keeps a series that was already subscribed
               // from getting it twice; removing a handler that is not attached has no effect.
               dataSeries.PropertyChanged -= DataSeriesPropertyChanged;
               dataSeries.PropertyChanged += DataSeriesPropertyChanged;
               Data.Add(new DataSeriesViewModel(dataSeries, _registry, _pollingGroupProvider, ServiceProvider, _userInteraction));
            }
         }
         // Any change to the series list can alter the count behind ShowLegend, so legend
         // visibility and width are raised after every action, including ones not handled above.
         SignalPropertyChanged("ShowLegend");
         SignalPropertyChanged("LegendColumnWidth");
         SignalPropertyChanged("LegendPosition");
      }

      private void DataSeriesPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Only ShowInLegend feeds ShowLegend, and through it LegendColumnWidth; other series
         // property changes are ignored here.
         if (e.PropertyName.Equals("ShowInLegend"))
         {
            SignalPropertyChanged("ShowLegend");
            SignalPropertyChanged("LegendColumnWidth");
         }
      }
   }
}
