/*
 * View model for a check box described by a CheckBoxViewDescriptor. It turns the bound parameter's
 * string value into a bool, inverting it when the descriptor's ReverseLogic is set, and writes
 * user changes back as text. It raises a change notification for ValueIsTrue when the value is
 * set, a parameter is assigned or unassigned, or the status changes. It also exposes the
 * identifier's search matches and the help text to show.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    public class CheckBoxViewModel : SingleParameterComponentViewModel
    {
        private readonly CheckBoxViewDescriptor _descriptor;

        public CheckBoxViewModel(CheckBoxViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;

            Initialize();
        }

        public LocalizedString Identifier
        {
            get => _descriptor.Identifier;
        }

        #region Search
        public MatchCollection HighlightedIdentifierText
        {
            get
            {
                // Matches are returned only when the highlighted property is the identifier;
                // otherwise the result is null.
                if (_descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == "Identifier")
                {
                    return _descriptor.HighlightedProperty.MatchingTextValues;
                }
                return null;
            }
        }
        #endregion
        
        public bool ValueIsTrue
        {
            get
            {
                bool valueIsTrue;
                // A failed parse leaves false. For example, null or "1" reads as false, while
                // "True" and "true" read as true. With ReverseLogic on, an unparseable value
                // therefore shows as checked.
                bool.TryParse(ParameterValue, out valueIsTrue);

                if (!_descriptor.ReverseLogic)
                {
                    return valueIsTrue;
                }

                return !valueIsTrue;
            }
            set
            {
                // Example: with ReverseLogic on, checking the box stores and writes "False". The
                // local value is updated first, then written using the current culture, and then
                // listeners are notified.
                bool boolValue = _descriptor.ReverseLogic ? !value : value;
                string valueAsString = boolValue.ToString();
                ParameterValue = valueAsString;
                WriteValue(new TextValue(valueAsString, CultureInfo.CurrentCulture));
                SignalValueChanged();
            }
        }

        public void AddToTrend()
        {
            AddToTrend(Identifier, new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration,
                new NumberFormat(NumberFormat.NumberFormats.Fixed, 1));
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get
            {
                return _descriptor.IdentifierPosition;
            }
        }

        public bool IsRowLayout
        {
            get
            {
                // True when the descriptor sits under a ParameterGroupDescriptor.
                return _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor));
            }
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            SetValue(ValueAsString(parameter));
            SignalValueChanged();
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalValueChanged();
        }

        protected override void ParameterUnassigned()
        {
            SignalValueChanged();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Only writeable parameters with a boolean data type can be bound.
            return parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor && parameter.IsWriteable;
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The help text is chosen each time it is read. It is the parameter's SID description
            // when UseSidDescription is set, and otherwise the descriptor's own text. The
            // null-conditional accesses allow for no bound parameter.
            return new HelpInformationDescriptorViewModel(
                _descriptor.HelpInformation, 
                ServiceProvider, 
                () => _descriptor.HelpInformation.UseSidDescription
                    ? _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                    : _descriptor.HelpInformation.Description);
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // A change of the descriptor's highlight is passed on as a change of
            // HighlightedIdentifierText, so bound views refresh the matches.
            if (e.PropertyName == "HighlightedProperty")
            {
                SignalPropertyChanged(nameof(HighlightedIdentifierText));
            }
        }
        
        private void SignalValueChanged()
        {
            SignalPropertyChanged(nameof(ValueIsTrue));
        }
    }
}
