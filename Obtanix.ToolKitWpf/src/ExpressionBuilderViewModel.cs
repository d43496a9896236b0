/*
 * Wraps an ExpressionEvaluator for the dialog and keeps the expression's variable list and its own
 * observable copy in step, adding or removing each variable in both. When the parameter selector
 * raises SelectedParametersChanged, AddParameterVariables turns each picked parameter into a
 * variable tied to the source selected at that moment. Each change to the text or the variables
 * runs Validate, which checks the expression again and signals IsValid and ValidationMessage so
 * the view shows the result. Dispose unhooks the selector and, if the expression ends valid,
 * reports its text to telemetry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// The expression builder of a calculated plot of a data log (ExpressionBuilderView): the
    /// parameters of the data log sources chosen become the expression's variables (named x1,
    /// x2, ... and renamed in the list), and the expression is checked as it is typed. The dialog
    /// closes only with a valid expression.
    /// </summary>
    public class ExpressionBuilderViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ITelemetry _telemetry;
        /// <summary>
        /// Passed on to the parameter selector whenever it is set.
        /// </summary>
        private IUserInteraction _userInteraction;
        private DataLogSource _selectedDataLogSource;
        private ParameterVariable _selectedParameterVariable;

        public event PropertyChangedEventHandler PropertyChanged;

        public ExpressionBuilderViewModel(ExpressionEvaluator expression, ICollection<DataLogSource> dataLogSources, ITelemetry telemetry)
        {
            Expression = expression;
            // A null source list becomes an empty one, so no source is selected and the selector
            // offers nothing.
            DataLogSources = dataLogSources ?? new List<DataLogSource>();
            _telemetry = telemetry;
            // Filled once from the expression's variables; after that, each add and delete changes
            // both lists.
            ParameterVariables = new ObservableCollection<ParameterVariable>(expression.ParameterVariables);
            DataLogParameterSelectorViewModel = new DataLogParameterSelectorViewModel();
            DataLogParameterSelectorViewModel.SelectedParametersChanged += AddParameterVariables;
            // The expression is initialized only when it does not already hold this very
            // collection and the list passed is not null, so an expression opened again with its
            // own sources is not initialized a second time.
            if (!ReferenceEquals(expression.DataLogSources, DataLogSources) && dataLogSources != null)
            {
                expression.Initialize(dataLogSources);
            }
            SelectedDataLogSource = DataLogSources.FirstOrDefault();
            // Checked as soon as it arrives, so IsValid and ValidationMessage are current before
            // the view first reads them.
            Expression.Validate();
        }

        public ExpressionEvaluator Expression { get; }

        public ICollection<DataLogSource> DataLogSources { get; }

        /// <summary>
        /// The source whose parameters are offered as variables.
        /// </summary>
        public DataLogSource SelectedDataLogSource
        {
            get { return _selectedDataLogSource; }
            set
            {
                _selectedDataLogSource = value;
                // The selector then lists this source's parameters.
                DataLogParameterSelectorViewModel.DataLogSource = value;
                SignalPropertyChanged(nameof(SelectedDataLogSource));
            }
        }

        public DataLogParameterSelectorViewModel DataLogParameterSelectorViewModel { get; }

        /// <summary>
        /// The variables of the expression (the expression's own objects, edited in place).
        /// </summary>
        public ObservableCollection<ParameterVariable> ParameterVariables { get; }

        public ParameterVariable SelectedParameterVariable
        {
            get { return _selectedParameterVariable; }
            set
            {
                _selectedParameterVariable = value;
                SignalPropertyChanged(nameof(SelectedParameterVariable));
            }
        }

        /// <summary>
        /// The text of the expression; each change is checked at once.
        /// </summary>
        public string ExpressionText
        {
            get { return Expression.Expression; }
            set
            {
                // The text is stored in the expression before Validate, so the check sees the new
                // text.
                Expression.Expression = value;
                Validate();
                SignalPropertyChanged(nameof(ExpressionText));
            }
        }

        public bool IsValid => Expression.IsValid;

        public string ValidationMessage => Expression.ValidationMessage;

        public IUserInteraction UserInteraction
        {
            get { return _userInteraction; }
            set
            {
                _userInteraction = value;
                DataLogParameterSelectorViewModel.UserInteraction = value;
            }
        }

        /// <summary>
        /// Checks the expression again (after a variable was renamed or its time constant changed).
        /// </summary>
        public void Validate()
        {
            Expression.Validate();
            SignalPropertyChanged(nameof(IsValid));
            SignalPropertyChanged(nameof(ValidationMessage));
        }

        public bool CanAddSelectedParameters()
        {
            return DataLogParameterSelectorViewModel.CanAddSelectedParameter();
        }

        /// <summary>
        /// The parameters selected in the source's list become variables.
        /// </summary>
        public void AddSelectedParameters()
        {
            DataLogParameterSelectorViewModel.AddSelectedParameter();
        }

        public bool CanDeleteParameterVariable(object parameter)
        {
            // The guard takes the command parameter, the variable's row; with no variable, delete
            // is disabled.
            return parameter is ParameterVariable;
        }

        public void DeleteParameterVariable(object parameter)
        {
            if (parameter is ParameterVariable variable)
            {
                // Removing the variable from the observable copy alone would leave it in the
                // expression.
                Expression.ParameterVariables.Remove(variable);
                ParameterVariables.Remove(variable);
                Validate();
            }
        }

        /// <summary>
        /// The dialog closes only with a valid expression.
        /// </summary>
        public bool AllowClose()
        {
            Validate();
            return IsValid;
        }

        public void Dispose()
        {
            DataLogParameterSelectorViewModel.SelectedParametersChanged -= AddParameterVariables;
            DataLogParameterSelectorViewModel.Dispose();
            // Only a valid expression's text is reported.
            if (IsValid)
            {
                _telemetry?.UsedCalculatedDataLogParameter(Expression.Expression);
            }
        }

        private void AddParameterVariables(IEnumerable<ParameterDescriptor> parameterDescriptors)
        {
            // Variables are tied to the source selected when the event arrives; with no source
            // selected, nothing is added.
            var source = SelectedDataLogSource;
            if (source == null)
            {
                return;
            }
            foreach (var descriptor in parameterDescriptors)
            {
                var log = source.ParameterValueLogs.FirstOrDefault(candidate => candidate.ParameterDescriptor == descriptor);
                // A descriptor with no value log in this source is skipped, and so is a parameter
                // that already has a variable for this source. Example: with x1 already tied to a
                // parameter of source A, picking that parameter again in A adds nothing, but
                // picking it in source B adds a new variable.
                if (log == null || Expression.ParameterVariables.Any(variable => variable.DataLogSourceName == source.SourceName && Equals(variable.ParameterName, log.ToolParameterName)))
                {
                    continue;
                }
                // The expression supplies the new variable's name, and the variable is then added
                // to both lists.
                var variable = new ParameterVariable(Expression.GetNewVariableName(), log.ToolParameterName) { DataLogSourceName = source.SourceName };
                Expression.ParameterVariables.Add(variable);
                ParameterVariables.Add(variable);
            }
            // Runs once after the whole batch, not once per variable.
            Validate();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
