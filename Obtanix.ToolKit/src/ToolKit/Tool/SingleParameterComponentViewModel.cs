using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a component bound to one parameter of a device, named by the descriptor's
    /// ParameterName and DeviceName. When the device's parameter document comes, the parameter is
    /// looked up (GetParameter), checked (ParameterIsCompatible) and, through
    /// SecurityLevelChanged, polled: continuously at the descriptor's UpdatePriority when it asks
    /// for UpdateContinuously, else read once. Each value
    /// is shown through SetValue; the status (connected, unvalued, restricted, error) and the
    /// error text follow the parameter. Writes go through WriteValue.
    /// </summary>
    public abstract class SingleParameterComponentViewModel : ParameterDocumentUserViewModel
    {
        private const string WriteFailedMessage = "Value could not be written to the device.";

        private IParameterPollingGroupProvider _pollingGroupProvider;
        private IParameterPollingGroup _pollingGroup;
        private ParameterStatus _status = ParameterStatus.Disconnected;
        private string _error = string.Empty;
        private string _parameterValue;
        private bool _isUserChangingValue;
        private bool _isWriteInProgress;

        protected SingleParameterComponentViewModel(INotifyPropertyChanged descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction = null)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            UserInteraction = userInteraction;
        }

        public ParameterName ParameterName => GetDescriptorProperty<ParameterName>(nameof(ParameterName));

        public virtual bool UpdateContinuously => GetDescriptorProperty<bool>(nameof(UpdateContinuously));

        public virtual Priority UpdatePriority => GetDescriptorProperty(nameof(UpdatePriority), Priority.Normal);

        public virtual bool ReadOnly => GetDescriptorProperty<bool>(nameof(ReadOnly));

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
                OnStatusChanged(value);
            }
        }

        public string Error
        {
            get { return _error; }
            protected set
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
        /// The value as the component shows it; null while there is none.
        /// </summary>
        public string ParameterValue
        {
            get { return _parameterValue; }
            protected set { SetValue(value); }
        }

        /// <summary>
        /// True while a write started here has not finished.
        /// </summary>
        public bool IsWriteInProgress
        {
            get { return _isWriteInProgress; }
            private set
            {
                if (_isWriteInProgress == value)
                {
                    return;
                }
                _isWriteInProgress = value;
                SignalPropertyChanged(nameof(IsWriteInProgress));
            }
        }

        protected IUserInteraction UserInteraction { get; }

        protected IBasicOrArrayParameter Parameter { get; private set; }

        /// <summary>
        /// Set while a value the user entered is being written; the write constraint of the
        /// parameter is shown meanwhile (IWriteConstraintChangeService).
        /// </summary>
        protected bool IsUserChangingValue
        {
            get { return _isUserChangingValue; }
            set
            {
                if (_isUserChangingValue == value)
                {
                    return;
                }
                _isUserChangingValue = value;
                var writeConstraintChangeService = GetService(typeof(IWriteConstraintChangeService)) as IWriteConstraintChangeService;
                if (writeConstraintChangeService != null && Parameter != null)
                {
                    writeConstraintChangeService.WriteConstraintChanged(value ? GetWriteConstraintString(Parameter) : string.Empty);
                }
            }
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
        {
            ReleaseParameter();
            _pollingGroupProvider = pollingGroupProvider;

            IBasicOrArrayParameter parameter = GetParameter(paramDocument);
            if (parameter == null)
            {
                bool isConfigured = ParameterName != null && !ParameterName.Equals(ParameterName.NullParameterName);
                SetInErrorState(isConfigured ? ParameterStatus.MissingParameter : ParameterStatus.NotConfigured);
                return;
            }
            if (!ParameterIsCompatible(parameter))
            {
                SetInErrorState(ParameterStatus.NotCompatible);
                return;
            }

            Parameter = parameter;
            SetUnvaluedState();
            ParameterAssigned(parameter);
            SignalHelpTextChanged();
            // Polling is set up the way a change of security sets it up again.
            SecurityLevelChanged(pollingGroupProvider);
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            bool hadParameter = Parameter != null;
            ReleaseParameter();
            _pollingGroupProvider = null;
            SetValue((string)null);
            SetDisconnectedState();
            if (hadParameter)
            {
                ParameterUnassigned();
                SignalHelpTextChanged();
            }
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            if (Parameter == null)
            {
                return;
            }
            _pollingGroupProvider = pollingGroupProvider;
            RemoveFromPollingGroup();
            SetupParameterPolling();
            SecurityLevelChanged();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose();
            ReleaseParameter();
        }

        /// <summary>
        /// Adds the component to the trend (ITrendService) with the label, units, enumeration and
        /// format it shows its value in.
        /// </summary>
        public void AddToTrend(LocalizedString label, LocalizedString units, LocalizedEnumeration enumeration, NumberFormat numberFormat)
        {
            var trendService = GetService(typeof(ITrendService)) as ITrendService;
            if (trendService == null || Parameter == null)
            {
                return;
            }
            trendService.AddToTrend(new[]
            {
                new TrendServicePlotInfo(new ToolParameterName(DeviceName, ParameterName), Parameter.Descriptor, label, units, enumeration, numberFormat)
            });
        }

        /// <summary>
        /// The parameter the component shows, from the device's document; null when the document
        /// has none of that name.
        /// </summary>
        protected virtual IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            return ParameterName == null ? null : paramDocument.Parameter(ParameterName);
        }

        protected virtual bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return true;
        }

        protected virtual void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected virtual void ParameterUnassigned()
        {
        }

        /// <summary>
        /// Called after the parameter's polling was set up again for new security credentials.
        /// </summary>
        protected virtual void SecurityLevelChanged()
        {
        }

        /// <summary>
        /// Starts reading the value: a read-restricted parameter is not read; otherwise every value
        /// comes through SetValue, polled at UpdatePriority when UpdateContinuously, else read once.
        /// </summary>
        protected virtual void SetupParameterPolling()
        {
            if (Parameter == null)
            {
                return;
            }
            Parameter.ValueUpdated -= ValueUpdated;
            if (Parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                return;
            }
            if (!Parameter.IsValued)
            {
                SetUnvaluedState();
            }

            Parameter.ValueUpdated += ValueUpdated;
            if (UpdateContinuously && _pollingGroupProvider != null)
            {
                _pollingGroup = _pollingGroupProvider.GetParameterPollingGroup(UpdatePriority);
                Parameter.AddToPollingGroup(_pollingGroup, this);
            }
            else
            {
                Parameter.UpdateValue();
            }
        }

        /// <summary>
        /// Polls the parameter anew, at the update options the component has now.
        /// </summary>
        protected void UpdatePollingGroup()
        {
            if (Parameter != null)
            {
                RemoveFromPollingGroup();
                SetupParameterPolling();
            }
        }

        protected virtual void SetValue(IBasicOrArrayParameter parameter)
        {
            SetValue(ValueAsString(parameter));
        }

        protected void SetValue(string value)
        {
            if (_parameterValue == value)
            {
                return;
            }
            _parameterValue = value;
            SignalPropertyChanged(nameof(ParameterValue));
        }

        protected virtual string ValueAsString(IBasicOrArrayParameter parameter)
        {
            if (parameter == null || !parameter.IsValued)
            {
                return null;
            }
            var basicParameter = parameter as IBasicParameter;
            if (basicParameter != null)
            {
                return basicParameter.ValueAsString(null, CultureInfo.CurrentCulture);
            }
            return parameter.TextValue?.AsString();
        }

        protected virtual string GetWriteConstraintString(IBasicOrArrayParameter parameter)
        {
            return parameter.GetWriteConstraintString(null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Writes a value to the parameter; WriteFinished is told the result.
        /// </summary>
        protected void WriteValue(TextValue value)
        {
            if (Parameter == null)
            {
                return;
            }
            WriteValueToParameter(value);
        }

        protected virtual void WriteValueToParameter(TextValue value)
        {
            ((IBasicParameter)Parameter).WriteValue(value, WriteFinished, null);
        }

        /// <summary>
        /// A failed write is reported and the value read again, so the component shows what the
        /// device holds.
        /// </summary>
        protected virtual void WriteFinished(bool succeeded)
        {
            IsUserChangingValue = false;
            if (IsDisposed || succeeded)
            {
                return;
            }
            UserInteraction?.DisplayError(null, WriteFailedMessage);
            Parameter?.UpdateValue();
        }

        protected virtual void OnStatusChanged(ParameterStatus newStatus)
        {
            SignalPropertyChanged(nameof(Status));
            UserInteraction?.RequestUIUpdate();
        }

        /// <summary>
        /// An error the subclass has just set is kept; otherwise the status's own text is shown.
        /// </summary>
        protected void SetInErrorState(ParameterStatus status)
        {
            IsWriteInProgress = false;
            Status = status;
            if (string.IsNullOrEmpty(Error))
            {
                Error = StatusText(status);
            }
            TabStop = false;
        }

        protected void SetConnectedState()
        {
            IsWriteInProgress = false;
            Status = ParameterStatus.Connected;
            Error = string.Empty;
            TabStop = !ReadOnly;
        }

        protected void SetWriteInProgressState()
        {
            IsWriteInProgress = true;
            TabStop = false;
        }

        protected void SetReadRestrictedState()
        {
            SetValue((string)null);
            IsWriteInProgress = false;
            Status = ParameterStatus.ReadRestricted;
            Error = StatusText(ParameterStatus.ReadRestricted);
            TabStop = false;
        }

        protected void SetWriteRestrictedState()
        {
            IsWriteInProgress = false;
            Status = ParameterStatus.WriteRestricted;
            Error = StatusText(ParameterStatus.WriteRestricted);
            TabStop = false;
        }

        protected void SetUnvaluedState()
        {
            IsWriteInProgress = false;
            Status = ParameterStatus.Unvalued;
            Error = string.Empty;
            TabStop = false;
        }

        /// <summary>
        /// A change of the parameter binds the component anew; a change of the update options
        /// polls it anew.
        /// </summary>
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(ParameterName):
                case nameof(DeviceName):
                    if (Registry != null && Registry.IsRegistered(this))
                    {
                        Unregister(Registry);
                        Register(Registry, PollingGroupProvider);
                    }
                    break;
                case nameof(UpdateContinuously):
                case nameof(UpdatePriority):
                    UpdatePollingGroup();
                    break;
                case nameof(ReadOnly):
                    if (Status == ParameterStatus.Connected)
                    {
                        TabStop = !ReadOnly;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles each value of the parameter: the status follows its restrictions, then the value
        /// is shown through SetValue.
        /// </summary>
        protected void ValueUpdated(IUpdateValue updateValue)
        {
            if (IsDisposed || Parameter == null)
            {
                return;
            }
            if (Parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                return;
            }
            if (!ReadOnly && Parameter.IsWriteRestricted)
            {
                SetWriteRestrictedState();
            }
            else if (!IsWriteInProgress)
            {
                SetConnectedState();
            }
            SetValue(Parameter);
        }

        /// <summary>The text ParameterStatusTextImageMap gives the status; empty for a status it has none for.</summary>
        private static string StatusText(ParameterStatus status)
        {
            try
            {
                return ParameterStatusTextImageMap.GetText(status);
            }
            catch (KeyNotFoundException)
            {
                return string.Empty;
            }
        }

        private void SignalHelpTextChanged()
        {
            HelpInformationDescriptorViewModel?.HelpTextChanged();
        }

        private void RemoveFromPollingGroup()
        {
            if (Parameter == null)
            {
                return;
            }
            Parameter.ValueUpdated -= ValueUpdated;
            if (_pollingGroup != null)
            {
                Parameter.RemoveFromPollingGroup(_pollingGroup, this);
                _pollingGroup = null;
            }
        }

        private void ReleaseParameter()
        {
            RemoveFromPollingGroup();
            Parameter = null;
        }

        private void SetDisconnectedState()
        {
            IsWriteInProgress = false;
            Status = ParameterStatus.Disconnected;
            Error = string.Empty;
            TabStop = false;
        }
    }
}
