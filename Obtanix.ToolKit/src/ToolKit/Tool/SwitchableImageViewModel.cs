using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a switchable image: shows the animation the descriptor maps the parameter's
    /// value to (else its else animation), with the parameter's status.
    /// </summary>
    public class SwitchableImageViewModel : SingleParameterComponentViewModel
    {
        private readonly SwitchableImageDescriptor _descriptor;

        public SwitchableImageViewModel(SwitchableImageDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            Initialize();
        }

        /// <summary>
        /// The animation for the value; while there is no value, the else animation.
        /// </summary>
        public Animation Animation => _descriptor.GetAnimation(ParameterValue);

        public bool StretchToFit => _descriptor.StretchToFit;

        public double RotationAngle => _descriptor.RotationAngle;

        public FlipOrientation Flip => _descriptor.Flip;

        /// <summary>
        /// The image is read only: it never writes, so every parameter type can drive it.
        /// </summary>
        public override bool ReadOnly => true;

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);
            SignalPropertyChanged(nameof(Animation));
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(nameof(Animation));
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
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
                case nameof(SwitchableImageDescriptor.AnimationMappings):
                case nameof(SwitchableImageDescriptor.ElseAnimation):
                    SignalPropertyChanged(nameof(Animation));
                    break;
                case nameof(SwitchableImageDescriptor.StretchToFit):
                case nameof(SwitchableImageDescriptor.RotationAngle):
                case nameof(SwitchableImageDescriptor.Flip):
                    SignalPropertyChanged(e.PropertyName);
                    break;
            }
        }
    }
}
