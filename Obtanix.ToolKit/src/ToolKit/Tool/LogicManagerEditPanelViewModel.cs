using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View-Model for Logic Manager control.
    /// </summary>
    public class LogicManagerEditPanelViewModel : LogicManagerViewModelBase, INotifyDataErrorInfo
    {
        private readonly string _label;
        private string _invalidDelayOn;
        private string _invalidDelayOff;
        private bool _forceReadOnly = false;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private readonly Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

        /// <summary>
        /// Create a new view model based on the bases descriptor, specifying the text-label to be applied to the control (for instance Relay-1, Relay-2).
        /// </summary>
        /// <param name="label">The label to apply.</param>
        /// <param name="descriptor">The descriptor that defines this view-model.</param>
        /// <param name="registry">Parameter registry.</param>
        /// <param name="pollingGroupProvider">Injected polling group provider.</param>
        /// <param name="userInteraction">User interaction.</param>
        /// <param name="serviceProvider">Service provider.</param>
        public LogicManagerEditPanelViewModel(string label, LogicManagerControlDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _label = label;
            UnaryElements = (LogicManagerValue.UnaryOperator[])Enum.GetValues(typeof(LogicManagerValue.UnaryOperator));
            BinaryElements = (LogicManagerValue.BinaryOperator[])Enum.GetValues(typeof(LogicManagerValue.BinaryOperator));
        }

        /// <summary>
        /// The text-label assigned to this view-model. For instance Relay-1, Relay-2.
        /// </summary>
        public string Label
        {
            get
            {
                return string.IsNullOrEmpty(_label) ? Parameter.Name.DisplayName : _label;
            }
        }

        /// <summary>
        /// The underlying edited value of the parameter being changed.
        /// </summary>
        public LogicManagerValue EditedValue { get; private set; }

        /// <summary>
        /// Restores the edited values to undo changes typed in by end-user.
        /// </summary>
        public void UndoValueEdit()
        {
            EditedValue = new LogicManagerValue((LogicManagerValue)Parameter.Value);
            _invalidDelayOn = null;
            _invalidDelayOff = null;
            AssignError(nameof(DelayOnValue), false);
            AssignError(nameof(DelayOffValue), false);
            SignalValueChanged();
            ValidateValue();
        }

        /// <summary>
        /// The selected option of the first input combo box.
        /// </summary>
        public object Input1Value
        {
            get
            {
                if (Status == ParameterStatus.NotAuthorized)
                {
                    return NotAuthorizedText;
                }
                if ((Status == ParameterStatus.Unavailable) || (Status == ParameterStatus.Invalid))
                {
                    return ErrorText;
                }
                if (EditedValue?.InputSelector1 != null)
                {
                    return InputEnumerations[0].GetDisplayValue(EditedValue.InputSelector1.Name);
                }
                return null;
            }
            set
            {
                EditedValue.InputSelector1 = InputEnumerations[0].NonLocalizedElement(value);
                ValidateValue();
                SignalValueChanged();
            }
        }

        /// <summary>
        /// The selected option of the second input combo box.
        /// </summary>
        public object Input2Value
        {
            get
            {
                if (Status == ParameterStatus.NotAuthorized)
                {
                    return NotAuthorizedText;
                }
                if ((Status == ParameterStatus.Unavailable) || (Status == ParameterStatus.Invalid))
                {
                    return ErrorText;
                }
                if (EditedValue?.InputSelector2 != null)
                {
                    return InputEnumerations[1].GetDisplayValue(EditedValue.InputSelector2.Name);
                }
                return null;
            }
            set
            {
                EditedValue.InputSelector2 = InputEnumerations[1].NonLocalizedElement(value);
                ValidateValue();
                SignalValueChanged();
            }
        }

        /// <summary>
        /// The selected option of the third input combo box.
        /// </summary>
        public object Input3Value
        {
            get
            {
                if (Status == ParameterStatus.NotAuthorized)
                {
                    return NotAuthorizedText;
                }
                if ((Status == ParameterStatus.Unavailable) || (Status == ParameterStatus.Invalid))
                {
                    return ErrorText;
                }
                if (EditedValue?.InputSelector3 != null)
                {
                    return InputEnumerations[2].GetDisplayValue(EditedValue.InputSelector3.Name);
                }
                return null;
            }
            set
            {
                EditedValue.InputSelector3 = InputEnumerations[2].NonLocalizedElement(value);
                ValidateValue();
                SignalValueChanged();
            }
        }

        /// <summary>
        /// Whether the first input is enabled. This is false if the unary 1 value is NONE or ALWAYS.
        /// </summary>
        public bool IsInput1Enabled
        {
            get
            {
                return (Unary1Value.HasValue)
                    && (Unary1Value != LogicManagerValue.UnaryOperator.None)
                    && (Unary1Value != LogicManagerValue.UnaryOperator.Always)
                    && WriteSecurityEnabled;
            }
        }

        /// <summary>
        /// Whether the second input is enabled. This is false if the unary 2 value is NONE or ALWAYS.
        /// </summary>
        public bool IsInput2Enabled
        {
            get
            {
                return (Unary2Value.HasValue)
                    && (Unary2Value != LogicManagerValue.UnaryOperator.None)
                    && (Unary2Value != LogicManagerValue.UnaryOperator.Always)
                    && WriteSecurityEnabled;
            }
        }

        /// <summary>
        /// Whether the third input is enabled. This is false if the unary 3 value is NONE or ALWAYS.
        /// </summary>
        public bool IsInput3Enabled
        {
            get
            {
                return (Unary3Value.HasValue)
                    && (Unary3Value != LogicManagerValue.UnaryOperator.None)
                    && (Unary3Value != LogicManagerValue.UnaryOperator.Always)
                    && WriteSecurityEnabled;
            }
        }

        #region NOT COMPARABLE PROPERTIES
        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsInput1Highlighted { get; private set; }

        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsInput2Highlighted { get; private set; }

        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsInput3Highlighted { get; private set; }
        #endregion

        /// <summary>
        /// Forces the control read-only as a result of admin settings.
        /// </summary>
        public bool ForceReadOnly
        {
            get
            {
                return _forceReadOnly;
            }
            set
            {
                _forceReadOnly = value;
                SignalPropertyChanged("ForceReadOnly");
            }
        }

        /// <summary>
        /// Whether the control is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _forceReadOnly || (Status != ParameterStatus.WriteAuthorized);
            }
        }

        /// <summary>
        /// The elements displayed within the first input.
        /// </summary>
        public LocalizedEnumeration.Element[] Input1Elements
        {
            get
            {
                return InputEnumerations[0].Elements;
            }
        }

        /// <summary>
        /// The elements displayed within the second input.
        /// </summary>
        public LocalizedEnumeration.Element[] Input2Elements
        {
            get
            {
                return InputEnumerations[1].Elements;
            }
        }

        /// <summary>
        /// The elements displayed within the third input.
        /// </summary>
        public LocalizedEnumeration.Element[] Input3Elements
        {
            get
            {
                return InputEnumerations[2].Elements;
            }
        }

        /// <summary>
        /// The selected option of the unary 1 combo box.
        /// </summary>
        public LogicManagerValue.UnaryOperator? Unary1Value
        {
            get
            {
                return EditedValue?.UnaryOperator1;
            }
            set
            {
                EditedValue.UnaryOperator1 = (LogicManagerValue.UnaryOperator)value;
                SignalPropertyChanged("IsInput1Enabled");
                ValidateValue();
                SignalValueChanged();
            }
        }

        /// <summary>
        /// The selected option of the unary 2 combo box.
        /// </summary>
        public LogicManagerValue.UnaryOperator? Unary2Value
        {
            get
            {
                return EditedValue?.UnaryOperator2;
            }
            set
            {
                EditedValue.UnaryOperator2 = (LogicManagerValue.UnaryOperator)value;
                SignalPropertyChanged("IsInput2Enabled");
                ValidateValue();
                SignalPropertyChanged("EditedValue");
            }
        }

        /// <summary>
        /// The selected option of the unary 3 combo box.
        /// </summary>
        public LogicManagerValue.UnaryOperator? Unary3Value
        {
            get
            {
                return EditedValue?.UnaryOperator3;
            }
            set
            {
                EditedValue.UnaryOperator3 = (LogicManagerValue.UnaryOperator)value;
                SignalPropertyChanged("IsInput3Enabled");
                ValidateValue();
                SignalPropertyChanged("EditedValue");
            }
        }

        #region NOT COMPARABLE PROPERTIES
        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsUnary1Highlighted { get; private set; }

        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsUnary2Highlighted { get; private set; }

        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsUnary3Highlighted { get; private set; }

        // array of unary options used to populate the combo box
        public LogicManagerValue.UnaryOperator[] UnaryElements { get; }
        #endregion

        /// <summary>
        /// The selected option of the binary 1 combo box.
        /// </summary>
        public LogicManagerValue.BinaryOperator? Binary1Value
        {
            get
            {
                return EditedValue?.BinaryOperator1;
            }
            set
            {
                EditedValue.BinaryOperator1 = (LogicManagerValue.BinaryOperator)value;
                ValidateValue();
                SignalValueChanged();
            }
        }

        /// <summary>
        /// The selected option of the binary 2 combo box.
        /// </summary>
        public LogicManagerValue.BinaryOperator? Binary2Value
        {
            get
            {
                return EditedValue?.BinaryOperator2;
            }
            set
            {
                EditedValue.BinaryOperator2 = (LogicManagerValue.BinaryOperator)value;
                ValidateValue();
                SignalValueChanged();
            }
        }

        #region NOT COMPARABLE PROPERTIES
        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsBinary1Highlighted { get; private set; }

        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsBinary2Highlighted { get; private set; }

        /// <summary>
        /// Collection of options to display within the Binary combo boxes.
        /// </summary>
        public LogicManagerValue.BinaryOperator[] BinaryElements { get; }

        /// <summary>
        /// The units to use with the installed delay values.
        /// </summary>
        public string DelayUnits
        {
            get
            {
                return Parameter?.Descriptor.DelayUnits;
            }
        }
        #endregion

        /// <summary>
        /// The delay on value including "no delay" where applicable. Note that this supports invalid values.
        /// </summary>
        public override string DelayOnValue
        {
            get
            {
                if (Status == ParameterStatus.NotAuthorized)
                {
                    return NotAuthorizedText;
                }
                if ((Status == ParameterStatus.Unavailable) || (Status == ParameterStatus.Invalid))
                {
                    return ErrorText;
                }

                // if value is invalid then display it until the proper delay is installed
                if (string.IsNullOrEmpty(_invalidDelayOn))
                {
                    return EditedValue?.DelayOnAsString("F2", CultureInfo.CurrentCulture);
                }

                return _invalidDelayOn;
            }
            set
            {
                // if value is invalid then display an error
                if (!Parameter.IsValidDelay(value, CultureInfo.CurrentCulture))
                {
                    _invalidDelayOn = value;
                    if (!_validationErrors.ContainsKey(nameof(DelayOnValue)))
                    {
                        _validationErrors.Add(nameof(DelayOnValue), new[] { value + " is invalid" });
                    }
                }
                else // otherwise clear out any previous errors
                {
                    _invalidDelayOn = null;
                    _validationErrors.Remove(nameof(DelayOnValue));

                    EditedValue.SetDelayOn(value, CultureInfo.CurrentCulture);
                }

                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(DelayOnValue)));
                SignalValueChanged();
            }
        }

        /// <summary>
        /// The delay off value including "no delay" where applicable. Note that this supports invalid values.
        /// </summary>
        public override string DelayOffValue
        {
            get
            {
                if (Status == ParameterStatus.NotAuthorized)
                {
                    return NotAuthorizedText;
                }
                if ((Status == ParameterStatus.Unavailable) || (Status == ParameterStatus.Invalid))
                {
                    return ErrorText;
                }

                // if value is invalid then display it until the proper delay is installed
                if (string.IsNullOrEmpty(_invalidDelayOff))
                {
                    return EditedValue?.DelayOffAsString("F2", CultureInfo.CurrentCulture);
                }

                return _invalidDelayOff;
            }
            set
            {
                // if value is invalid then display an error
                if (!Parameter.IsValidDelay(value, CultureInfo.CurrentCulture))
                {
                    _invalidDelayOff = value;
                    if (!_validationErrors.ContainsKey(nameof(DelayOffValue)))
                    {
                        _validationErrors.Add(nameof(DelayOffValue), new[] { value + " is invalid" });
                    }
                }
                else // otherwise clear out any previous errors
                {
                    _invalidDelayOff = null;
                    _validationErrors.Remove(nameof(DelayOffValue));

                    EditedValue.SetDelayOff(value, CultureInfo.CurrentCulture);
                }

                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(DelayOffValue)));
                SignalValueChanged();
            }
        }

        #region NOT COMPARABLE PROPERTIES
        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsDelayOnHighlighted { get; private set; }

        /// <summary>
        /// Whether the parameter value has changed since last communication.
        /// </summary>
        public bool IsDelayOffHighlighted { get; private set; }

        /// <summary>
        /// Whether the view model has any validation errors, such as improper data entry.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _validationErrors.Count > 0;
            }
        }

        /// <summary>
        /// Handles parameters becoming unavailable.
        /// </summary>
        /// <param name="pollingGroup">The group of dependent parameters.</param>
        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroup)
        {
            EditedValue = null;
            base.ParametersUnavailable(pollingGroup);
        }

        /// <summary>
        /// Handles changes to security-level.
        /// </summary>
        /// <param name="pollingGroupProvider">Group of dependent parameters, any of which impact the security level.</param>
        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            base.SecurityLevelChanged(pollingGroupProvider);

            // ensure the input enabled states update since they are affected by SecurityLevel
            SynchronizeEditedValue();
        }

        /// <summary>
        /// Validates whether the user input is valid in order to highlight the fields in green/red.
        /// </summary>
        /// <param name="newValue">The value to validate.</param>
        /// <returns>True if the sub-value is semantically valid, false otherwise.</returns>
        public bool IsPartialDelayValueValid(string newValue)
        {
            return Parameter.IsValidPartialDelay(newValue, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Whether the value is valid and changed compared to baseline so we can enable the write command.
        /// </summary>
        /// <returns>True if the value has changed, false otherwise.</returns>
        public bool CanWriteValue()
        {
            if ((HasErrors == false) && (EditedValue != null))
            {
                if ((Parameter?.Value != null) && LogicManagerValue.IsValid(EditedValue, Parameter.Descriptor)
                    && Parameter.IsValued)
                {
                    return !Parameter.Value.Equals(EditedValue);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns any errors as part of a collection.
        /// </summary>
        /// <param name="propertyName">Desired property to check errors against.</param>
        /// <returns>Collection of errors.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && _validationErrors.ContainsKey(propertyName))
            {
                return _validationErrors[propertyName];
            }

            return null;
        }

        /// <summary>
        /// Highlights changes since last communication, specific to Logic Manager fields not handled by the base.
        /// </summary>
        /// <param name="other">Other value to compare against.</param>
        public void HighlightDifferences(ILogicManagerParameter other)
        {
            LogicManagerValue myValue = EditedValue;
            LogicManagerValue otherValue = (LogicManagerValue)other.Value;
            if (myValue == null)
            {
                return;
            }

            IsDelayOnHighlighted = !(myValue.DelayOn == otherValue.DelayOn);
            IsDelayOffHighlighted = !(myValue.DelayOff == otherValue.DelayOff);
            IsInput1Highlighted = !Equals(myValue.InputSelector1, otherValue.InputSelector1);
            IsInput2Highlighted = !Equals(myValue.InputSelector2, otherValue.InputSelector2);
            IsInput3Highlighted = !Equals(myValue.InputSelector3, otherValue.InputSelector3);
            IsUnary1Highlighted = !(myValue.UnaryOperator1 == otherValue.UnaryOperator1);
            IsUnary2Highlighted = !(myValue.UnaryOperator2 == otherValue.UnaryOperator2);
            IsUnary3Highlighted = !(myValue.UnaryOperator3 == otherValue.UnaryOperator3);
            IsBinary1Highlighted = !(myValue.BinaryOperator1 == otherValue.BinaryOperator1);
            IsBinary2Highlighted = !(myValue.BinaryOperator2 == otherValue.BinaryOperator2);
        }

        /// <summary>
        /// Re-syncs the edited value with the current parameter. This is typically used when clearing the dirty status of the control.
        /// </summary>
        public void SynchronizeEditedValue()
        {
            EditedValue = Parameter?.Value == null ? null : new LogicManagerValue(Parameter.Value as LogicManagerValue);
            SignalValueChanged();
        }
        #endregion

        /// <summary>
        /// Whether inbound messages should immediately impact the view-model. This is disabled when edits are pending.
        /// </summary>
        /// <returns>True if inbound update messages should be ignored, false otherwise.</returns>
        protected override bool IgnoreValueUpdates
        {
            get
            {
                return EditedValue != null;
            }
        }

        /// <summary>
        /// Consumes a parameter update message.
        /// </summary>
        /// <param name="parameter">Value that was updated.</param>
        protected override void ValueUpdated(IUpdateValue parameter)
        {
            base.ValueUpdated(parameter);
            if (!IgnoreValueUpdates)
            {
                SynchronizeEditedValue();
            }
        }

        private void ValidateValue()
        {
            AssignError(nameof(Unary1Value), !Enum.IsDefined(typeof(LogicManagerValue.UnaryOperator), EditedValue.UnaryOperator1));
            AssignError(nameof(Unary2Value), !Enum.IsDefined(typeof(LogicManagerValue.UnaryOperator), EditedValue.UnaryOperator2));
            AssignError(nameof(Unary3Value), !Enum.IsDefined(typeof(LogicManagerValue.UnaryOperator), EditedValue.UnaryOperator3));
            AssignError(nameof(Binary1Value), !Enum.IsDefined(typeof(LogicManagerValue.BinaryOperator), EditedValue.BinaryOperator1));
            AssignError(nameof(Binary2Value), !Enum.IsDefined(typeof(LogicManagerValue.BinaryOperator), EditedValue.BinaryOperator2));

            AssignError(nameof(Input1Value), (EditedValue.UnaryOperator1 != LogicManagerValue.UnaryOperator.None)
                                          && (EditedValue.UnaryOperator1 != LogicManagerValue.UnaryOperator.Always)
                                          && !Parameter.Descriptor.InputEnumerations[0].IsDefined(EditedValue.InputSelector1));

            AssignError(nameof(Input2Value), (EditedValue.UnaryOperator2 != LogicManagerValue.UnaryOperator.None)
                                          && (EditedValue.UnaryOperator2 != LogicManagerValue.UnaryOperator.Always)
                                          && !Parameter.Descriptor.InputEnumerations[1].IsDefined(EditedValue.InputSelector2));

            AssignError(nameof(Input3Value), (EditedValue.UnaryOperator3 != LogicManagerValue.UnaryOperator.None)
                                          && (EditedValue.UnaryOperator3 != LogicManagerValue.UnaryOperator.Always)
                                          && !Parameter.Descriptor.InputEnumerations[2].IsDefined(EditedValue.InputSelector3));
        }

        private void AssignError(string propertyName, bool hasError)
        {
            if (hasError == false)
            {
                if (_validationErrors.ContainsKey(propertyName))
                {
                    _validationErrors.Remove(propertyName);
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                }
            }
            else if (_validationErrors.ContainsKey(propertyName) == false)
            {
                _validationErrors.Add(propertyName, new[] { "Must be assigned" });
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        private bool WriteSecurityEnabled
        {
            get
            {
                return (Status == ParameterStatus.WriteAuthorized);
            }
        }

        /// <summary>
        /// Updates property values within the UI.
        /// </summary>
        protected override void SignalValueChanged()
        {
            base.SignalValueChanged();
            SignalPropertyChanged("EditedValue");
            SignalPropertyChanged("Input1Value");
            SignalPropertyChanged("IsInput1Enabled");
            SignalPropertyChanged("Input2Value");
            SignalPropertyChanged("IsInput2Enabled");
            SignalPropertyChanged("Input3Value");
            SignalPropertyChanged("IsInput3Enabled");
            SignalPropertyChanged("Unary1Value");
            SignalPropertyChanged("Unary2Value");
            SignalPropertyChanged("Unary3Value");
            SignalPropertyChanged("Binary1Value");
            SignalPropertyChanged("Binary2Value");
            SignalPropertyChanged("DelayOnValue");
            SignalPropertyChanged("DelayOffValue");
            SignalPropertyChanged("IsReadOnly");
            SignalPropertyChanged("Input1Elements");
            SignalPropertyChanged("Input2Elements");
            SignalPropertyChanged("Input3Elements");
        }

        public override void Dispose()
        {
            ErrorsChanged = null;
            base.Dispose();
        }
    }
}
