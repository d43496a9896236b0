/*
 * Keeps a full list of parameter entries and exposes a filtered ObservableCollection of them,
 * refiltered by a case-insensitive substring match on the parameter name. Setting SearchCriteria
 * restarts a one-shot 1500 ms System.Timers.Timer, so the search runs only after typing pauses.
 * That timer fires off the UI thread, so Search is marshalled to the application dispatcher
 * because it changes the bound collection. Entries are built either from data log records, which
 * carry a label and a log source, or from a map of descriptors to text, which carries a display
 * value. The selected entries are read back through SelectedParameterDescriptors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;
using Timer = System.Timers.Timer;

namespace Obtanix.ToolKitWpf.Controls
{
    public class SearchableParameterListViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Debounce delay for the search timer, in milliseconds.
        /// </summary>
        private const int SearchTimeout = 1500;
        private string _searchCriteria;
        /// <summary>
        /// Criteria of the last completed search, compared by CanClearSearchCriteria.
        /// </summary>
        private string _previousSearchCriteria;
        private Timer _searchTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Unfiltered master list; Search and ClearSearchCriteria rebuild
        /// ParameterDescriptorViewModels from these same instances, so entries keep their
        /// IsSelected state between searches.
        /// </summary>
        private List<ParameterDescriptorViewModel> _allParameterDescriptorViewModels = new List<ParameterDescriptorViewModel>();

        public SearchableParameterListViewModel(IEnumerable<ParameterValueLog> parameterValueLogs, DataLogSource dataLogSource)
        {
            foreach (ParameterValueLog parameterValueLog in parameterValueLogs)
            {
                _allParameterDescriptorViewModels.Add(new ParameterDescriptorViewModel(parameterValueLog, dataLogSource));
            }

            // Each constructor starts with the visible collection holding every entry in input
            // order.
            ParameterDescriptorViewModels = new ObservableCollection<ParameterDescriptorViewModel>();
            _allParameterDescriptorViewModels.ForEach(ParameterDescriptorViewModels.Add);
            InitializeSearchTimer();
        }

        public SearchableParameterListViewModel(Dictionary<IParameterDescriptor, string> parameterDescriptors)
        {
            foreach (KeyValuePair<IParameterDescriptor, string> keyValuePair in parameterDescriptors)
            {
                _allParameterDescriptorViewModels.Add(new ParameterDescriptorViewModel(keyValuePair.Key, keyValuePair.Value));
            }

            ParameterDescriptorViewModels = new ObservableCollection<ParameterDescriptorViewModel>();
            _allParameterDescriptorViewModels.ForEach(ParameterDescriptorViewModels.Add);
            InitializeSearchTimer();
        }

        /// <summary>
        /// Detaches the elapsed handler so a pending tick no longer reaches Search.
        /// </summary>
        public void Dispose()
        {
            _searchTimer.Elapsed -= SearchTimerElapsed;
            _searchTimer = null;
        }

        public ObservableCollection<ParameterDescriptorViewModel> ParameterDescriptorViewModels { get; }

        public DataTemplateSelector ParametersDataTemplateSelector { get; }

        public ParameterDescriptorViewModel SelectedParameterDescriptorViewModel { get; set; }

        /// <summary>
        /// Evaluated lazily over the visible collection, so entries hidden by the current filter
        /// are left out even when IsSelected is true.
        /// </summary>
        public IEnumerable<IParameterDescriptor> SelectedParameterDescriptors =>
            ParameterDescriptorViewModels.Where(vm => vm.IsSelected).Select(selectedVm => selectedVm.ParameterDescriptor);

        public string SearchCriteria
        {
            get { return _searchCriteria; }
            set
            {
                // Reset timer on new key strokes
                _searchTimer.Stop();
                _searchCriteria = value;
                SignalPropertyChanged("SearchCriteria");
                SignalPropertyChanged("CanClearSearchCriteria");
                // Stopping and then starting restarts the full 1500 ms wait: with keys pressed 200
                // ms apart, typing "rpm" searches once, 1500 ms after the "m".
                _searchTimer.Start();
            }
        }

        /// <summary>
        /// True only after a search has run for the exact text now entered; while a new entry waits
        /// on the timer, it is false.
        /// </summary>
        public bool CanClearSearchCriteria =>
            !string.IsNullOrEmpty(SearchCriteria) && SearchCriteria == _previousSearchCriteria;

        public void Search()
        {
            // The collection is cleared and refilled item by item, raising one change notification
            // per entry.
            ParameterDescriptorViewModels.Clear();
            if (!string.IsNullOrEmpty(SearchCriteria))
            {
                List<ParameterDescriptorViewModel> candidates = new List<ParameterDescriptorViewModel>();
                foreach (ParameterDescriptorViewModel parameterDescriptorViewModel in _allParameterDescriptorViewModels)
                {
                    // Matches the text of Name.ToString() under the current culture, ignoring
                    // case, so "RPM" finds "EngineRpm"; ParameterName shows Name.EscapedName
                    // instead.
                    if (System.Globalization.CultureInfo.CurrentCulture.CompareInfo.IndexOf(
                        parameterDescriptorViewModel.ParameterDescriptor.Name.ToString(), SearchCriteria,
                        System.Globalization.CompareOptions.IgnoreCase) >= 0)
                    {
                        candidates.Add(parameterDescriptorViewModel);
                    }
                }
                candidates.ForEach(ParameterDescriptorViewModels.Add);
            }
            else
            {
                _allParameterDescriptorViewModels.ForEach(ParameterDescriptorViewModels.Add);
            }

            // Recording the criteria is what lets CanClearSearchCriteria become true.
            _previousSearchCriteria = SearchCriteria;
            SignalPropertyChanged("CanClearSearchCriteria");
        }

        public void ClearSearchCriteria()
        {
            // Going through the property raises its notifications and also restarts the timer, so
            // one more Search with empty criteria runs later and rebuilds the same full list.
            SearchCriteria = string.Empty;
            ParameterDescriptorViewModels.Clear();
            _allParameterDescriptorViewModels.ForEach(ParameterDescriptorViewModels.Add);
            _previousSearchCriteria = string.Empty;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void InitializeSearchTimer()
        {
            _searchTimer = new Timer();
            _searchTimer.Interval = SearchTimeout;
            _searchTimer.Elapsed += SearchTimerElapsed;
            _searchTimer.AutoReset = false;
        }

        private void SearchTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _searchTimer.Stop();
            // Search changes the bound collection, so it runs on the application dispatcher;
            // Application.Current must exist when the timer fires.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action) (() => { Search(); }), 
                System.Windows.Threading.DispatcherPriority.Normal);
        }


        /// <summary>
        /// Entry for one parameter: the log-based constructor fills Label and DataLogSource and
        /// leaves Value null, while the map-based one fills Value and leaves Label and
        /// DataLogSource null.
        /// </summary>
        public class ParameterDescriptorViewModel
        {
            private bool _isSelected;

            public ParameterDescriptorViewModel(ParameterValueLog parameterValueLog, DataLogSource dataLogSource)
            {
                ParameterDescriptor = parameterValueLog.ParameterDescriptor;
                Label = parameterValueLog.Label.DefaultText;
                DataLogSource = dataLogSource;
                SetImageResourceKey();
            }

            public ParameterDescriptorViewModel(IParameterDescriptor parameterDescriptor, string value)
            {
                ParameterDescriptor = parameterDescriptor;
                Value = value;
                SetImageResourceKey();
            }

            public IParameterDescriptor ParameterDescriptor { get;  }

            public string Label { get; }

            public string Value { get; }

            public DataLogSource DataLogSource { get; }

            public string ParameterName => ParameterDescriptor.Name.EscapedName;

            public string ImageResourceKey { get; private set; }

            // user selected parameter
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    // Asks WPF to re-query CanExecute on commands, so command availability can
                    // follow the selection.
                    CommandManager.InvalidateRequerySuggested();
                }
            }

            /// <summary>
            /// Picks a resource key from the descriptor kind. A concrete ParameterDescriptor yields
            /// the Boolean key, the Enum key for a non-analog enumeration, the String key, or the
            /// Number key for everything else, analog enumerations included. A
            /// LookupTableDescriptor with one index yields the 2D key and otherwise the 3D key.
            /// LogicManagerDescriptor and Array1DDescriptor get their own keys, and any other kind
            /// leaves ImageResourceKey null.
            /// </summary>
            private void SetImageResourceKey()
            {
                ParameterDescriptor typedParameterDescriptor = ParameterDescriptor as ParameterDescriptor;
                if (typedParameterDescriptor != null)
                {
                    IDataTypeDescriptor typed = typedParameterDescriptor.DataTypeDescriptor;
                    if (typed is BooleanDescriptor)
                    {
                        ImageResourceKey = "BooleanTreeXAML";
                    }
                    else
                    {
                        EnumeratedIntegerDescriptor enumDesc = typed as EnumeratedIntegerDescriptor;
                        if (enumDesc != null && !enumDesc.Enumeration.IsAnalog)
                        {
                            ImageResourceKey = "EnumTreeXAML";
                        }
                        else
                        {
                            if (typed is StringDescriptor)
                            {
                                ImageResourceKey = "StringTreeXAML";
                            }
                            else
                            {
                                ImageResourceKey = "NumberTreeXAML";
                            }
                        }
                    }
                }
                else
                {
                    LookupTableDescriptor lutDescriptor = ParameterDescriptor as LookupTableDescriptor;
                    if (lutDescriptor != null)
                    {
                        ImageResourceKey = lutDescriptor.IndexCount == 1 ? "Table2DTreeXAML" : "Table3DTreeXAML";
                    }
                    else
                    {
                        if (ParameterDescriptor is LogicManagerDescriptor)
                        {
                            ImageResourceKey = "LogicMgrTreeXAML";
                        }
                        else
                        {
                            if (ParameterDescriptor is Array1DDescriptor)
                            {
                                ImageResourceKey = "Array1DTreeXAML";
                            }
                        }
                    }
                }
            }
        }
    }
}
