using System;
using System.Collections.Generic;
using Flee.PublicTypes;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.Calculations;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Represents a calculated trending variable based off multiple existing parameters.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CalculatedParameterValueLog : ParameterValueLog
    {
        private ParameterValueLogState _currentState = ParameterValueLogState.Disabled;

        [JsonProperty(PropertyName = "ExpressionEvaluator")]
        private ExpressionEvaluator _expressionEvaluator;

        private IEnumerable<ParameterVariable> _parameterVariables => (IEnumerable<ParameterVariable>)_expressionEvaluator?.ParameterVariables ?? new ParameterVariable[0];

        private DataLogBuffer _dataLogBuffer;

        /// <summary>
        /// Triggered when the state of this log changes.
        /// </summary>
        public override event Action<ParameterValueLogState> StateChanged;

        /// <summary>
        ///     Event that is fired when each new value is logged.
        /// </summary>
        public override event Action<ParameterValueSample> ValueLogged;

        /// <summary>
        /// The state of this log, as SetState keeps it.
        /// </summary>
        public override ParameterValueLogState State => _currentState;

        /// <summary>
        /// Creates a new <see cref="CalculatedParameterValueLog"/>.
        /// </summary>
        /// <param name="toolName">The tool the parameters originate from.</param>
        /// <param name="label">The unique label the log represents.</param>
        public CalculatedParameterValueLog(ToolParameterName toolName, LocalizedString label) : base(toolName, label)
        {
        }

        /// <summary>
        /// Default constructor for json deserialization calls.
        /// </summary>
        [JsonConstructor]
        public CalculatedParameterValueLog()
        {

        }

        /// <summary>
        /// The expression evaluator to be used when executing the calculations.
        /// </summary>
        public ExpressionEvaluator ExpressionEvaluator
        {
            get { return _expressionEvaluator; }
            set
            {
                if (_expressionEvaluator == value)
                {
                    return;
                }

                _expressionEvaluator = value;
                SignalPropertyChanged(nameof(ExpressionEvaluator));
            }
        }

        /// <summary>
        /// The enumeration associated with this log.
        /// </summary>
        public override LocalizedEnumeration Enumeration
        {
            get
            {
                // In case of conditional statements trending should display the values using Yes/No instead of 1/0.
                if (ValueDataType == typeof(bool))
                {
                    // Boolean results get a fixed boolean descriptor's enumeration, so trending
                    // shows them as Yes/No labels, not as 1 and 0.
                    return LocalizedEnumeration.Get(new ParameterDescriptor("bool",
                                new CommunicationProperties(null, null, null),
                                null,
                                AccessType.ReadOnly,
                                false,
                                new BooleanDescriptor(8),
                                null,
                                null,
                                null));
                }

                return base.Enumeration;
            }
        }

        /// <summary>
        /// The data type based upon the evaluated values.
        /// </summary>
        public override Type ValueDataType => ExpressionEvaluator.ResultType;

        /// <summary>
        /// Sets the buffer that this log will add data to whilst sampling.
        /// </summary>
        /// <param name="buffer">The buffer to add values to.</param>
        public override void SetDataLogBuffer(DataLogBuffer buffer)
        {
            // Listeners on the old buffer are removed first, so moving to a new buffer does not
            // leave the old buffer raising ValueLogged through this log.
            if (_dataLogBuffer != null)
            {
                _dataLogBuffer.RemoveValueLoggedListener(ToolParameterName, SignalValueLogged);
            }

            _dataLogBuffer = buffer;

            // The results go to this log's own series, under its own name, as a plot reads them;
            // the inputs' series are left to the logs of those parameters.
            _dataLogBuffer.Add(ToolParameterName, ParameterDescriptor);
            _dataLogBuffer.AddValueLoggedListener(ToolParameterName, SignalValueLogged);
        }

        /// <summary>
        /// Prepares this <see cref="CalculatedParameterValueLog"/> for becoming inactive. Stops polling all parameters.
        /// </summary>
        /// <param name="pollingGroupProvider">The provider to remove polling groups.</param>
        /// <param name="parameterDocumentUserRegistry">The provider to remove access to the parameters.</param>
        public override void Deactivate(IParameterPollingGroupProvider pollingGroupProvider, ParameterDocumentUserRegistry parameterDocumentUserRegistry)
        {
            // The state becomes Disabled before polling and registration end.
            // ParametersUnavailable then sets Disabled again, so listeners see that state twice.
            SetState(ParameterValueLogState.Disabled);
            ParametersUnavailable(pollingGroupProvider);
            Unregister(parameterDocumentUserRegistry);
        }

        /// <summary>
        /// Sets the document and starts logging the parameter values.
        /// </summary>
        /// <param name="paramDocument">The document that contains the parameters.</param>
        /// <param name="pollingGroupProvider">The provider to add polling groups.</param>
        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
        {
            foreach (var parameterVariable in _parameterVariables)
            {
                var param = paramDocument.Parameter(parameterVariable.ParameterName.ParameterName);

                // A missing, hidden or incompatible parameter puts the whole log in error. Later
                // variables are not resolved, because the expression needs every input.
                if (param == null || param.IsHidden || !ParameterIsCompatible(param))
                {
                    SetInErrorState();
                    break;
                }

                // Each variable keeps a clone of the document parameter. FindVariable later
                // matches updates by reference against this clone.
                parameterVariable.Parameter = param.Clone();
            }

            // On error every variable is cleared, including ones bound before the failure. The
            // later loops skip null parameters, so nothing gets polled.
            if (State == ParameterValueLogState.Error)
            {
                ClearParameters();
            }

            // Polling and subscription start here, not in the loop above, so that read
            // restrictions are checked the same way as on a security change.
            SecurityLevelChanged(pollingGroupProvider);
        }

        /// <summary>
        /// Stops polling for parameters.
        /// </summary>
        /// <param name="pollingGroupProvider">The provider to remove polling groups.</param>
        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            SetState(ParameterValueLogState.Disabled);

            foreach (var parameterVariable in _parameterVariables)
            {
                // Variables with no bound parameter were never polled, so they are skipped. No NaN
                // sample is stored for them.
                if (parameterVariable.Parameter != null)
                {
                    parameterVariable.Parameter.RemoveFromPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.HighMedium), this);
                    parameterVariable.Parameter.ValueUpdated -= ValueUpdated;

                    // A NaN sample at the current time marks a break in this log's series, so
                    // the trend does not join the points on either side of the outage.
                    var logSample = new ParameterValueSample(PreciseClock.Now, double.NaN);
                    _dataLogBuffer.StoreValue(ToolParameterName, logSample);
                }
            }

            // Parameters are dropped only after unsubscribing, because the loop above needs them
            // to leave the polling group and the update event.
            ClearParameters();
        }

        /// <summary>
        /// Updates the status if the range data should be requested based on user authority.
        /// </summary>
        /// <param name="pollingGroupProvider">The provider to add polling groups.</param>
        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            foreach (var parameterVariable in _parameterVariables)
            {
                if (parameterVariable.Parameter != null)
                {
                    // Each variable sets the state in turn, so the last bound variable decides the
                    // final state. A restricted variable followed by an unrestricted one leaves
                    // the log Enabled.
                    if (parameterVariable.Parameter.IsReadRestricted)
                    {
                        // The handler is removed first, so that running this method again does not
                        // subscribe the same handler twice.
                        parameterVariable.Parameter.ValueUpdated -= ValueUpdated;
                        parameterVariable.Parameter.RemoveFromPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.HighMedium), this);

                        SetState(ParameterValueLogState.NotAuthorized);
                        _dataLogBuffer.LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SecurityLockout, DateTime.Now));
                    }
                    else
                    {
                        SetState(ParameterValueLogState.Enabled);
                        // ValueUpdated is subscribed before the parameter joins the polling group,
                        // so the first polled value is not missed.
                        parameterVariable.Parameter.ValueUpdated -= ValueUpdated;
                        parameterVariable.Parameter.RemoveFromPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.HighMedium), this);
                        parameterVariable.Parameter.ValueUpdated += ValueUpdated;
                        parameterVariable.Parameter.AddToPollingGroup(pollingGroupProvider.GetParameterPollingGroup(Priority.HighMedium), this);
                    }
                }
            }
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            var parameterVariable = FindVariable(parameter);

            // Updates that come after ClearParameters, or from parameters that are not bound here,
            // are ignored.
            if (parameterVariable == null)
            {
                return;
            }

            // The default stays NaN when the parameter has no value, its text cannot be converted,
            // or the enumeration lookup throws. The evaluator then gets NaN as the input.
            object paramValue = float.NaN;
            if (parameterVariable.Parameter.IsValued)
            {
                if (parameterVariable.Parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    paramValue = parameterVariable.Parameter.TextValue.AsBoolean();
                }
                else if (parameterVariable.Parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)parameterVariable.Parameter.Descriptor.DataTypeDescriptor).Enumeration.IsAnalog)
                {
                    try
                    {
                        paramValue = ((EnumeratedIntegerDescriptor)parameterVariable.Parameter.Descriptor.DataTypeDescriptor).Enumeration.GetValue(parameterVariable.Parameter.TextValue);
                    }
                    catch
                    {

                    }
                }
                else if (parameterVariable.Parameter.TextValue.IsNumeric)
                {
                    paramValue = ((IBasicDataTypeDescriptor)parameterVariable.Parameter.Descriptor.DataTypeDescriptor).ConvertToPrimitive(parameterVariable.Parameter.TextValue);
                }
            }

            // The variable's value is stored before evaluation, because
            // Variables_ResolveVariableValue reads each variable's last stored value when the
            // expression resolves its names.
            parameterVariable.Value = paramValue;
            var evaluatedValue = ExpressionEvaluator.Evaluate(parameterVariable);
            // The sample is stamped with the parameter's update time, not the evaluation time, and
            // is stored in this log's own series.
            var logSample = new ParameterValueSample(parameterVariable.Parameter.ValueUpdatedTime, evaluatedValue);
            _dataLogBuffer.StoreValue(ToolParameterName, logSample);
        }

        /// <summary>
        /// Resolves a variable given the known name.
        /// </summary>
        /// <param name="sender">The source of the request.</param>
        /// <param name="e">The variable to resolve.</param>
        private void Variables_ResolveVariableValue(object sender, ResolveVariableValueEventArgs e)
        {
            foreach (var parameterVariable in _parameterVariables)
            {
                // The loop does not stop at the first match, so when names repeat, the last
                // matching variable's value wins.
                if (parameterVariable.Name == e.VariableName)
                {
                    e.VariableValue = parameterVariable.Value;
                }
            }
        }

        /// <summary>
        /// Finds a <see cref="ParameterVariable"/> given an <see cref="IUpdateValue"/>.
        /// </summary>
        /// <param name="parameter">The parameter to find.</param>
        /// <returns>The found variable, otherwise null.</returns>
        private ParameterVariable FindVariable(IUpdateValue parameter)
        {
            foreach (var parameterVariable in _parameterVariables)
            {
                // Matching is by reference against the stored clone. A different instance of the
                // same parameter is not found.
                if (parameterVariable.Parameter == parameter)
                {
                    return parameterVariable;
                }
            }

            return null;
        }

        private void ClearParameters()
        {
            foreach (var parameterVariable in _parameterVariables)
            {
                parameterVariable.Parameter = null;
            }
        }

        /// <summary>
        ///     Sets the current state of this log and signals the change to the listeners.
        /// </summary>
        /// <param name="newState">The new state.</param>
        private void SetState(ParameterValueLogState newState)
        {
            // The state is assigned and raised even when it has not changed. Listeners may
            // therefore get repeated notifications of the same state.
            _currentState = newState;
            StateChanged?.Invoke(_currentState);
        }

        /// <summary>
        ///     Sets the parameter state to error.
        /// </summary>
        private void SetInErrorState()
        {
            SetState(ParameterValueLogState.Error);
        }

        /// <summary>
        ///     Signals the parameter value has been logged.
        /// </summary>
        /// <param name="sample">The logged sample.</param>
        private void SignalValueLogged(ParameterValueSample sample)
        {
            ValueLogged?.Invoke(sample);
        }


    }
}
