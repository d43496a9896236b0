/*
 * Exposes a label descriptor to the view as read-only properties that pass its values straight
 * through. It turns the text format into a WrapText flag and the highlighted search match into
 * HighlightedText. When the descriptor reports a property change, the view model raises its own
 * change under a name: HighlightedProperty becomes HighlightedText, TextFormat becomes WrapText,
 * and any other name is passed on as it is. Because of this, the view properties that pass values
 * through must keep the descriptor's property names.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.Localize;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a label: its text with the colour, font, alignment, rotation and trimming the
    /// descriptor gives it; it follows the descriptor as the designer changes it.
    /// </summary>
    public class ToolLabelViewModel : ComponentViewModelBase
    {
        private readonly ToolLabelDescriptor _descriptor;

        public ToolLabelViewModel(ToolLabelDescriptor descriptor, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider)
        {
            _descriptor = descriptor;
        }

        public LocalizedString Text => _descriptor.Text;

        public SerializableColor TextColor => _descriptor.TextColor;

        public SerializableContentAlignment TextAlign => _descriptor.TextAlign;

        public SerializableFont Font => _descriptor.Font;

        public double RotationAngle => _descriptor.RotationAngle;

        public ToolLabelDescriptor.StringTrimming TextTrimming => _descriptor.TextTrimming;

        /// <summary>
        /// Any value other than Wrap, i.e. NoWrap, gives false.
        /// </summary>
        public bool WrapText => _descriptor.TextFormat == ToolLabelDescriptor.StringFormats.Wrap;

        /// <summary>
        /// Matches are returned only when the highlighted search property is the label's Text; any
        /// other highlighted property, or none, gives null, so nothing is highlighted.
        /// </summary>
        public MatchCollection HighlightedText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Text) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // No help view model is made when the label has no help node. The description is read
            // through a lambda, so the view model gets the current value each time.
            return _descriptor.HelpInformation == null
                ? null
                : new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, () => _descriptor.HelpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            // The base class handles the change first, then the mapped name is signalled here.
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(ToolLabelDescriptor.HighlightedProperty):
                    SignalPropertyChanged(nameof(HighlightedText));
                    break;
                case nameof(ToolLabelDescriptor.TextFormat):
                    SignalPropertyChanged(nameof(WrapText));
                    break;
                default:
                    // Every other descriptor property shares its name with a property of this view
                    // model.
                    SignalPropertyChanged(e.PropertyName);
                    break;
            }
        }
    }
}
