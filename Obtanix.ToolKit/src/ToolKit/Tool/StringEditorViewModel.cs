/*
 * Lets the user edit a string-typed parameter. Callers check input with CanCommitValue, then
 * commit it with CommitValue. CanCommitValue validates user-typed text and sets Error. CommitValue
 * converts the text with the current culture, shows it and writes it to the parameter. Parameter
 * assignment, unassignment, status changes and value refreshes each raise a ParameterValue change
 * notification.
 */
namespace Obtanix.ToolKit.Tool
{
	using System;
	using System.Globalization;
	using Obtanix.DataAccess;
	using Obtanix.Localize;
	using Obtanix.Sid;
	using Obtanix.Sid.Descriptors;

	public class StringEditorViewModel : SingleParameterComponentViewModel
	{
		private readonly IStringEditorDescriptor _descriptor;

		public StringEditorViewModel(IStringEditorDescriptor descriptor,
			ParameterDocumentUserRegistry registry,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
			IServiceProvider serviceProvider,
			IUserInteraction userInteraction)
			: base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
		{
			_descriptor = descriptor;

			// Runs only after _descriptor is set.
			Initialize();
		}

		public int MaxCharacterCount => _descriptor.MaxCharacterCount;

		public bool AutoSizeValue => _descriptor.AutoSizeValue;

		protected override string GetWriteConstraintString(IBasicOrArrayParameter parameter) =>
			parameter.GetWriteConstraintString(null, null);

		public bool CanCommitValue(object value)
		{
			// Values that do not come from a user edit are accepted without checks.
			if (!IsUserChangingValue)
				return true;

			// Parsed with the current culture, as in CommitValue, so accepted text converts the
			// same way when it is committed.
			bool valueOk = ((IBasicParameter)Parameter).IsValidValue(new TextValue(value.ToString(), CultureInfo.CurrentCulture));

			if (!valueOk)
			{
				Error = string.Format("\"{0}\" is either too long or contains invalid characters.\n\n", value) +
					Parameter.GetWriteConstraintString(null, null);

				return false;
			}
			else
			{
				// Valid input replaces any earlier error with the status text.
				Error = ParameterStatusTextImageMap.GetText(Status);

				return true;
			}
		}

		public void CommitValue(object value)
		{
			try
			{
				var v = new TextValue(value.ToString(), CultureInfo.CurrentCulture);

				// The shown value is updated before the write; if either step throws, the user is
				// told and the write is reported as failed.
				SetValue(v.AsString());
				WriteValue(v);
			}
			catch (Exception exception)
			{
				IUserInteraction userInteraction =
					((UserInteractionProvider)GetService(typeof(UserInteractionProvider))).UserInteraction;
				userInteraction?.InformUser("Edit failed", exception.Message);

				WriteFinished(false);
			}
		}

		protected override void SetValue(IBasicOrArrayParameter parameter)
		{
			SetValue(ValueAsString(parameter));
			SignalPropertyChanged(nameof(ParameterValue));
		}

		protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
		{
			SignalPropertyChanged(nameof(ParameterValue));
		}

		protected override void ParameterUnassigned()
		{
			SignalPropertyChanged(nameof(ParameterValue));
		}

		protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter) =>
			parameter.Descriptor.DataTypeDescriptor is StringDescriptor;

		protected override void OnStatusChanged(ParameterStatus newStatus)
		{
			base.OnStatusChanged(newStatus);
			SignalPropertyChanged(nameof(ParameterValue));
		}
	}
}
