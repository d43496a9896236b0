/*
 * Shows one numeric parameter on a tool screen. It reads the identifier, units, layout and search
 * highlights from its NumericViewDescriptor, and formats the parameter's value through
 * ValueAsString. A separate NumericEditorViewModel, built on the same descriptor and services,
 * handles editing and is disposed together with this one. Descriptor changes arrive in
 * DescriptorPropertyChanged, which either forwards them as this view model's own property changes
 * or recomputes the shown value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.NumericView;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a numeric view: the identifier, the parameter's value in the descriptor's
    /// number format (or the enumeration's name for it), the units and the status. An editable view
    /// edits the value through its NumericEditorViewModel, which writes to the parameter.
    /// </summary>
    public class NumericViewViewModel : SingleParameterComponentViewModel
    {
        private readonly NumericViewDescriptor _descriptor;

        public NumericViewViewModel(NumericViewDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            // The editor shares the descriptor and services but gets no commit callback. It runs
            // its own Initialize and is disposed in Dispose.
            NumericEditorViewModel = new NumericEditorViewModel(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction, null);
            Initialize();
        }

        public NumericEditorViewModel NumericEditorViewModel { get; }

        public LocalizedString Identifier => _descriptor.Identifier;

        public LocalizedString Units => _descriptor.Units;

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition => _descriptor.IdentifierPosition;

        /// <summary>
        /// The width, in pixels, of the value part of the view.
        /// </summary>
        public int ValueWidth => (int)_descriptor.ValueWidth;

        public bool IsRowLayout => _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor));

        /// <summary>
        /// Matches apply only when the highlighted property is the identifier; otherwise null means
        /// nothing to highlight.
        /// </summary>
        public MatchCollection HighlightedIdentifierText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Identifier) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        public MatchCollection HighlightedUnitsText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Units) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        public void AddToTrend()
        {
            AddToTrend(Identifier, Units, _descriptor.Enumeration, _descriptor.NumberFormat);
        }

        public override void Dispose()
        {
            // The editor is disposed before the base.
            NumericEditorViewModel.Dispose();
            base.Dispose();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return parameter.Descriptor.DataTypeDescriptor is INumericDescriptor;
        }

        /// <summary>
        /// The value in the number format; a value the enumeration names is shown by its name.
        /// </summary>
        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            var basicParameter = parameter as IBasicParameter;
            if (basicParameter == null || !basicParameter.IsValued)
            {
                return null;
            }
            var enumeration = _descriptor.Enumeration;
            // A name replaces the number only when an enumeration is set and it names the value's
            // text. For example, with an enumeration naming 0 as Off, a value of 0 shows Off,
            // while 5 falls through to the number format.
            if (enumeration != null && !Equals(enumeration, LocalizedEnumeration.NullLocalizedEnumeration))
            {
                string text = basicParameter.TextValue?.AsString();
                var displayValue = enumeration.GetDisplayValue(text);
                if (displayValue is LocalizedEnumeration.Element)
                {
                    return displayValue.ToString();
                }
            }
            return basicParameter.ValueAsString(_descriptor.NumberFormat.ToString(), CultureInfo.CurrentCulture);
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalPropertyChanged(nameof(ParameterValue));
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(nameof(ParameterValue));
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The description is read through a lambda, so each call reflects the current help
            // settings and the currently assigned parameter.
            return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider,
                () => _descriptor.HelpInformation.UseSidDescription
                    ? _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                    : _descriptor.HelpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            // The base handling runs first. The cases below add this view model's own updates, and
            // other names get no extra handling here.
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(NumericViewDescriptor.Identifier):
                case nameof(NumericViewDescriptor.Units):
                case nameof(NumericViewDescriptor.ValueWidth):
                case nameof(NumericViewDescriptor.IdentifierPosition):
                    SignalPropertyChanged(e.PropertyName);
                    break;
                // A new format or enumeration changes how the same value reads, so the shown text
                // is recomputed from the current Parameter.
                case nameof(NumericViewDescriptor.NumberFormat):
                case nameof(NumericViewDescriptor.Enumeration):
                    SetValue(ValueAsString(Parameter));
                    break;
                // One highlight change can move matches between identifier and units, so both are
                // signalled.
                case nameof(NumericViewDescriptor.HighlightedProperty):
                    SignalPropertyChanged(nameof(HighlightedIdentifierText));
                    SignalPropertyChanged(nameof(HighlightedUnitsText));
                    break;
            }
        }
    }
}
