/*
 * Presents an enumeration view's descriptor to the screen: identifier, units and layout come from
 * the descriptor, and the value is shown as the enumeration's name for the current parameter
 * value. It subscribes to the descriptor's current enumeration and re-subscribes when the
 * descriptor replaces it. Every change to the value, the parameter or the enumeration ends in
 * SignalValueChanged, which refreshes DisplayValue and SelectedElement together. Choosing an
 * element turns it into a writable value and writes it to the parameter. Dispose must run to
 * remove the subscription.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    /// <summary>
    /// View model of an enumeration view: the parameter's value shown by the enumeration's
    /// (localized) name, and, when editable, the names to choose from; choosing one writes the
    /// value it stands for to the parameter.
    /// </summary>
    public class EnumerationViewViewModel : SingleParameterComponentViewModel
    {
        private readonly EnumerationViewDescriptor _descriptor;
        /// <summary>
        /// The instance subscribed to, kept apart from the descriptor's so the handler can be
        /// removed from this same object once the descriptor holds another.
        /// </summary>
        private LocalizedEnumeration _enumeration;

        public EnumerationViewViewModel(EnumerationViewDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            _enumeration = descriptor.Enumeration;
            // Subscribed before Initialize; Dispose removes this handler.
            _enumeration.Changed += EnumerationChanged;
            Initialize();
        }

        public LocalizedString Identifier => _descriptor.Identifier;

        public LocalizedString Units => _descriptor.Units;

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition => _descriptor.IdentifierPosition;

        /// <summary>
        /// True when the descriptor sits inside a parameter group, whose rows lay the control out
        /// differently.
        /// </summary>
        public bool IsRowLayout => _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor));

        /// <summary>
        /// The tool's layout version; -1 when the services hold no ILayoutVersionProvider.
        /// </summary>
        public int LayoutVersion => GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;

        /// <summary>
        /// The matches are returned only when the highlighted property is the identifier, otherwise
        /// null; HighlightedUnitsText works the same way for the units.
        /// </summary>
        public MatchCollection HighlightedIdentifierText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Identifier) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        public MatchCollection HighlightedUnitsText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Units) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        /// <summary>
        /// The names the value can be set to.
        /// </summary>
        public LocalizedEnumeration.Element[] Elements => _descriptor.Enumeration.Elements;

        /// <summary>
        /// The name of the value, as shown.
        /// </summary>
        public string DisplayValue => ParameterValue == null ? null : _descriptor.Enumeration.GetDisplayString(ParameterValue);

        /// <summary>
        /// The element of the value; setting another writes its value to the parameter.
        /// </summary>
        public LocalizedEnumeration.Element SelectedElement
        {
            // A display value that is not an Element gives null, as does a missing value.
            get { return ParameterValue == null ? null : _descriptor.Enumeration.GetDisplayValue(ParameterValue) as LocalizedEnumeration.Element; }
            set
            {
                // Nothing is written when there is no element, when the view is read-only, or when
                // the choice equals the current element.
                if (value == null || ReadOnly || Equals(value, SelectedElement))
                {
                    return;
                }
                // An element with no writable value is ignored.
                TextValue writableValue = _descriptor.Enumeration.GetWritableValue(value);
                if (writableValue == null)
                {
                    return;
                }
                // Marked as a user change before the write starts.
                IsUserChangingValue = true;
                WriteValue(writableValue);
            }
        }

        public void AddToTrend()
        {
            // Trends the value with no decimals, since the values are whole numbers.
            AddToTrend(Identifier, Units, _descriptor.Enumeration, new NumberFormat(NumberFormat.NumberFormats.Fixed, 0));
        }

        public override void Dispose()
        {
            _enumeration.Changed -= EnumerationChanged;
            base.Dispose();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // The same data types that the descriptor's CompatibleDescriptorFilter accepts.
            return parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor || parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor;
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // Once the base has stored the new value, the name and the selection are re-read from
            // it.
            base.SetValue(parameter);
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

        /// <summary>
        /// A failed write shows the device's value again in the box.
        /// </summary>
        protected override void WriteFinished(bool succeeded)
        {
            base.WriteFinished(succeeded);
            SignalValueChanged();
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The lambda runs on demand, so it uses the parameter assigned at that time, which may
            // be null.
            return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider,
                () => _descriptor.HelpInformation.UseSidDescription
                    ? _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                    : _descriptor.HelpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(EnumerationViewDescriptor.Identifier):
                case nameof(EnumerationViewDescriptor.Units):
                case nameof(EnumerationViewDescriptor.IdentifierPosition):
                    // These view model properties share their names with the descriptor's, so the
                    // notice is forwarded unchanged.
                    SignalPropertyChanged(e.PropertyName);
                    break;
                case nameof(EnumerationViewDescriptor.Enumeration):
                    // The old handler is removed before the field is replaced; the other order
                    // would leave it attached to the old enumeration.
                    _enumeration.Changed -= EnumerationChanged;
                    _enumeration = _descriptor.Enumeration;
                    _enumeration.Changed += EnumerationChanged;
                    SignalPropertyChanged(nameof(Elements));
                    SignalValueChanged();
                    break;
                case nameof(EnumerationViewDescriptor.HighlightedProperty):
                    // Both highlight properties read the same highlighted property, so both are
                    // refreshed.
                    SignalPropertyChanged(nameof(HighlightedIdentifierText));
                    SignalPropertyChanged(nameof(HighlightedUnitsText));
                    break;
            }
        }

        /// <summary>
        /// Handles changes inside the same enumeration object, for example its texts, when the
        /// descriptor does not replace it.
        /// </summary>
        private void EnumerationChanged(LocalizedEnumeration enumeration)
        {
            SignalPropertyChanged(nameof(Elements));
            SignalValueChanged();
        }

        private void SignalValueChanged()
        {
            // Both values derive from ParameterValue through the enumeration, so they are always
            // signalled together.
            SignalPropertyChanged(nameof(DisplayValue));
            SignalPropertyChanged(nameof(SelectedElement));
        }
    }
}
