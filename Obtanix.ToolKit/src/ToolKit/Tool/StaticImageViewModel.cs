/*
 * Presents a static image descriptor to the view, reading animation, stretch, flip and rotation
 * straight from the descriptor on each access, so the view model keeps no copy of them.
 */
namespace Obtanix.ToolKit.Tool
{
	using System;
	using Obtanix.ToolKit.ImageRepresentations;

	public class StaticImageViewModel : ComponentViewModelBase
	{
		readonly StaticImageDescriptor _descriptor;

		public StaticImageViewModel(StaticImageDescriptor descriptor, IServiceProvider serviceProvider) : base(descriptor, serviceProvider)
		{
			_descriptor = descriptor;
		}

		public Animation Animation
		{
			get
			{
				return _descriptor.Animation;
			}
		}

		public bool StretchToFit
		{
			get
			{
				return _descriptor.StretchToFit;
			}
		}

		public FlipOrientation Flip
		{
			get
			{
				return _descriptor.Flip;
			}
		}

		public double RotationAngle
		{
			get
			{
				return _descriptor.RotationAngle;
			}
			// Writes through to the descriptor; no property-change notification is raised here.
			set
			{
				_descriptor.RotationAngle = value;
			}
		}

		protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
		{
			// The delegate reads the description when it is called, not when the view model is
			// created.
			return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, delegate () { return _descriptor.HelpInformation.Description; });
		}
	}
}
