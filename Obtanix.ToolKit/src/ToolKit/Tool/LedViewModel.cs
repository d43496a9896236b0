/*
 * Turns a boolean parameter into LED colors for a bound view. The parameter's text value is parsed
 * as a boolean and inverted if the descriptor's ReverseLogic is set. The result picks the true
 * color, the false color, or a disconnected color when no boolean can be read, each also offered
 * as a light and a dark variant. Assigning, unassigning, setting a value, a status change, or a
 * descriptor change to the colors or logic raises change notices for all three color properties.
 * The identifier highlight is exposed only when the descriptor's highlighted property targets
 * Identifier.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Tool
{
    public class LedViewModel : SingleParameterComponentViewModel
    {
        readonly LedViewDescriptor _descriptor;
        /// <summary>
        /// Shown whenever the parameter value cannot be parsed as a boolean, such as before a
        /// parameter is assigned.
        /// </summary>
        readonly SerializableColor _disconnectedColor;

        public LedViewModel(LedViewDescriptor descriptor, SerializableColor disconnectedColor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction) : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            _disconnectedColor = disconnectedColor;

            // Both fields are assigned before Initialize runs, so members of this class reached
            // from it find them set.
            Initialize();
        }

        public LocalizedString Identifier => _descriptor.Identifier;

        public MatchCollection HighlightedIdentifierText
        {
            get
            {
                // Yields null when nothing is highlighted, which the null-conditional covers, or
                // when another property is highlighted.
                if (_descriptor.HighlightedProperty?.PropertyName == nameof(Identifier))
                    return _descriptor.HighlightedProperty.MatchingTextValues;

                return null;
            }
        }

        private bool? ValueIsTrue
        {
            get
            {
                // bool.TryParse accepts "true" or "false" in any letter case and fails on null or
                // other text, which maps to the disconnected state.
                if (!bool.TryParse(ParameterValue, out bool value))
                    return null;

                // For example, "True" with ReverseLogic set yields false and selects FalseColor.
                return _descriptor.ReverseLogic ? !value : value;
            }
        }

        public SerializableColor LedColor
        {
            get
            {
                // ValueIsTrue re-parses ParameterValue on every read, so the color always follows
                // the current text.
                if (ValueIsTrue == null)
                    return _disconnectedColor;

                if (!ValueIsTrue.Value)
                    return _descriptor.FalseColor;

                return _descriptor.TrueColor;
            }
        }

        public SerializableColor LightLedColor
        {
            get
            {
                if (ValueIsTrue == null)
                    return _disconnectedColor.LightVariant;

                if (!ValueIsTrue.Value)
                    return _descriptor.FalseColor.LightVariant;

                return _descriptor.TrueColor.LightVariant;
            }
        }

        public SerializableColor DarkLedColor
        {
            get
            {
                if (ValueIsTrue == null)
                    return _disconnectedColor.DarkVariant;

                if (!ValueIsTrue.Value)
                    return _descriptor.FalseColor.DarkVariant;

                return _descriptor.TrueColor.DarkVariant;
            }
        }

        public IdentifierPosition IdentifierPosition => _descriptor.IdentifierPosition;
        /// <summary>
        /// Treated as a row layout when the descriptor sits under a parameter group descriptor.
        /// </summary>
        public bool IsRowLayout => _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor));

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // The colors derive from the stored value text, so they are re-signaled right after it
            // is set.
            SetValue(ValueAsString(parameter));
            SignalValueChanged();
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter) => SignalValueChanged();

        protected override void ParameterUnassigned() => SignalValueChanged();

        /// <summary>
        /// Only boolean-typed parameters are accepted, matching the parsing in ValueIsTrue.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter) => parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor;

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel() => new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, () =>
        {
            // Uses the help information's own description unless it is set to derive one from the
            // parameter's description, which may be null when no parameter is assigned.
            if (!_descriptor.HelpInformation.UseSidDescription)
                return _descriptor.HelpInformation.Description;
            return _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description);
        });

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // Color, false color and logic changes all alter the chosen color, so all three
            // variants are re-signaled, while a highlight change only affects the identifier text.
            switch (e.PropertyName)
            {
                case nameof(_descriptor.TrueColor):
                case nameof(_descriptor.FalseColor):
                case nameof(_descriptor.ReverseLogic):
                    SignalPropertyChanged(nameof(LedColor));
                    SignalPropertyChanged(nameof(DarkLedColor));
                    SignalPropertyChanged(nameof(LightLedColor));
                    break;
                case nameof(_descriptor.HighlightedProperty):
                    SignalPropertyChanged(nameof(HighlightedIdentifierText));
                    break;
            }
        }

        /// <summary>
        /// Adds the LED to a trend under its identifier, with an empty second string, no
        /// enumeration, and a fixed number format with one decimal place.
        /// </summary>
        public void AddToTrend() => AddToTrend(Identifier, new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration, new NumberFormat(NumberFormat.NumberFormats.Fixed, 1));

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            // The colors are re-signaled after the base class has handled the new status.
            SignalValueChanged();
        }

        /// <summary>
        /// All three color properties share one source value, so they are always notified together.
        /// </summary>
        void SignalValueChanged()
        {
            SignalPropertyChanged(nameof(LedColor));
            SignalPropertyChanged(nameof(DarkLedColor));
            SignalPropertyChanged(nameof(LightLedColor));
        }
    }
}
