/*
 * Keeps a grid of device events current: a repeating timer asks the bound event status parameter
 * to update, and each StatusChanged event from it is marshalled to the captured synchronization
 * context, where the rows are rebuilt from the shown columns. The registry drives the parameter's
 * life through ParametersAvailable, ParametersUnavailable and Dispose, which subscribe, start the
 * timer, stop it and detach again. Column order, visibility and membership live on the descriptor;
 * its events rebuild the column view models and then the rows. Command buttons check and run
 * commands against the selected rows, and Export writes the headers and row values in the same
 * column order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of an event status control: the events the device reports, read again at the
    /// control's update rate, as rows of the visible columns; the command buttons of the event list
    /// (a command acts on the selected events, a command-all on all of them); the columns' order,
    /// widths and visibility kept in the descriptor; and the export of the list to a text file.
    /// </summary>
    public class EventStatusViewModel : ParameterDocumentUserViewModel
    {
        private readonly EventStatusControlDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Captured once so that timer ticks and parameter events, which can arrive on other
        /// threads, are run on the context that was current when this view model was built.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// Only the visible columns, in the descriptor's order; each row's Values are built in this
        /// same order, which keeps values and headers aligned in the grid and in Export.
        /// </summary>
        private readonly List<EventStatusColumnViewModel> _columnViewModels = new List<EventStatusColumnViewModel>();
        private IEventStatusParameter _parameter;
        /// <summary>
        /// Null whenever no polling is running.
        /// </summary>
        private Timer _pollTimer;
        private ParameterStatus _status = ParameterStatus.Disconnected;
        private string _error = string.Empty;

        public EventStatusViewModel(EventStatusControlDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
            // A null context is allowed; Post then runs actions on whatever thread calls it.
            _synchronizationContext = SynchronizationContext.Current ?? SynchronizationContextProvider.Singleton.Context;
            // A command whose text is missing shows its Name instead, and with no
            // EventStatusDescriptor there are no buttons at all.
            CommandButtons = (_descriptor.EventStatusDescriptor?.Commands ?? new List<EventStatusDescriptor.CommandDescriptor>())
                .Select(command => new CommandButtonViewModel(_descriptor.GetCommandText(command)?.ToString() ?? command.Name, command,
                    serviceProvider, CanExecuteCommand, ExecuteCommand))
                .ToList();
            // One handler serves both add and remove, because it works out from the current
            // children which of the two happened.
            _descriptor.ChildAdded += DescriptorChildrenChanged;
            _descriptor.ChildRemoved += DescriptorChildrenChanged;
            _descriptor.ChildrenOrderChanged += RebuildColumns;
            foreach (var column in _descriptor.Columns)
            {
                column.PropertyChanged += ColumnPropertyChanged;
            }
            BuildColumnViewModels();
            Initialize();
        }

        /// <summary>
        /// All the columns of the control, shown or not.
        /// </summary>
        public IEnumerable<EventStatusColumn> Columns => _descriptor.Columns;

        /// <summary>
        /// The shown columns, in their order.
        /// </summary>
        public IEnumerable<EventStatusColumnViewModel> ColumnViewModels => _columnViewModels;

        public ObservableCollection<EventViewModel> Events { get; } = new ObservableCollection<EventViewModel>();

        public IList<CommandButtonViewModel> CommandButtons { get; }

        public ParameterStatus Status
        {
            get { return _status; }
            private set
            {
                if (_status == value)
                {
                    return;
                }
                _status = value;
                SignalPropertyChanged(nameof(Status));
                // Only a real change asks for a UI update, so repeated identical statuses from
                // polling cost nothing.
                _userInteraction?.RequestUIUpdate();
            }
        }

        public string Error
        {
            get { return _error; }
            private set
            {
                if (_error == value)
                {
                    return;
                }
                _error = value;
                SignalPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Moves a shown column (indices among the shown columns) to the place of another.
        /// </summary>
        public void ColumnMoved(int oldIndex, int newIndex)
        {
            // The indices refer to this list of shown columns, not to the descriptor's children,
            // which may include hidden columns. For example, with children Hidden, B, C, D, moving
            // 0 to 2 moves B to the descriptor index of D, which is 3.
            var visibleColumns = _columnViewModels.Select(viewModel => viewModel.Column).ToList();
            if (oldIndex < 0 || newIndex < 0 || oldIndex >= visibleColumns.Count || newIndex >= visibleColumns.Count || oldIndex == newIndex)
            {
                return;
            }
            // No rebuild is done here; the column view models only change through the descriptor's
            // ChildrenOrderChanged, ChildAdded or ChildRemoved events.
            _descriptor.MoveChild(visibleColumns[oldIndex], _descriptor.IndexOf(visibleColumns[newIndex]));
        }

        public bool CanExport() => Events.Count > 0 && _columnViewModels.Count > 0;

        /// <summary>
        /// Writes the list as the user sees it (the shown columns, headers first) to a web page the
        /// user names, under the name of the control and its parameter.
        /// </summary>
        public void Export()
        {
            if (!CanExport() || _userInteraction == null)
            {
                return;
            }
            // A null name means the user cancelled.
            string fileName = _userInteraction.PromptForEventExportFileName();
            if (fileName == null)
            {
                return;
            }
            try
            {
                var formatter = new HtmlEventExportFormatter(fileName);
                formatter.RenderHeader(_descriptor.DisplayName, new[,] { { "Parameter" }, { _descriptor.ParameterName.DisplayName } }, null);
                // Null values are written as empty strings.
                formatter.RenderEvents(_descriptor.ParameterName,
                    _columnViewModels.Select(column => column.HeaderText?.ToString() ?? string.Empty).ToArray(),
                    Events.Select(row => row.Values.Select(value => value?.ToString() ?? string.Empty).ToArray()).ToList());
                formatter.Close();
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                _userInteraction.DisplayError("Export Events", exception.Message);
            }
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
        {
            // Releasing first makes a repeated call safe: the old subscription and timer are
            // dropped before the new parameter is bound.
            ReleaseParameter();
            var parameterName = _descriptor.ParameterName;
            _parameter = parameterName == null ? null : paramDocument.GetEventStatusParameter(parameterName);
            if (_parameter == null)
            {
                // Without a configured name (null or the null parameter name) the control is
                // NotConfigured; with a name the document cannot resolve it is MissingParameter.
                SetErrorState(parameterName == null || parameterName.Equals(ParameterName.NullParameterName)
                    ? ParameterStatus.NotConfigured : ParameterStatus.MissingParameter);
                return;
            }
            _parameter.StatusChanged += ParameterStatusChanged;
            Status = ParameterStatus.Connected;
            Error = string.Empty;
            TabStop = true;
            // Polling starts only after the status handler is attached, so the first immediate
            // tick's result is not missed.
            StartPolling();
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            ReleaseParameter();
            // Rows are cleared here but not in ParametersAvailable's failure path, which is
            // reached only after a release and gets no polling.
            Events.Clear();
            Status = ParameterStatus.Disconnected;
            Error = string.Empty;
            TabStop = false;
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            if (_parameter != null)
            {
                // Restarting the timer makes it fire at once, so the list is read again under the
                // new security level.
                StartPolling();
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            ReleaseParameter();
            _descriptor.ChildAdded -= DescriptorChildrenChanged;
            _descriptor.ChildRemoved -= DescriptorChildrenChanged;
            _descriptor.ChildrenOrderChanged -= RebuildColumns;
            // Detaches the same handlers the constructor attached, so the descriptor holds no
            // references to this view model after disposal.
            foreach (var column in _descriptor.Columns)
            {
                column.PropertyChanged -= ColumnPropertyChanged;
            }
            DisposeColumnViewModels();
            base.Dispose();
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            var help = _descriptor.Children.OfType<HelpInformationDescriptor>().FirstOrDefault();
            return help == null ? null : new HelpInformationDescriptorViewModel(help, ServiceProvider, () => help.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(EventStatusControlDescriptor.ParameterName):
                case nameof(EventStatusControlDescriptor.DeviceName):
                    // Registering again under the same registry and polling group provider makes
                    // the binding go through the registry again with the new parameter or device
                    // name; an unregistered view model is left alone.
                    if (Registry != null && Registry.IsRegistered(this))
                    {
                        Unregister(Registry);
                        Register(Registry, PollingGroupProvider);
                    }
                    break;
                case nameof(EventStatusControlDescriptor.UpdatePriority):
                    // With no bound parameter the new rate is simply picked up by the next
                    // StartPolling.
                    if (_parameter != null)
                    {
                        StartPolling();
                    }
                    break;
            }
        }

        private bool CanExecuteCommand(CommandButtonViewModel button)
        {
            // A command-all needs only a connected parameter; any other command needs at least one
            // selected row that has an identifier.
            return _parameter != null && Status == ParameterStatus.Connected
                && (button.IsCommandAll || Events.Any(row => row.IsSelected && row.Identifier.HasValue));
        }

        /// <summary>
        /// Sends the command to the device: once for a command-all, else once for each selected
        /// event; then reads the events again.
        /// </summary>
        private void ExecuteCommand(CommandButtonViewModel button)
        {
            if (!CanExecuteCommand(button))
            {
                return;
            }
            try
            {
                if (button.IsCommandAll)
                {
                    // A command-all is sent once with identifier 0 rather than once per row.
                    _parameter.ExecuteCommand(button.CommandDescriptor, 0);
                }
                else
                {
                    // The rows are copied before sending because a command may make the parameter
                    // raise StatusChanged on this thread, and ShowEvents would then clear Events
                    // while it is being enumerated.
                    foreach (var row in Events.Where(row => row.IsSelected && row.Identifier.HasValue).ToList())
                    {
                        _parameter.ExecuteCommand(button.CommandDescriptor, row.Identifier.Value);
                    }
                }
                // An InvalidOperationException from any send skips the remaining rows and this
                // refresh, and is shown under the button's text.
                _parameter.UpdateValue();
            }
            catch (InvalidOperationException exception)
            {
                _userInteraction?.DisplayError(button.ButtonText, exception.Message);
            }
        }

        private void StartPolling()
        {
            // Any previous timer is stopped first, so there is never more than one running.
            StopPolling();
            // The numeric value of UpdatePriority is used as the period in milliseconds, with a
            // floor of 50: a value of 20 polls every 50 ms, a value of 500 every 500 ms.
            int period = Math.Max(50, (int)_descriptor.UpdatePriority);
            // Due time 0 fires the first tick immediately; each tick runs on a thread-pool thread
            // and is posted to the captured context, and the null check covers a tick that arrives
            // after the parameter was released.
            _pollTimer = new Timer(state => Post(() => _parameter?.UpdateValue()), null, 0, period);
        }

        private void StopPolling()
        {
            _pollTimer?.Dispose();
            _pollTimer = null;
        }

        private void ReleaseParameter()
        {
            StopPolling();
            if (_parameter != null)
            {
                _parameter.StatusChanged -= ParameterStatusChanged;
                _parameter = null;
            }
        }

        private void SetErrorState(ParameterStatus status)
        {
            Status = status;
            Error = ParameterStatusTextImageMap.GetText(status);
            TabStop = false;
        }

        /// <summary>
        /// Can be raised on any thread, so the rows are only touched inside the posted action.
        /// </summary>
        private void ParameterStatusChanged(IStructure[] events)
        {
            Post(() => ShowEvents(events));
        }

        /// <summary>
        /// Shows the events read, keeping selected the events that were selected.
        /// </summary>
        private void ShowEvents(IStructure[] events)
        {
            // A posted call may run after disposal or release, and is then dropped.
            if (IsDisposed || _parameter == null)
            {
                return;
            }
            // Selection is remembered by identifier, because every row object is replaced. Rows
            // without an identifier always come back unselected, and if several new events share a
            // selected identifier all of them are selected.
            var selected = new HashSet<int>(Events.Where(row => row.IsSelected && row.Identifier.HasValue).Select(row => row.Identifier.Value));
            Events.Clear();
            var columns = _columnViewModels.Select(viewModel => viewModel.Column).ToList();
            // A null event array empties the list.
            foreach (var eventData in events ?? new IStructure[0])
            {
                var row = new EventViewModel(eventData, columns.Select(column => column.ExtractValue(_parameter, eventData)).ToArray());
                row.IsSelected = row.Identifier.HasValue && selected.Contains(row.Identifier.Value);
                Events.Add(row);
            }
        }

        private void Post(Action action)
        {
            // Runs inline when already on the target context, so a call made on the UI thread
            // takes effect before it returns; otherwise the action is queued and runs later.
            if (_synchronizationContext == null || SynchronizationContext.Current == _synchronizationContext)
            {
                action();
            }
            else
            {
                _synchronizationContext.Post(state => action(), null);
            }
        }

        private void DescriptorChildrenChanged(IToolGraphNode child)
        {
            if (child is EventStatusColumn column)
            {
                // Removing before adding guards against a double subscription when an added column
                // was already hooked; the handler is re-added only if the column is still a child.
                column.PropertyChanged -= ColumnPropertyChanged;
                if (_descriptor.Children.Contains(column))
                {
                    column.PropertyChanged += ColumnPropertyChanged;
                }
                RebuildColumns();
            }
        }

        private void ColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only visibility changes the set of shown columns; other property changes do not
            // rebuild.
            if (e.PropertyName == nameof(EventStatusColumn.Visible))
            {
                RebuildColumns();
            }
        }

        private void RebuildColumns()
        {
            // Rebuilding replaces every column view model, so the rows are built again from the
            // parameter's current events to keep the values matched to the new columns.
            BuildColumnViewModels();
            SignalPropertyChanged(nameof(ColumnViewModels));
            if (_parameter != null)
            {
                ShowEvents(_parameter.Events);
            }
        }

        private void BuildColumnViewModels()
        {
            // The old column view models are disposed before the new set is created.
            DisposeColumnViewModels();
            _columnViewModels.AddRange(_descriptor.Columns.Where(column => column.Visible).Select(column => new EventStatusColumnViewModel(column)));
        }

        private void DisposeColumnViewModels()
        {
            foreach (var columnViewModel in _columnViewModels)
            {
                columnViewModel.Dispose();
            }
            _columnViewModels.Clear();
        }
    }
}
