using System;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Editor of a numeric parameter: the text typed is checked against the parameter's write
    /// constraint before it is written; the spin buttons step the value by a percentage of the
    /// parameter's writable range, slowly or fast, as the descriptor allows.
    /// </summary>
    public class NumericEditorViewModel : SingleParameterComponentViewModel
    {
        private readonly INumericEditorDescriptor _descriptor;
        private readonly Action _valueCommitted;

        /// <param name="valueCommitted">Called after a value was handed to the device; may be null.</param>
        public NumericEditorViewModel(INumericEditorDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction, Action valueCommitted)
            : base((System.ComponentModel.INotifyPropertyChanged)descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            _valueCommitted = valueCommitted;
            Initialize();
        }

        public bool AllowSlowIncrement => _descriptor.AllowSlowIncrement;

        public bool AllowFastIncrement => _descriptor.AllowFastIncrement;

        /// <summary>
        /// Whether the text could still become a valid value as more is typed (a sign, a decimal
        /// separator or digits).
        /// </summary>
        public bool IsPartialValueValid(string text, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(text) || Parameter == null)
            {
                return true;
            }
            var numberFormat = culture?.NumberFormat ?? NumberFormatInfo.CurrentInfo;
            if (text == numberFormat.NegativeSign || text == numberFormat.PositiveSign || text == numberFormat.NumberDecimalSeparator
                || text == numberFormat.NegativeSign + numberFormat.NumberDecimalSeparator)
            {
                return true;
            }
            // An exponent just begun ("1e", "1e-") is completed later.
            foreach (var exponentStart in new[] { "e", "e" + numberFormat.NegativeSign, "e" + numberFormat.PositiveSign })
            {
                if (text.Length > exponentStart.Length && text.EndsWith(exponentStart, StringComparison.OrdinalIgnoreCase))
                {
                    text = text.Substring(0, text.Length - exponentStart.Length);
                    break;
                }
            }
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out _);
        }

        /// <summary>
        /// Checks a value typed by the user; Error then tells why a value is refused.
        /// </summary>
        public bool CanCommitValue(object value)
        {
            if (Parameter == null)
            {
                return false;
            }
            var textValue = new TextValue(value?.ToString(), CultureInfo.CurrentCulture);
            if (!textValue.IsNumeric || !((IBasicParameter)Parameter).IsValidValue(textValue))
            {
                Error = string.Format("\"{0}\" is not a valid value.\n\n", value) + GetWriteConstraintString(Parameter);
                return false;
            }
            Error = string.Empty;
            return true;
        }

        public void CommitValue(object value)
        {
            try
            {
                var textValue = new TextValue(value?.ToString(), CultureInfo.CurrentCulture);
                IsUserChangingValue = true;
                WriteValue(textValue);
                _valueCommitted?.Invoke();
            }
            catch (Exception exception)
            {
                UserInteraction?.InformUser("Edit failed", exception.Message);
                WriteFinished(false);
            }
        }

        public void IncrementSlow() => Step(_descriptor.SlowIncrementPercentage);

        public void DecrementSlow() => Step(-(double)_descriptor.SlowIncrementPercentage);

        public void IncrementFast() => Step(_descriptor.FastIncrementPercentage);

        public void DecrementFast() => Step(-(double)_descriptor.FastIncrementPercentage);

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            if (parameter == null || !parameter.IsValued)
            {
                return null;
            }
            return ((IBasicParameter)parameter).ValueAsString(_descriptor.NumberFormat.ToString(), CultureInfo.CurrentCulture);
        }

        protected override string GetWriteConstraintString(IBasicOrArrayParameter parameter) =>
            parameter.GetWriteConstraintString(_descriptor.NumberFormat.ToString(), CultureInfo.CurrentCulture);

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter) =>
            parameter.Descriptor.DataTypeDescriptor is INumericDescriptor;

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalPropertyChanged(nameof(ParameterValue));
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(nameof(ParameterValue));
        }

        /// <summary>
        /// Moves the value by the percentage of the writable range, held within the range.
        /// </summary>
        private void Step(double percentage)
        {
            var basicParameter = Parameter as IBasicParameter;
            var constraint = basicParameter?.WriteConstraint;
            if (basicParameter == null || !basicParameter.IsValued || constraint?.Minimum == null || constraint.Maximum == null
                || !basicParameter.TextValue.IsNumeric || ReadOnly)
            {
                return;
            }
            double minimum = constraint.Minimum.AsDouble();
            double maximum = constraint.Maximum.AsDouble();
            double value = basicParameter.TextValue.AsDouble() + (maximum - minimum) * percentage / 100.0;
            value = Math.Max(minimum, Math.Min(maximum, value));
            if (basicParameter.Descriptor.DataTypeDescriptor is IntegerDescriptor)
            {
                value = Math.Round(value);
            }
            IsUserChangingValue = true;
            WriteValue(new TextValue(value));
        }
    }
}
