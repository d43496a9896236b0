/*
 * Presents a writable boolean parameter as a toggle button, picking text, colors and image from
 * the descriptor's True/False settings. ValueIsTrue parses the parameter's string value and
 * applies ReverseLogic, and every state-dependent display property derives from it. A parameter
 * status with a mapping entry overrides the text and image with an error or not-authorized
 * display. The user's setter and changes to the parameter's value, assignment or status all go
 * through SignalValueChanged, which refreshes every value-dependent property; descriptor edits
 * refresh only the affected property.
 */
namespace Obtanix.ToolKit.Tool.WpfToggleButton
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq.Expressions;
    using Obtanix.DataAccess;
    using Obtanix.Localize;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.ColorRepresentations;
    using Obtanix.ToolKit.Fonts;
    using Obtanix.ToolKit.ImageRepresentations;

    public class ToggleButtonViewModel : SingleParameterComponentViewModel
    {
        /// <summary>
        /// Statuses without an entry leave statusText null in ButtonText, so the True/False text is
        /// shown instead.
        /// </summary>
        private static readonly Dictionary<ParameterStatus, string> ParamStatusButtonTextMapping = new Dictionary<ParameterStatus, string>
        {
            {ParameterStatus.Missing, "Error"},
            {ParameterStatus.NoAuthorization, "Not Authorized"},
            {ParameterStatus.BufferError, "Error"},
            {ParameterStatus.CommunicationError, "Error"},
        };

        /// <summary>
        /// Images are taken from the shared ComponentImageList once, when the class is first used;
        /// three statuses share the first image.
        /// </summary>
        private static readonly Dictionary<ParameterStatus, Image> ParamStatusButtonImageMapping = new Dictionary<ParameterStatus, Image>
        {
            {ParameterStatus.Missing, ComponentImageList.Singleton.Images[0]},
            {ParameterStatus.NoAuthorization, ComponentImageList.Singleton.Images[1]},
            {ParameterStatus.BufferError, ComponentImageList.Singleton.Images[0]},
            {ParameterStatus.CommunicationError, ComponentImageList.Singleton.Images[0]},
        };

        private readonly ToggleButtonDescriptor _descriptor;

        public ToggleButtonViewModel(ToggleButtonDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            Initialize();
        }

        public bool ValueIsTrue
        {
            get
            {
                // Null or empty reads as false; any other text must parse as "True" or "False" in
                // any casing, or bool.Parse throws.
                bool value = !string.IsNullOrEmpty(ParameterValue) && bool.Parse(ParameterValue);
                // With ReverseLogic a stored "False" reads as true.
                return _descriptor.ReverseLogic ? !value : value;
            }
            set
            {
                // Inverts back, so a read after a write returns what was set: setting true with
                // ReverseLogic stores "False".
                bool actualValue = _descriptor.ReverseLogic ? !value : value;
                // bool.ToString yields "True" or "False" whatever the culture, which the getter's
                // bool.Parse accepts.
                string valueString = actualValue.ToString();
                ParameterValue = valueString;
                WriteValue(new TextValue(valueString, CultureInfo.CurrentCulture));
                SignalValueChanged();
            }
        }

        public LocalizedString ButtonText
        {
            get
            {
                string statusText;
                // A status text takes precedence over the value-based text.
                ParamStatusButtonTextMapping.TryGetValue(Status, out statusText);
                if (!string.IsNullOrEmpty(statusText))
                {
                    return new LocalizedString(statusText);
                }

                if (!ValueIsTrue)
                {
                    return _descriptor.FalseText;
                }

                return _descriptor.TrueText;
            }
        }

        public SerializableColor TextColor
        {
            get
            {
                if (!ValueIsTrue)
                {
                    return _descriptor.FalseTextColor;
                }

                return _descriptor.TrueTextColor;
            }
        }

        public SerializableColor ButtonColor
        {
            get
            {
                if (!ValueIsTrue)
                {
                    return _descriptor.FalseButtonColor;
                }

                return _descriptor.TrueButtonColor;
            }
        }

        public SerializableFontSize FontSize
        {
            get
            {
                return _descriptor.FontSize;
            }
        }

        public SerializableImage Image => this.GetImage();

        public SerializableImage GreyscaleImage
        {
            get
            {
                // Image builds a new SerializableImage on each access, so this getter calls
                // GetImage twice.
                if (Image == null)
                {
                    return null;
                }

                return Image.AsGreyscale;
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter => _descriptor.CompatibleDescriptorFilter;

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // Stores the parameter's value as a string, then refreshes all properties derived from
            // it.
            this.SetValue(this.ValueAsString(parameter));
            this.SignalValueChanged();
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            this.SignalValueChanged();
        }

        protected override void ParameterUnassigned()
        {
            this.SignalValueChanged();
        }

        /// <summary>
        /// Always writable.
        /// </summary>
        public override bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Only writable boolean parameters are accepted, matching the bool.Parse reads and the
            // boolean writes above.
            return parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor && parameter.IsWriteable;
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // Names are compared as literal strings, so a renamed descriptor property would no
            // longer raise its notification here.
            switch (e.PropertyName)
            {
                case "TrueText":
                case "FalseText":
                    SignalPropertyChanged(() => this.ButtonText);
                    break;
                case "TrueTextColor":
                case "FalseTextColor":
                    SignalPropertyChanged(() => this.TextColor);
                    break;
                case "TrueButtonColor":
                case "FalseButtonColor":
                    SignalPropertyChanged(() => ButtonColor);
                    break;
                case "TrueImage":
                case "FalseImage":
                    SignalPropertyChanged(() => Image);
                    // GreyscaleImage is derived from Image, so both must be raised.
                    SignalPropertyChanged(() => GreyscaleImage);
                    break;
            }
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            // A status change can switch ButtonText and Image between the status display and the
            // value display, so every derived property is refreshed.
            SignalValueChanged();
        }

        private SerializableImage GetImage()
        {
            Image image = null;
            // A mapped status image wins over the descriptor's True/False images.
            ParamStatusButtonImageMapping.TryGetValue(Status, out image);
            if (image != null)
            {
                return new SerializableImage(image);
            }

            image = ValueIsTrue ? _descriptor.TrueImage : _descriptor.FalseImage;

            // An unset descriptor image gives null, which GreyscaleImage passes on.
            if (image == null)
            {
                return null;
            }

            return new SerializableImage(image);
        }

        private void SignalValueChanged()
        {
            // Raised for ValueIsTrue and for each display property derived from it or from Status.
            SignalPropertyChanged(() => ValueIsTrue);
            SignalPropertyChanged(() => ButtonText);
            SignalPropertyChanged(() => TextColor);
            SignalPropertyChanged(() => ButtonColor);
            SignalPropertyChanged(() => Image);
            SignalPropertyChanged(() => GreyscaleImage);
        }
    }
}
