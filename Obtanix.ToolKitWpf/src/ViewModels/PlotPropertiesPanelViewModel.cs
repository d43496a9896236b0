/*
 * View model for a panel that lists a chart's plots. It turns dropped parameters into plots, adds
 * calculated plots through an expression builder dialog, and removes, moves and sorts the selected
 * plots. Listeners are attached to each plot view model in the constructor and whenever the shared
 * collection gains items, and detached when items leave or on Dispose. Selection is tracked
 * through IsSelectedInPlotList, and each change raises SelectedPlots and the three action flags so
 * bound commands refresh. Adding, removing and sorting call Wait and StopWaiting on
 * UserInteraction, so SetUserInteraction has to run first.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKitWpf.Tool;
using System.Threading.Tasks;
using System.ComponentModel;
using SciChart.Charting.Visuals.RenderableSeries;

using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKitWpf.ToolDesigner.ParameterTree;
using System.Collections.ObjectModel;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using SciChart.Charting.Model.ChartSeries;
using Obtanix.ToolKitWpf.Controls;
using System.Diagnostics;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.Localize;

namespace Obtanix.ToolKitWpf.ViewModels
{
   public class PlotPropertiesPanelViewModel : INotifyPropertyChanged, IDropTarget, IDisposable
   {
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// When false, CanAddPlot refuses any plot once the provider already holds three.
      /// </summary>
      private readonly bool _allowAddingUnlimitedPlots;

      /// <summary>
      /// Source of the data log sources used by calculated plots, and handed to every plot as its
      /// ExpressionServiceProvider; null turns IsCalculatedPlotSupported off.
      /// </summary>
      private IServiceProvider _serviceProvider;

      /// <summary>
      /// Set while plots are reordered. The collection handler then returns early, so moved items
      /// keep their listeners and selection, and CanSortPlots blocks a second sort.
      /// </summary>
      private bool _isMovingPlots;

      /// <summary>
      /// The collection is kept and observed, not copied. Every existing view model is first hooked
      /// up and deselected, then one is selected: the first with IsSelected, otherwise the plot at
      /// index 0. A non-empty list therefore starts with exactly one plot selected.
      /// </summary>
      public PlotPropertiesPanelViewModel(IPlotProvider plotProvider, bool allowPlotRemoval, bool allowAddingUnlimitedPlots,
                                            ObservableCollection<PlotViewModelBase> plotViewModels, IServiceProvider serviceProvider)
      {
         AllowPlotRemoval = allowPlotRemoval;
         _allowAddingUnlimitedPlots = allowAddingUnlimitedPlots;
         PlotProvider = plotProvider;
         _serviceProvider = serviceProvider;
         PlotViewModels = plotViewModels;

         PlotViewModels.CollectionChanged += PlotViewModels_CollectionChanged;
         foreach (PlotViewModelBase plotVM in PlotViewModels)
         {
            AddPlotListeners(plotVM, false);
         }
         if (PlotViewModels.Count > 0)
         {
            PlotViewModelBase firstSelectedPlotVM = PlotViewModels.Where(plotVM => plotVM.IsSelected).FirstOrDefault();
            if (firstSelectedPlotVM != null)
            {
               firstSelectedPlotVM.IsSelectedInPlotList = true;
            }
            else
            {
               PlotViewModels[0].IsSelectedInPlotList = true;
            }
         }
      }

      /// <summary>
      /// Detaching each plot also deselects it and removes its TypeDescriptor providers; clearing
      /// PropertyChanged drops every remaining subscriber.
      /// </summary>
      public virtual void Dispose()
      {
         foreach (PlotViewModelBase plotVM in PlotViewModels)
         {
            RemovePlotListeners(plotVM);
         }
         PlotViewModels.CollectionChanged -= PlotViewModels_CollectionChanged;
         PropertyChanged = null;
      }

      public ObservableCollection<PlotViewModelBase> PlotViewModels { get; }

      /// <summary>
      /// Only the first plot is checked; an empty list returns false without indexing.
      /// </summary>
      public bool ShowDataLogSource => PlotViewModels.Count > 0 && !string.IsNullOrEmpty(PlotViewModels[0].DataLogSourceName);

      public bool IsCalculatedPlotSupported => _serviceProvider != null;

      public bool AllowPlotRemoval { get; }

      public IPlotProvider PlotProvider { get; }

      /// <summary>
      /// Rebuilt on every read, in collection order, so each access is a new array.
      /// </summary>
      public Plot[] SelectedPlots => PlotViewModels.Where(plotVm => plotVm.IsSelectedInPlotList).Select(plotVm => plotVm.Plot).ToArray();

      /// <summary>
      /// Needed before any drop, add, remove or sort, since those call Wait and StopWaiting on it.
      /// </summary>
      public void SetUserInteraction(IUserInteraction userInteraction)
      {
         UserInteraction = userInteraction;
      }

      protected IUserInteraction UserInteraction { get; private set; }

      #region IDropTarget
      /// <summary>
      /// Three payloads are accepted: a data log tree with at least one selected parameter, a
      /// single parameter view model, or a collection whose items are all parameter view models. An
      /// empty collection passes All and is accepted too. Any other payload leaves the adorner and
      /// effects untouched.
      /// </summary>
      public void DragOver(IDropInfo dropInfo)
      {
         if ((dropInfo.Data is DataLogParameterTreeViewModel && ((DataLogParameterTreeViewModel)dropInfo.Data).SelectedParameterDescriptors.Count() > 0)
             || dropInfo.Data is SearchableParameterListViewModel.ParameterDescriptorViewModel
             || (dropInfo.Data is ICollection<object>
              && ((ICollection<object>)dropInfo.Data).All(item => item is SearchableParameterListViewModel.ParameterDescriptorViewModel)))
         {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Copy;
         }
      }

      /// <summary>
      /// Applies the same three checks as DragOver. Wait starts here and is ended by the finally in
      /// AddPlotsAsync, which is not awaited, so Drop returns before any plot is added. For a
      /// collection, the data log source comes from its first item, or is null when the collection
      /// is empty.
      /// </summary>
      public void Drop(IDropInfo dropInfo)
      {
         if (dropInfo.Data is DataLogParameterTreeViewModel && ((DataLogParameterTreeViewModel)dropInfo.Data).SelectedParameterDescriptors.Count() > 0)
         {
            var dataLogVM = dropInfo.Data as DataLogParameterTreeViewModel;
            UserInteraction.Wait();
            AddPlotsAsync(dataLogVM.SelectedParameterDescriptors.OfType<ParameterDescriptor>(), dataLogVM.DataLogSource);
         }
         else if (dropInfo.Data is SearchableParameterListViewModel.ParameterDescriptorViewModel)
         {
            var parameterVM = dropInfo.Data as SearchableParameterListViewModel.ParameterDescriptorViewModel;
            UserInteraction.Wait();
            AddPlotsAsync(new ParameterDescriptor[] { (ParameterDescriptor)parameterVM.ParameterDescriptor }, parameterVM.DataLogSource);
         }
         else if (dropInfo.Data is ICollection<object>)
         {
            var paramDescriptionVMs = dropInfo.Data as ICollection<object>;
            if (paramDescriptionVMs.All(item => item is SearchableParameterListViewModel.ParameterDescriptorViewModel))
            {
               UserInteraction.Wait();
               var paramDescriptorVMs = paramDescriptionVMs.Cast<SearchableParameterListViewModel.ParameterDescriptorViewModel>();
               AddPlotsAsync(paramDescriptorVMs.Select(viewModel => (ParameterDescriptor)viewModel.ParameterDescriptor), paramDescriptorVMs.FirstOrDefault()?.DataLogSource);
            }
         }
      }

      public void DragEnter(IDropInfo dropInfo) { }

      public void DragLeave(IDropInfo dropInfo) { }

      public void DropHint(IDropHintInfo dropHintInfo) { }
      #endregion
      /// <summary>
      /// After the delay, the current selection is cleared. Each descriptor is matched to its value
      /// log by reference. A plot that already uses that log is selected instead of being added
      /// twice. Otherwise a new plot is created with the provider's next color and earliest start
      /// time, a number format chosen from the parameter's data type, and the application defaults.
      /// </summary>
      public async void AddPlotsAsync(IEnumerable<ParameterDescriptor> parameterDescriptors, DataLogSource dataLogSource)
      {
         try
         {
            // Add a delay because when dropping a text box in the drop target, the drop pan command must execute after the drop event 
            //  completes or the mouse will still have the "dropping" capture and won't be able to enable/disable title edit mode.
            await Task.Delay(100);
            ClearSelectedPlots();
            foreach (ParameterDescriptor paramDescriptor in parameterDescriptors)
            {
               // Checked before every parameter. With the three-plot limit and two plots present,
               // dropping three new parameters adds one, then informs the user and stops.
               if (!CanAddPlot())
               {
                  UserInteraction.StopWaiting();
                  return;
               }

               ParameterValueLog paramValueLog = PlotProvider.ParameterValueLogs.FirstOrDefault(valueLog => valueLog.ParameterDescriptor == paramDescriptor);
               Plot plot = PlotProvider.Plots.FirstOrDefault(existingPlot => existingPlot.ParameterValueLog == paramValueLog);
               if (plot != null)
               {
                  PlotViewModels.First(plotViewModel => plotViewModel.Plot == plot).IsSelectedInPlotList = true;
               }
               else
               {
                  Plot newPlot = new Plot(PlotProvider.GetNextColor(), paramValueLog, PlotProvider.EarliestOriginalStartTime, NumericNode.GetDefaultNumberFormat(paramDescriptor.DataTypeDescriptor), WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault, WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault, WpfApplicationProperties.Singleton.DefaultPlotScalePosition);

                  try
                  {
                     PlotProvider.AddPlot(newPlot);
                  }
                  catch (Exception exception)
                  {
                     UserInteraction.InformUser("Error Adding Plot", exception.Message);
                     PlotProvider.RemovePlot(newPlot);
                  }
               }
            }
         }
         finally
         {
            UserInteraction.StopWaiting();
         }
      }

      /// <summary>
      /// Starts waiting synchronously; the finally block of the async method ends it.
      /// </summary>
      public void AddCalculatedPlot()
      {
         UserInteraction.Wait();
         AddCalculatedPlotAsync();
      }

      /// <summary>
      /// Builds a plot backed by a CalculatedParameterValueLog with a unique name and label. Its
      /// expression evaluator is initialized with the data log sources from the service provider.
      /// The plot is added before the builder dialog opens. _serviceProvider is dereferenced
      /// directly, so this relies on IsCalculatedPlotSupported being true.
      /// </summary>
      public async void AddCalculatedPlotAsync()
      {
         try
         {
            // Add a delay because when dropping a text box in the drop target, the drop pan command must execute after the drop event 
            //  completes or the mouse will still have the "dropping" capture and won't be able to enable/disable title edit mode.
            await Task.Delay(100);
            ClearSelectedPlots();
            if (!CanAddPlot())
            {
               UserInteraction.StopWaiting();
               return;
            }
            // The as cast gives null if the service returns another type, and that null is passed
            // on to the evaluator and the dialog.
            var dataLogSources = _serviceProvider.GetService(typeof(ICollection<DataLogSource>)) as ICollection<DataLogSource>;
            ParameterValueLog paramValueLog = new CalculatedParameterValueLog(GetUniqueCalculatedPlotToolParameterName(), new LocalizedString(GetUniqueCalculatedPlotLabel()));
            ExpressionEvaluator expr = new ExpressionEvaluator();
            expr.Initialize(dataLogSources);
            Plot plot = new Plot(PlotProvider.GetNextColor(), paramValueLog, PlotProvider.EarliestOriginalStartTime, WpfApplicationProperties.Singleton.DefaultNumberFormat, WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault, WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault, WpfApplicationProperties.Singleton.DefaultPlotScalePosition)
            {
               Expression = expr
            };
            PlotProvider.AddPlot(plot);
            ShowExpressionBuilder(plot, dataLogSources);
            SignalPropertyChanged("ShowDataLogSource");
         }
         finally
         {
            UserInteraction.StopWaiting();
         }
      }

      /// <summary>
      /// Shared by both add paths. The limit is written as 3 both in the comparison and in the
      /// message argument.
      /// </summary>
      private bool CanAddPlot()
      {
         if (!_allowAddingUnlimitedPlots && PlotProvider.Plots.Count >= 3)
         {
            UserInteraction.InformUser("Error Adding Plot", string.Format("Only {0} plots are allowed on a chart with the Basic license.  See the help for more information on licenses.", 3));
            return false;
         }
         return true;
      }

      /// <summary>
      /// Only selection changes matter here; every other property change from a plot view model is
      /// ignored.
      /// </summary>
      private void PlotViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "IsSelectedInPlotList" && sender is PlotViewModelBase)
         {
            SignalPropertyChanged("SelectedPlots");
            SignalPlotActionsChanged();
         }
      }

      #region Plot actions
      public bool IsRemovePlotSupported => AllowPlotRemoval && SelectedPlots.Length > 0;

      public bool CanRemovePlots()
      {
         return IsRemovePlotSupported;
      }

      /// <summary>
      /// Command entry point that does not wait. The selection is captured as an array before
      /// removal starts.
      /// </summary>
      public async void RemoveSelectedPlots()
      {
         await RemovePlotsAsync(SelectedPlots);
      }

      /// <summary>
      /// A copy of the sequence is iterated, so removals cannot affect the enumeration. Exceptions
      /// are written to Trace and swallowed, so awaiting this never throws. The finally block
      /// always ends the wait and refreshes selection and the action flags.
      /// </summary>
      public async Task RemovePlotsAsync(IEnumerable<Plot> plotsToRemove)
      {
         UserInteraction.Wait();
         try
         {
            // Add a delay (System.Threading.Tasks.Task.Delay(100)) because when dropping a text box in the drop target, 
            //  the drop pan command must execute after the drop event completes or 
            //  the mouse will still have the "dropping" capture and won't be able to enable/disable title edit mode.
            await Task.Delay(100);
            foreach (Plot plot in new List<Plot>(plotsToRemove))
            {
               PlotProvider.RemovePlot(plot);              
            }
         }
         catch (Exception exc)
         {
            Trace.WriteLine(exc);
         }
         finally
         {
            UserInteraction.StopWaiting();
            SignalPropertyChanged("SelectedPlots");
            SignalPlotActionsChanged();
         }
      }

      /// <summary>
      /// Every selected plot must be movable; a single blocked plot disables the action for all of
      /// them.
      /// </summary>
      public bool IsMoveUpSupported => SelectedPlots.Length > 0 && SelectedPlots.All(plot => PlotProvider.CanMovePlotUp(plot));

      public bool CanMoveUp()
      {
         return IsMoveUpSupported;
      }

      /// <summary>
      /// Plots move in list order, so with two adjacent selected plots the upper one moves first.
      /// Once the flag is cleared, the selection captured beforehand is set back to true; nothing
      /// is deselected here.
      /// </summary>
      public void MoveUp()
      {
         _isMovingPlots = true;
         Plot[] selectedPlots = SelectedPlots;
         foreach (Plot plot in selectedPlots)
         {
            PlotProvider.MovePlotUp(plot);
            SignalPlotActionsChanged();
         }
         _isMovingPlots = false;
         foreach (Plot plot in selectedPlots)
         {
            PlotViewModels.First(plotVm => plotVm.Plot == plot).IsSelectedInPlotList = true;
         }
      }

      /// <summary>
      /// Like IsMoveUpSupported: one selected plot that cannot move down disables the action.
      /// </summary>
      public bool IsMoveDownSupported => SelectedPlots.Length > 0 && SelectedPlots.All(plot => PlotProvider.CanMovePlotDown(plot));

      public bool CanMoveDown()
      {
         return IsMoveDownSupported;
      }

      /// <summary>
      /// The selection is walked in reverse, so with two adjacent selected plots the lower one
      /// moves first and the upper one follows into the freed slot.
      /// </summary>
      public void MoveDown()
      {
         _isMovingPlots = true;
         Plot[] selectedPlots = SelectedPlots;
         foreach (Plot plot in Enumerable.Reverse(selectedPlots))
         {
            PlotProvider.MovePlotDown(plot);
            SignalPlotActionsChanged();
         }
         _isMovingPlots = false;
         foreach (Plot plot in selectedPlots)
         {
            PlotViewModels.First(plotVm => plotVm.Plot == plot).IsSelectedInPlotList = true;
         }
      }

      /// <summary>
      /// Sorting needs at least two plots and no move or sort in progress.
      /// </summary>
      private bool CanSortPlots => PlotViewModels.Count > 1 && !_isMovingPlots;

      /// <summary>
      /// When CanSortPlots is false, the request is silently dropped; SortAsync itself does not
      /// check it.
      /// </summary>
      public async void Sort(PlotsSortType plotsSortType)
      {
         if(CanSortPlots)
         {
            await SortAsync(plotsSortType);
         }
      }

      /// <summary>
      /// Selection is recorded per view model before the reorder and restored in finally. Positions
      /// are filled from the top: any plot whose current index differs from its target index is
      /// moved there, and plots already in place are skipped.
      /// </summary>
      public async Task SortAsync(PlotsSortType plotsSortType)
      {
         UserInteraction.Wait();
         _isMovingPlots = true;
         var sortedPlots = GetSortedPlots(plotsSortType);
         Dictionary<PlotViewModelBase, bool> selectedPlotViewModelsCache = new Dictionary<PlotViewModelBase, bool>();
         foreach(PlotViewModelBase plotViewModel in PlotViewModels)
         {
            selectedPlotViewModelsCache.Add(plotViewModel, plotViewModel.IsSelectedInPlotList);
         }

         try
         {
            await Task.Delay(100);

            for (int index = 0; index < sortedPlots.Count; index++)
            {
               Plot plot = sortedPlots[index];
               if (PlotProvider.Plots.IndexOf(plot) != sortedPlots.IndexOf(plot))
               {
                  PlotProvider.SetPlotIndex(plot, index);
                  SignalPlotActionsChanged();
               }
            }
         }
         finally
         {
            _isMovingPlots = false;
            UserInteraction.StopWaiting();
            foreach (PlotViewModelBase plotViewModel in PlotViewModels)
            {
               plotViewModel.IsSelectedInPlotList = selectedPlotViewModelsCache[plotViewModel];
            }
         }
      }

      /// <summary>
      /// When the list is already in the requested order, the reversed order is returned, so
      /// sorting twice by the same key toggles between ascending and descending. For example,
      /// labels already ordered A, B, C come back as C, B, A. An unrecognized sort type yields an
      /// empty list, so SortAsync moves nothing.
      /// </summary>
      private List<Plot> GetSortedPlots(PlotsSortType plotsSortType)
      {
         switch (plotsSortType)
         {
            case PlotsSortType.Label:
               List<Plot> sortedPlotsByLabel = PlotViewModels.Select(plotVm => plotVm.Plot).OrderBy(plot => plot.Label.ToString()).ToList();
               foreach (Plot plot in sortedPlotsByLabel)
               {
                  if(PlotProvider.Plots.IndexOf(plot) != sortedPlotsByLabel.IndexOf(plot))
                  {
                     return sortedPlotsByLabel;
                  }
               }
               sortedPlotsByLabel.Reverse();
               return sortedPlotsByLabel;
            case PlotsSortType.SourceName:
               // Sorts by the view model's data log source name rather than by a property of the
               // plot.
               List<Plot> sortedPlotsBySource = PlotViewModels.OrderBy(plotVm => plotVm.DataLogSourceName.ToString()).Select(plotVm => plotVm.Plot).ToList();
               foreach (Plot plot in sortedPlotsBySource)
               {
                  if (PlotProvider.Plots.IndexOf(plot) != sortedPlotsBySource.IndexOf(plot))
                  {
                     return sortedPlotsBySource;
                  }
               }
               sortedPlotsBySource.Reverse();
               return sortedPlotsBySource;
         }
         return new List<Plot>();
      }
      #endregion

      public void SignalPropertyChanged(string propertyName)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Every view model is deselected, and SelectedPlots is raised once at the end, even when the
      /// list is empty.
      /// </summary>
      public void ClearSelectedPlots()
      {
         foreach (PlotViewModelBase plotViewModel in PlotViewModels)
         {
            plotViewModel.IsSelectedInPlotList = false;
         }
         SignalPropertyChanged("SelectedPlots");
      }

      /// <summary>
      /// Tries "Calculated Plot0", then 1, 2 and so on, rescanning all plots after each collision.
      /// If labels ending in 0 and 1 exist, the result ends in 2.
      /// </summary>
      private string GetUniqueCalculatedPlotLabel(int startSuffix = 0)
      {
         string plotLabel = "Calculated Plot" + startSuffix;
         foreach (Plot plot in PlotProvider.Plots)
         {
            if (plot.Label.ToString().Equals(plotLabel))
            {
               return GetUniqueCalculatedPlotLabel(startSuffix += 1);
            }
         }
         return plotLabel;
      }

      /// <summary>
      /// Same search as the label, but over parameter names. The two run separately, so a plot's
      /// name suffix and label suffix can differ.
      /// </summary>
      private ToolParameterName GetUniqueCalculatedPlotToolParameterName(int startSuffix = 0)
      {
         string plotLabel = "Calculated Plot" + startSuffix;
         foreach (Plot plot in PlotProvider.Plots)
         {
            if (plot.ToolParameterName.ParameterName.ToString().Equals(plotLabel))
            {
               return GetUniqueCalculatedPlotToolParameterName(startSuffix += 1);
            }
         }
         return new ToolParameterName(plotLabel);
      }

      /// <summary>
      /// Validate runs after the dialog closes, and the dialog's view model is disposed once
      /// validation is done.
      /// </summary>
      private void ShowExpressionBuilder(Plot plot, ICollection<DataLogSource> dataLogSources)
      {
         ExpressionBuilderViewModel exprBuilderVM = new ExpressionBuilderViewModel(plot.Expression, dataLogSources, UserInteraction.Telemetry);
         UserInteraction.ShowDialog(exprBuilderVM);
         // The expression is checked again after the dialog closes, whatever the user chose, so
         // the plot is calculated for its final expression.
         exprBuilderVM.Expression.Validate();
         exprBuilderVM.Dispose();
      }

      /// <summary>
      /// Reorders are ignored while _isMovingPlots is set. Removed items lose their listeners.
      /// Added items get listeners and are selected, so after ClearSelectedPlots, the plots that
      /// arrive next form the new selection. SelectedPlots, ShowDataLogSource and the action flags
      /// are raised for each side that has items.
      /// </summary>
      private void PlotViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         if (_isMovingPlots) return;
         if (e.OldItems != null)
         {
            foreach (PlotViewModelBase plotVm in e.OldItems)
            {
               RemovePlotListeners(plotVm);
            }
            SignalPropertyChanged("SelectedPlots");
            SignalPropertyChanged("ShowDataLogSource");
            SignalPlotActionsChanged();
         }
         if (e.NewItems != null)
         {
            foreach (PlotViewModelBase plotVm in e.NewItems)
            {
               AddPlotListeners(plotVm, true);
            }
            SignalPropertyChanged("SelectedPlots");
            SignalPropertyChanged("ShowDataLogSource");
            SignalPlotActionsChanged();
         }
      }

      private void SignalPlotActionsChanged()
      {
         SignalPropertyChanged("IsRemovePlotSupported");
         SignalPropertyChanged("IsMoveUpSupported");
         SignalPropertyChanged("IsMoveDownSupported");
      }

      /// <summary>
      /// Gives the plot the expression service provider and registers TypeDescriptor providers for
      /// the plot and its scale. The handler is attached before the selection is set, so that
      /// change passes through PlotViewModel_PropertyChanged.
      /// </summary>
      private void AddPlotListeners(PlotViewModelBase plotVm, bool selectPlot)
      {
         plotVm.Plot.ExpressionServiceProvider = _serviceProvider;
         TypeDescriptor.AddProvider(Obtanix.ToolKitWpf.Tool.TypeDescriptorFactoryProvider.GetFactoryFor(), plotVm.Plot);
         plotVm.PropertyChanged += PlotViewModel_PropertyChanged;
         TypeDescriptor.AddProvider(Obtanix.ToolKitWpf.Tool.TypeDescriptorFactoryProvider.GetFactoryFor(), plotVm.Plot.PlotScale);
         plotVm.IsSelectedInPlotList = selectPlot;
      }

      /// <summary>
      /// The handler is detached before the plot is deselected, so deselecting a plot that is
      /// leaving raises nothing from this view model.
      /// </summary>
      private void RemovePlotListeners(PlotViewModelBase plotVm)
      {
         plotVm.PropertyChanged -= PlotViewModel_PropertyChanged;
         plotVm.Plot.ExpressionServiceProvider = null;
         plotVm.IsSelectedInPlotList = false;
         TypeDescriptor.RemoveProvider(Obtanix.ToolKitWpf.Tool.TypeDescriptorFactoryProvider.GetFactoryFor(), plotVm.Plot);
         TypeDescriptor.RemoveProvider(Obtanix.ToolKitWpf.Tool.TypeDescriptorFactoryProvider.GetFactoryFor(), plotVm.Plot.PlotScale);
      }
   }
}
