using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Flee.PublicTypes;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKit.Tool.Trending.Calculations
{
    /// <summary>
    /// The expression of a calculated plot of a data log: its variables read the logged values of
    /// parameters of the data log sources (each smoothed by its time constant), and the expression
    /// is evaluated at every time one of them has a sample, once all have one.
    /// </summary>
    public partial class ExpressionEvaluator : INotifyPropertyChanged
    {
        [NonSerialized]
        private ICollection<DataLogSource> _dataLogSources;

        [NonSerialized]
        private List<EvaluationError> _evaluationErrors;

        [NonSerialized]
        private bool _isValid;

        [NonSerialized]
        private string _validationMessage;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The sources the variables read from.
        /// </summary>
        public IEnumerable<DataLogSource> DataLogSources => (IEnumerable<DataLogSource>)_dataLogSources ?? Enumerable.Empty<DataLogSource>();

        /// <summary>
        /// True when the expression compiles with its variables and each variable's source and
        /// parameter are there.
        /// </summary>
        public bool IsValid => _isValid;

        /// <summary>
        /// Why the expression is not valid; empty when it is.
        /// </summary>
        public string ValidationMessage => _validationMessage ?? string.Empty;

        /// <summary>
        /// The times the last evaluation could not calculate a value, and why (one entry where a
        /// run of failures begins).
        /// </summary>
        public IReadOnlyList<EvaluationError> EvaluationErrors => (IReadOnlyList<EvaluationError>)_evaluationErrors ?? new EvaluationError[0];

        /// <summary>
        /// The sources of the data log the variables read from.
        /// </summary>
        public void Initialize(ICollection<DataLogSource> dataLogSources)
        {
            _dataLogSources = dataLogSources;
            Validate();
        }

        /// <summary>
        /// A name for a new variable that no variable has (x1, x2, ...).
        /// </summary>
        public string GetNewVariableName()
        {
            int index = _parameterVariables.Count + 1;
            while (_parameterVariables.Any(variable => variable.Name == "x" + index))
            {
                index++;
            }
            return "x" + index;
        }

        /// <summary>
        /// Checks the expression and the variables, and tells of the result (PropertyChanged of
        /// IsValid), so plots of the expression are calculated again.
        /// </summary>
        public void Validate()
        {
            _validationMessage = GetValidationMessage();
            _isValid = _validationMessage.Length == 0;
            _compiledExpression = null;
            SignalPropertyChanged(nameof(Expression));
            SignalPropertyChanged(nameof(ValidationMessage));
            SignalPropertyChanged(nameof(DataLogSourceName));
            SignalPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// The names of the sources the variables read from, each once.
        /// </summary>
        public string DataLogSourceName => string.Join(", ", _parameterVariables.Select(variable => variable.DataLogSourceName).Where(name => !string.IsNullOrEmpty(name)).Distinct());

        /// <summary>
        /// The expression's values over the data log, at the times the sources show their samples;
        /// none while the expression is not valid.
        /// </summary>
        public IEnumerable<ParameterValueSample> Evaluate()
        {
            _evaluationErrors = new List<EvaluationError>();
            var samples = new List<ParameterValueSample>();
            if (!_isValid || _parameterVariables.Count == 0)
            {
                return samples;
            }

            var series = _parameterVariables.Select(GetDisplayedSamples).ToList();
            if (series.Any(variableSamples => variableSamples.Count == 0))
            {
                return samples;
            }

            var times = series.SelectMany(variableSamples => variableSamples.Select(sample => sample.Time)).Distinct().OrderBy(time => time).ToList();
            var next = new int[series.Count];
            var values = new double[series.Count];
            var hasValue = new bool[series.Count];
            var lastTime = new DateTime[series.Count];
            string lastError = null;
            foreach (var time in times)
            {
                for (int i = 0; i < series.Count; i++)
                {
                    while (next[i] < series[i].Count && series[i][next[i]].Time <= time)
                    {
                        var sample = series[i][next[i]];
                        values[i] = Filter(_parameterVariables[i].Tau, hasValue[i], values[i], sample.Value, sample.Time - lastTime[i]);
                        hasValue[i] = true;
                        lastTime[i] = sample.Time;
                        next[i]++;
                    }
                }
                if (hasValue.Any(has => !has))
                {
                    continue;
                }

                for (int i = 0; i < series.Count; i++)
                {
                    _parameterVariables[i].Value = values[i];
                }
                try
                {
                    var result = EvaluateCurrent();
                    samples.Add(new ParameterValueSample(time, result is bool ? ((bool)result ? 1.0 : 0.0) : Convert.ToDouble(result, CultureInfo.InvariantCulture)));
                    lastError = null;
                }
                catch (Exception exception)
                {
                    if (exception.Message != lastError)
                    {
                        _evaluationErrors.Add(new EvaluationError(time, exception.Message));
                        lastError = exception.Message;
                    }
                }
            }
            return samples;
        }

        /// <summary>
        /// A first-order filter with the time constant (seconds): the value moves towards each
        /// new sample by 1 - e^(-dt/tau). Without a time constant, or for the first sample, the
        /// sample is the value.
        /// </summary>
        private static double Filter(double tau, bool hasValue, double value, double sample, TimeSpan elapsed)
        {
            if (tau <= 0 || !hasValue || double.IsNaN(value) || double.IsNaN(sample))
            {
                return sample;
            }
            return value + (1 - Math.Exp(-elapsed.TotalSeconds / tau)) * (sample - value);
        }

        /// <summary>
        /// The variable's samples at the times the chart shows them (moved by its source's shift).
        /// </summary>
        private List<ParameterValueSample> GetDisplayedSamples(ParameterVariable variable)
        {
            var source = DataLogSources.FirstOrDefault(candidate => candidate.SourceName == variable.DataLogSourceName);
            if (source?.DataLog == null || variable.ParameterName == null)
            {
                return new List<ParameterValueSample>();
            }
            var shift = source.OverlayShift;
            return source.DataLog.GetAllSamples(variable.ParameterName)
                .Where(sample => !sample.IsInvalid)
                .Select(sample => new ParameterValueSample(sample.Time + shift, sample.Value))
                .ToList();
        }

        private string GetValidationMessage()
        {
            if (string.IsNullOrWhiteSpace(_expression))
            {
                return "Enter an expression.";
            }
            foreach (var variable in _parameterVariables)
            {
                if (string.IsNullOrWhiteSpace(variable.Name) || !(char.IsLetter(variable.Name[0]) || variable.Name[0] == '_') || !variable.Name.All(c => char.IsLetterOrDigit(c) || c == '_'))
                {
                    return string.Format("The variable name '{0}' is not valid: use letters, digits and '_', starting with a letter.", variable.Name);
                }
                if (_parameterVariables.Count(other => other.Name == variable.Name) > 1)
                {
                    return string.Format("The variable name '{0}' is used more than once.", variable.Name);
                }
                if (variable.Tau < 0)
                {
                    return string.Format("The time constant of '{0}' cannot be negative.", variable.Name);
                }
                var source = DataLogSources.FirstOrDefault(candidate => candidate.SourceName == variable.DataLogSourceName);
                if (_dataLogSources != null && source == null)
                {
                    return string.Format("The data log source '{0}' of '{1}' is not open.", variable.DataLogSourceName, variable.Name);
                }
                if (source?.DataLog != null && source.DataLog.ParameterValueLogs[variable.ParameterName] == null)
                {
                    return string.Format("{0} of '{1}' is not logged in '{2}'.", variable.ParameterName, variable.Name, source.SourceName);
                }
            }
            try
            {
                var context = new ExpressionContext();
                context.Imports.AddType(typeof(Math));
                foreach (var variable in _parameterVariables)
                {
                    context.Variables.DefineVariable(variable.Name, typeof(double));
                }
                context.CompileDynamic(_expression);
                return string.Empty;
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A time the expression could not be calculated, and why.
    /// </summary>
    public class EvaluationError
    {
        public EvaluationError(DateTime timestamp, string message)
        {
            Timestamp = timestamp;
            Message = message;
        }

        public DateTime Timestamp { get; }

        public string Message { get; }
    }
}
