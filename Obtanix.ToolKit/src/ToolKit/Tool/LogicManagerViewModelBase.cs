/*
 * Presents one logic-manager parameter as display strings: a logic value and two delay values,
 * plus labels and units taken from a descriptor. ParametersAvailable looks the parameter up in a
 * parameter document, merges its input enumerations and may replace the delay labels and units
 * with the parameter's own text. It then calls SecurityLevelChanged, which picks a polling group
 * and subscribes to ValueUpdated through SetupParameterPolling. Value updates and write results
 * drive the Set…State methods, which set Status, Error and TabStop together and raise change
 * notifications for the value strings. Descriptor edits re-register, re-poll or relabel, and
 * ParametersUnavailable unsubscribes and returns to the unvalued state.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    public class LogicManagerViewModelBase : ParameterDocumentUserViewModel, IDisposable
    {
        /// <summary>
        /// Standard fixed-point format with two decimals, used with the current culture, so a delay
        /// of 2.5 shows as "2.50", or "2,50" where the culture uses a decimal comma.
        /// </summary>
        private const string DelayNumberFormat = "F2";

        /// <summary>
        /// Shown in place of every value string when reading is restricted.
        /// </summary>
        protected const string NotAuthorizedText = "Not Authorized";
        /// <summary>
        /// Shown in place of every value string when the SID is missing or mismatched.
        /// </summary>
        protected const string ErrorText = "Error";

        /// <summary>
        /// May be null; every use is guarded, so a view-model without interaction support still
        /// works.
        /// </summary>
        private readonly IUserInteraction _userInteraction;

        public LogicManagerViewModelBase(
            #region constructor parameters
            LogicManagerControlDescriptor descriptor, // parameters relevant to Logic Manager display
            ParameterDocumentUserRegistry registry, // necessary to do dynamic registration with a parameter documnet provider
            Obtanix.DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, // necessary to do dynamic registration with a polling group provider
            IServiceProvider serviceProvider, // provides services like status message
            IUserInteraction userInteraction) // interface for button press interaction
            #endregion
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            // Labels and enumerations start from the descriptor so the control has text before any
            // parameter document is available.
            LogicManagerControlDescriptor = descriptor;
            InputEnumerations = LogicManagerControlDescriptor.InputEnumerations;

            DelayOnIdentifier = LogicManagerControlDescriptor.DelayOnText.ToString();
            DelayOffIdentifier = LogicManagerControlDescriptor.DelayOffText.ToString();
            DelayOnUnits = LogicManagerControlDescriptor.DelayOnUnits.ToString();
            DelayOffUnits = LogicManagerControlDescriptor.DelayOffUnits.ToString();
            _userInteraction = userInteraction;

            // Runs only after the descriptor, labels and interaction interface are set.
            Initialize();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public ParameterStatus Status
        {
            get { return _parameterStatus; }
            // Every status change notifies bindings and also asks the UI for a refresh.
            private set
            {
                _parameterStatus = value;
                SignalPropertyChanged("Status");
                if (_userInteraction != null)
                    _userInteraction.RequestUIUpdate();
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                SignalPropertyChanged("Error");
            }
        }

        public string Title
        {
            get { return LogicManagerControlDescriptor.Title.ToString(); }
        }

        public bool ShowRightSeparator
        {
            get { return LogicManagerControlDescriptor.ShowRightSeparator; }
        }

        public string DelayOnIdentifier
        {
            get { return _delayOnIdentifier; }
            private set
            {
                _delayOnIdentifier = value;
                SignalPropertyChanged("DelayOnIdentifier");
            }
        }

        public string DelayOffIdentifier
        {
            get { return _delayOffIdentifier; }
            private set
            {
                _delayOffIdentifier = value;
                SignalPropertyChanged("DelayOffIdentifier");
            }
        }

        public string DelayOnUnits
        {
            get { return _delayOnUnits; }
            private set
            {
                _delayOnUnits = value;
                SignalPropertyChanged("DelayOnUnits");
            }
        }

        public string DelayOffUnits
        {
            get { return _delayOffUnits; }
            private set
            {
                _delayOffUnits = value;
                SignalPropertyChanged("DelayOffUnits");
            }
        }

        public string LogicValue
        {
            get
            {
                // The order of checks decides precedence: read restriction wins over SID errors,
                // and both win over a missing value, so only a valued, readable parameter is
                // formatted.
                if (Status == ParameterStatus.ReadRestricted)
                    return NotAuthorizedText;
                if (Status == ParameterStatus.SidMismatch || Status == ParameterStatus.SidMissing)
                    return ErrorText;
                if (Parameter == null || !Parameter.IsValued || Status == ParameterStatus.MissingValue)
                    return String.Empty;

                // Formats the value using the current three-entry InputEnumerations, which
                // SetupEnumerations rebuilds when a parameter arrives.
                LogicManagerValue lmValue = Value;
                return lmValue.ToString(InputEnumerations);
            }
        }
        /// <summary>
        /// The setter does nothing here; it is virtual so a derived class can accept edits. The
        /// getter uses the same guards as LogicValue.
        /// </summary>
        public virtual string DelayOnValue
        {
            get
            {
                if (Status == ParameterStatus.ReadRestricted)
                    return NotAuthorizedText;
                if (Status == ParameterStatus.SidMismatch || Status == ParameterStatus.SidMissing)
                    return ErrorText;
                if (Parameter == null || !Parameter.IsValued || Status == ParameterStatus.MissingValue)
                    return String.Empty;

                // With DelayNumberFormat, a delay-on of 0.5 becomes "0.50" in a period-decimal
                // culture.
                return Value.DelayOnAsString(DelayNumberFormat, CultureInfo.CurrentCulture);
            }
            set { }
        }
        public virtual string DelayOffValue
        {
            get
            {
                if (Status == ParameterStatus.ReadRestricted)
                    return NotAuthorizedText;
                if (Status == ParameterStatus.SidMismatch || Status == ParameterStatus.SidMissing)
                    return ErrorText;
                if (Parameter == null || !Parameter.IsValued || Status == ParameterStatus.MissingValue)
                    return String.Empty;

                return Value.DelayOffAsString(DelayNumberFormat, CultureInfo.CurrentCulture);
            }
            set { }
        }

        /// <summary>
        /// Reads Parameter.Value with an "as" cast; callers check Parameter and IsValued first.
        /// </summary>
        private LogicManagerValue Value
        {
            get { return Parameter.Value as LogicManagerValue; }
        }

        /// <summary>
        /// A derived class returns true to make ValueUpdated ignore incoming values.
        /// </summary>
        protected virtual bool IgnoreValueUpdates
        {
            get { return false; }
        }

        public LogicManagerControlDescriptor LogicManagerControlDescriptor { get; }
        /// <summary>
        /// Each highlight property is non-null only while the descriptor's highlighted property has
        /// the matching name.
        /// </summary>
        public MatchCollection HighlightedTitleText => GetHighlightText(nameof(Title));
        public MatchCollection HighlightedDelayOffIdentifierText => GetHighlightText(nameof(LogicManagerControlDescriptor.DelayOffText));
        public MatchCollection HighlightedDelayOnIdentifierText => GetHighlightText(nameof(LogicManagerControlDescriptor.DelayOnText));
        public MatchCollection HighlightedDelayOffUnitsText => GetHighlightText(nameof(LogicManagerControlDescriptor.DelayOffUnits));
        public MatchCollection HighlightedDelayOnUnitsText => GetHighlightText(nameof(LogicManagerControlDescriptor.DelayOnUnits));
        protected ILogicManagerParameter Parameter { get; private set; }
        protected LocalizedEnumeration[] InputEnumerations { get; private set; }

        /// <summary>
        /// Returns the descriptor's matches when its highlighted property name equals propertyName,
        /// otherwise null; a null HighlightedProperty also gives null.
        /// </summary>
        private MatchCollection GetHighlightText(string propertyName)
        {
            if (LogicManagerControlDescriptor.HighlightedProperty?.PropertyName == propertyName)
                return LogicManagerControlDescriptor.HighlightedProperty.MatchingTextValues;
            return null;
        }

        /// <summary>
        /// Without a parameter, restores the descriptor's enumerations. With one, builds exactly
        /// three entries from the parameter descriptor's enumerations, each combined with the
        /// current entry at the same index when one exists, so both arrays need at least three
        /// entries.
        /// </summary>
        private void SetupEnumerations()
        {
            if (Parameter == null)
                InputEnumerations = LogicManagerControlDescriptor.InputEnumerations;
            else
            {
                var inputEnumerations = new LocalizedEnumeration[3];
                for (var i = 0; i < 3; i++)
                    inputEnumerations[i] = InputEnumerations == null ?
                        LocalizedEnumeration.Get(Parameter.Descriptor.InputEnumerations[i]) :
                        LocalizedEnumeration.Get(InputEnumerations[i], Parameter.Descriptor.InputEnumerations[i]);
                InputEnumerations = inputEnumerations;
            }
            // LogicValue depends on the enumerations, so it is refreshed after every rebuild.
            SignalPropertyChanged("LogicValue");
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
        {
            // A failed lookup leaves Parameter null, and the next check handles that case.
            Parameter = paramDocument.GetLogicManagerParameter(LogicManagerControlDescriptor.ParameterName);
            // Help text is refreshed before the null check so a SID description follows the new
            // parameter, or its absence.
            HelpInformationDescriptorViewModel?.HelpTextChanged();

            if (Parameter == null || Parameter.IsHidden)
            {
                // A missing or hidden parameter stops here, so no polling or subscription is set
                // up.
                SetInErrorState(ParameterStatus.SidMissing);
                return;
            }

            SetupEnumerations();

            // The parameter's text replaces a label only when it is non-empty and differs from the
            // descriptor's default text.
            if (!String.IsNullOrEmpty(Parameter.Descriptor.DelayOnText) && Parameter.Descriptor.DelayOnText != LogicManagerControlDescriptor.DelayOnText.DefaultText)
                DelayOnIdentifier = Parameter.Descriptor.DelayOnText;

            if (!String.IsNullOrEmpty(Parameter.Descriptor.DelayOffText) && Parameter.Descriptor.DelayOffText != LogicManagerControlDescriptor.DelayOffText.DefaultText)
                DelayOffIdentifier = Parameter.Descriptor.DelayOffText;

            // The parameter has one DelayUnits value; it is applied to on-units and off-units
            // separately, each compared with its own default.
            if (!String.IsNullOrEmpty(Parameter.Descriptor.DelayUnits) && Parameter.Descriptor.DelayUnits != LogicManagerControlDescriptor.DelayOnUnits.DefaultText)
                DelayOnUnits = Parameter.Descriptor.DelayUnits;

            if (!String.IsNullOrEmpty(Parameter.Descriptor.DelayUnits) && Parameter.Descriptor.DelayUnits != LogicManagerControlDescriptor.DelayOffUnits.DefaultText)
                DelayOffUnits = Parameter.Descriptor.DelayUnits;

            // Polling is set up last, after the parameter, enumerations and labels are in place.
            SecurityLevelChanged(pollingGroupProvider);
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            // Unsubscribes and leaves the polling group before dropping the reference, so no later
            // update reaches this view-model.
            if (Parameter != null)
            {
                Parameter.ValueUpdated -= ValueUpdated;
                Parameter.RemoveFromPollingGroup(_pollingGroup, this);
                Parameter = null;
            }

            SetUnvaluedState();

            // Restores descriptor enumerations, matching SetupEnumerations' behavior when no
            // parameter is present.
            InputEnumerations = LogicManagerControlDescriptor.InputEnumerations;

            // Signals explicitly because SetUnvaluedState returns early when the status is already
            // Unvalued.
            SignalValueChanged();
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            if (Parameter == null)
                return;

            // The polling group depends on the descriptor's UpdatePriority; it is stored in
            // _pollingGroup, which SetupParameterPolling uses.
            _pollingGroup = pollingGroupProvider.GetParameterPollingGroup(LogicManagerControlDescriptor.UpdatePriority);
            SetupParameterPolling();

            SignalValueChanged();
            _userInteraction?.RequestUIUpdate();
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            return new HelpInformationDescriptorViewModel(
                LogicManagerControlDescriptor.HelpInformation,
                ServiceProvider,
                GetHelpText);
        }

        /// <summary>
        /// Passes a null description when no parameter is bound.
        /// </summary>
        private LocalizedString GetHelpText()
        {
            return LogicManagerControlDescriptor.HelpInformation.UseSidDescription
                ? LogicManagerControlDescriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                : LogicManagerControlDescriptor.HelpInformation.Description;
        }

        protected virtual void ValueUpdated(IUpdateValue parameter)
        {
            // Updates are ignored while the parameter is being written, so the displayed value is
            // not overwritten mid-write.
            if (Parameter == null || Parameter.IsWriting || IgnoreValueUpdates)
                return;

            // A read-restricted but valued parameter changes no state here; only the value strings
            // are re-signaled.
            if (!Parameter.IsValued)
                SetInErrorState(ParameterStatus.MissingValue);
            else if (!Parameter.IsReadRestricted)
            {
                if (Parameter.IsWriteRestricted)
                    SetWriteRestrictedState();
                else
                    SetConnectedState();
                // Reads Parameter.Value as a LogicManagerValue; a FormatException marks the value
                // missing and replaces the connected or write-restricted state just set.
                try
                {
                    LogicManagerValue param = (LogicManagerValue)Parameter.Value;
                }
                catch (FormatException)
                {
                    SetInErrorState(ParameterStatus.MissingValue);
                }

            }

            SignalValueChanged();
        }

        protected virtual void WriteFinished(bool succeeded)
        {
            // After a failed write, re-runs ValueUpdated so status and shown values follow the
            // parameter's current value.
            if (!succeeded)
                ValueUpdated(Parameter);

            _userInteraction?.RequestUIUpdate();
        }

        /// <summary>
        /// Set…State methods keep Status, Error and TabStop consistent; TabStop is true only in the
        /// connected state.
        /// </summary>
        private void SetReadRestrictedState()
        {
            Status = ParameterStatus.ReadRestricted;
            Error = ParameterStatusTextImageMap.GetText(Status);
            TabStop = false;

            SignalValueChanged();
        }

        protected void SetInErrorState(ParameterStatus status)
        {
            Status = status;
            Error = ParameterStatusTextImageMap.GetText(Status);
            TabStop = false;

            SignalValueChanged();
        }

        private void SetUnvaluedState()
        {
            // Returns early when already unvalued, so repeated calls raise no notifications.
            if (Status == ParameterStatus.Unvalued)
                return;

            Status = ParameterStatus.Unvalued;

            Error = String.Empty;
            TabStop = false;

            SignalValueChanged();
        }

        protected void SetConnectedState()
        {
            // Returns early when already connected, so frequent value updates do not re-signal the
            // status.
            if (Status == ParameterStatus.Connected)
                return;

            Status = ParameterStatus.Connected;
            Error = String.Empty;
            TabStop = true;

            SignalValueChanged();
        }

        protected void SetWriteRestrictedState()
        {
            Status = ParameterStatus.WriteRestricted;
            Error = ParameterStatusTextImageMap.GetText(Status);
            TabStop = false;

            SignalValueChanged();
        }


        /// <summary>
        /// Handles descriptor edits; one edit may pass through several of the following blocks.
        /// </summary>
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // Continuous-update and priority changes rebuild polling. Parameter-name changes
            // always re-register, and device-name changes re-register only when the status is not
            // Unvalued.
            if (e.PropertyName == nameof(LogicManagerControlDescriptor.UpdateContinuously))
                SetupParameterPolling();
            else if (e.PropertyName == nameof(LogicManagerControlDescriptor.UpdatePriority))
                UpdatePollingGroup();
            else if (e.PropertyName == nameof(LogicManagerControlDescriptor.ParameterName) ||
                     (e.PropertyName == nameof(LogicManagerControlDescriptor.DeviceName) && Status != ParameterStatus.Unvalued))
            {
                Unregister(Registry);
                Register(Registry, PollingGroupProvider);
            }

            // Label and enumeration edits apply directly only with no parameter bound, because a
            // bound parameter may supply its own text.
            if (Parameter == null)
            {
                if (e.PropertyName == nameof(LogicManagerControlDescriptor.InputEnumerations))
                    SetupEnumerations();
                else if (e.PropertyName == nameof(LogicManagerControlDescriptor.DelayOnText))
                    DelayOnIdentifier = LogicManagerControlDescriptor.DelayOnText.ToString();
                else if (e.PropertyName == nameof(LogicManagerControlDescriptor.DelayOffText))
                    DelayOffIdentifier = LogicManagerControlDescriptor.DelayOffText.ToString();
                else if (e.PropertyName == nameof(LogicManagerControlDescriptor.DelayOnUnits))
                    DelayOnUnits = LogicManagerControlDescriptor.DelayOnUnits.ToString();
                else if (e.PropertyName == nameof(LogicManagerControlDescriptor.DelayOffUnits))
                    DelayOffUnits = LogicManagerControlDescriptor.DelayOffUnits.ToString();
            }

            // Any highlight change notifies all five highlight properties, since which one matches
            // depends on the new property name.
            if (e.PropertyName == nameof(LogicManagerControlDescriptor.HighlightedProperty))
            {
                SignalPropertyChanged(nameof(HighlightedTitleText));
                SignalPropertyChanged(nameof(HighlightedDelayOffIdentifierText));
                SignalPropertyChanged(nameof(HighlightedDelayOffUnitsText));
                SignalPropertyChanged(nameof(HighlightedDelayOnIdentifierText));
                SignalPropertyChanged(nameof(HighlightedDelayOnUnitsText));
            }
        }

        /// <summary>
        /// Moves the subscription to the group for the new priority. The handler is removed first
        /// so it is attached at most once. Unlike SetupParameterPolling, it neither changes status
        /// nor requests a one-time value read.
        /// </summary>
        private void UpdatePollingGroup()
        {
            if (Parameter == null)
                return;

            Parameter.ValueUpdated -= ValueUpdated;
            Parameter.RemoveFromPollingGroup(_pollingGroup, this);

            // PollingGroupProvider is a delegate invoked here to get the current provider.
            IParameterPollingGroupProvider provider = PollingGroupProvider();
            _pollingGroup = provider.GetParameterPollingGroup(LogicManagerControlDescriptor.UpdatePriority);

            if (!Parameter.IsReadRestricted)
            {
                Parameter.ValueUpdated += ValueUpdated;
                if (LogicManagerControlDescriptor.UpdateContinuously)
                    Parameter.AddToPollingGroup(_pollingGroup, this);
            }
        }

        /// <summary>
        /// Resets the subscription and group membership, then subscribes again only if reading is
        /// allowed.
        /// </summary>
        private void SetupParameterPolling()
        {
            if (Parameter == null)
                return;

            // Removing before adding keeps exactly one ValueUpdated handler and one group
            // membership across repeated calls.
            Parameter.ValueUpdated -= ValueUpdated;
            Parameter.RemoveFromPollingGroup(_pollingGroup, this);

            if (Parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                return;
            }

            Parameter.ValueUpdated += ValueUpdated;
            // Continuous updates use the polling group; otherwise one UpdateValue call fetches a
            // single value.
            if (LogicManagerControlDescriptor.UpdateContinuously)
                Parameter.AddToPollingGroup(_pollingGroup, this);
            else
                Parameter.UpdateValue();

            // Write restriction is checked after subscribing, because a write-restricted parameter
            // can still be read and displayed.
            if (Parameter.IsWriteRestricted)
                SetWriteRestrictedState();
        }

        /// <summary>
        /// Raises the three value-string notifications together; derived classes can add more.
        /// </summary>
        protected virtual void SignalValueChanged()
        {
            SignalPropertyChanged("LogicValue");
            SignalPropertyChanged("DelayOnValue");
            SignalPropertyChanged("DelayOffValue");
        }

        /// <summary>
        /// Starts as Unvalued, so the first SetUnvaluedState call does nothing.
        /// </summary>
        private ParameterStatus _parameterStatus = ParameterStatus.Unvalued;

        private string _error;

        // parameters necessary for polling
        private IParameterPollingGroup _pollingGroup;

        private string _delayOnIdentifier;
        private string _delayOffIdentifier;
        private string _delayOnUnits;
        private string _delayOffUnits;
    }
}
