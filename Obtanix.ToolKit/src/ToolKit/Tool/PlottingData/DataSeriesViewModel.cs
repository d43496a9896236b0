/*
 * Mirrors a plotted data series for the view as one DataPointViewModel per data point, kept in the
 * same order as the model. The constructor builds the initial children and subscribes to the
 * model's collection and reorder events. DataPoints_CollectionChanged and
 * DataSeries_ChildrenOrderChanged keep the list in step, and Dispose undoes every subscription.
 * Series-level state comes from the children: IsValued and Status aggregate them, child Status
 * changes are raised again as Status and ErrorText, child ValueChanged is forwarded, and
 * registration is delegated to each child.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using System.ComponentModel;
using System;
using System.Collections.Specialized;

namespace Obtanix.ToolKit.Tool.PlottingData
{
  public class DataSeriesViewModel : ParameterDocumentUserViewModel
  {
    private readonly DataSeries _dataSeries;
    private readonly IUserInteraction _userInteraction;
    /// <summary>
    /// Raised whenever any child data point view model raises its ValueChanged; it does not say
    /// which point changed.
    /// </summary>
    public event Action ValueChanged;

    public DataSeriesViewModel(DataSeries dataSeries, ParameterDocumentUserRegistry registry,
      ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, 
      IUserInteraction userInteraction)
      : base (dataSeries, registry, pollingGroupProvider, serviceProvider)
    {
      _dataSeries = dataSeries;
      _userInteraction = userInteraction;
      DataPointViewModels = new ObservableCollection<DataPointViewModel>();
      // Each child gets the same registry, provider, services and user interaction as this series,
      // and it is subscribed before it is added to the list.
      foreach (var dataPoint in _dataSeries.DataPoints)
      {
        var dataPointViewModel = new DataPointViewModel(dataPoint, registry, pollingGroupProvider, serviceProvider, userInteraction);
        dataPointViewModel.PropertyChanged += DataPointViewModel_PropertyChanged;
        dataPointViewModel.ValueChanged += DataPointViewModel_ValueChanged;
        DataPointViewModels.Add(dataPointViewModel);
      }
      _dataSeries.DataPoints.CollectionChanged += DataPoints_CollectionChanged;
      _dataSeries.ChildrenOrderChanged += DataSeries_ChildrenOrderChanged;
    }

    public override void Dispose()
    {
      base.Dispose();
      _dataSeries.DataPoints.CollectionChanged -= DataPoints_CollectionChanged;
      _dataSeries.ChildrenOrderChanged -= DataSeries_ChildrenOrderChanged;
      // Children are unsubscribed before they are disposed, so nothing they raise while disposing
      // reaches this series; the list is then emptied.
      foreach (var dataPointViewModel in DataPointViewModels)
      {
        dataPointViewModel.PropertyChanged -= DataPointViewModel_PropertyChanged;
        dataPointViewModel.ValueChanged -= DataPointViewModel_ValueChanged;
        dataPointViewModel.Dispose();
      }
      DataPointViewModels.Clear();
    }

    public LocalizedString Name
    {
      get { return _dataSeries.Name; }
    }

    public double DataPointSize
    {
      get { return _dataSeries.DataPointSize; }
    }

    public bool ShowDataPoints
    {
      get { return _dataSeries.ShowDataPoints; }
    }

    public bool ShowInLegend
    {
      get { return _dataSeries.ShowInLegend; }
    }

    public SerializableColor Color
    {
      get { return _dataSeries.Color; }
    }

    public bool IsClosed
    {
      get { return _dataSeries.IsClosed; }
    }

    public double LineThickness
    {
      get { return _dataSeries.LineThickness; }
    }

    public MatchCollection HighlightedNameText
    {
      get
      {
        if (_dataSeries.HighlightedProperty != null && _dataSeries.HighlightedProperty.PropertyName == "Name")
          return _dataSeries.HighlightedProperty.MatchingTextValues;
        else
          return null;
      }
    }

    public bool IsValued
    {
      get
      {
        // True only when there is at least one point and every point is valued; an empty series
        // counts as not valued.
        foreach (var dataPointViewModel in DataPointViewModels)
          if (!dataPointViewModel.IsValued)
            return false;
        return DataPointViewModels.Count > 0;
      }
    }

    public ObservableCollection<DataPointViewModel> DataPointViewModels { get; }

    public ParameterStatus Status
    {
      get
      {
        ParameterStatus status = ParameterStatus.OK;
        // The flags of all children are OR-combined, and the most severe one wins in the order
        // tested below, from Unavailable down to SecurityHigher. For example, one Invalid point
        // and one UploadError point give Invalid. Flags that are not tested, and an empty series,
        // yield OK.
        foreach (var dataPointViewModel in DataPointViewModels)
          status |= dataPointViewModel.Status;
        if (status.HasFlag(ParameterStatus.Unavailable))
          return ParameterStatus.Unavailable;
        if (status.HasFlag(ParameterStatus.Invalid))
          return ParameterStatus.Invalid;
        if (status.HasFlag(ParameterStatus.ConflictError))
          return ParameterStatus.ConflictError;
        if (status.HasFlag(ParameterStatus.DownloadError))
          return ParameterStatus.DownloadError;
        if (status.HasFlag(ParameterStatus.UploadError))
          return ParameterStatus.UploadError;
        if (status.HasFlag(ParameterStatus.SecurityHigher))
          return ParameterStatus.SecurityHigher;

        return ParameterStatus.OK;
      }
    }

    public string ErrorText
    {
      get { return ParameterStatusTextImageMap.GetText(Status); }
    }

    public bool IsViewModelFor(DataSeries dataSeries)
    {
      return _dataSeries == dataSeries;
    }

    public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
    {
      // Registration is passed to each child instead of to this series, whose own state is derived
      // from those children.
      foreach (var dataPointViewModel in DataPointViewModels)
      {
        dataPointViewModel.Register(registry, pollingGroupProvider);
      }
    }

    /// <notcovered>
    /// Cannot test because components not controllable in the test
    /// system have no XCP.
    /// </notcovered>
    public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroup)
    {
    }

    /// <notcovered>
    /// Cannot test because components not controllable in the test
    /// system have no XCP.
    /// </notcovered>
    public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroup)
    {
    }

    /// <notcovered>
    /// Cannot test because components not controllable in the test
    /// system have no XCP.
    /// </notcovered>
    public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroup)
    {
    }



    protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
    {
      base.DescriptorPropertyChanged(e);

      if (e.PropertyName == "HighlightedProperty")
      {
        SignalPropertyChanged("HighlightedNameText");
      }
    }

    private void DataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Removals are handled before insertions, so a replace event first drops the old view model.
      // Each one is found by its data point, unsubscribed, removed and disposed; First throws if
      // no view model matches.
      if (e.OldItems != null)
      {
        foreach (DataPoint dataPoint in e.OldItems)
        {
          DataPointViewModel dataPointViewModel = DataPointViewModels.First(
            viewModel => viewModel.IsViewModelFor(dataPoint));
          dataPointViewModel.PropertyChanged -= DataPointViewModel_PropertyChanged;
          dataPointViewModel.ValueChanged -= DataPointViewModel_ValueChanged;
          DataPointViewModels.Remove(dataPointViewModel);
          dataPointViewModel.Dispose();
        }
      }
      if (e.NewItems != null)
      {
        // Insertions start at NewStartingIndex and advance by one per item, so two points added at
        // index 3 land at 3 and 4. A negative index means no position was given, and the items are
        // appended.
        int index = e.NewStartingIndex;
        foreach (DataPoint dataPoint in e.NewItems)
        {
          var dataPointViewModel = new DataPointViewModel(dataPoint, this.Registry, this.PollingGroupProvider, ServiceProvider, _userInteraction);
          dataPointViewModel.PropertyChanged += DataPointViewModel_PropertyChanged;
          dataPointViewModel.ValueChanged += DataPointViewModel_ValueChanged;
          if (index < 0)
            DataPointViewModels.Add(dataPointViewModel);
          else
            DataPointViewModels.Insert(index++, dataPointViewModel);
        }
      }
    }

    private void DataSeries_ChildrenOrderChanged()
    {
      // The existing view models are reused, not recreated: a snapshot is taken, the list is
      // cleared, and each model point, in its new order, looks up its own view model. First throws
      // if a point has no view model.
      var dataPointViewModels = DataPointViewModels.ToArray();
      DataPointViewModels.Clear();
      foreach (DataPoint dataPoint in _dataSeries.DataPoints)
        DataPointViewModels.Add(dataPointViewModels.First(dpvm => dpvm.IsViewModelFor(dataPoint)));
    }

    private void DataPointViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("Status"))
      {
        // Events from a view model that is no longer in the list, such as one already removed, are
        // ignored.
        var dataPointViewModel = DataPointViewModels.FirstOrDefault(viewModel => ReferenceEquals(viewModel, sender));
        if (dataPointViewModel == null)
          return;
        SignalPropertyChanged("Status");
        // ErrorText is derived from Status, so both are raised again.
        SignalPropertyChanged("ErrorText");
      }
    }

    private void DataPointViewModel_ValueChanged()
    {
      // safe invoke ValueChanged //
      ValueChanged?.Invoke();
    }

  }
}
