/*
 * Shows one date/time parameter on a running tool, reading its formats, read-only flag and layout
 * options from a DateTimeViewDescriptor. The parameter value is shown as text in the pattern date
 * format plus a space plus time format, and DateTimeValue parses the text back with that same
 * pattern. Whenever the descriptor's formats change, the current value is formatted again so that
 * display and parsing stay in step. Writing DateTimeValue converts the date through the
 * parameter's WgTimeDescriptor and sends it via WriteValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
	public class DateTimeViewModel : SingleParameterComponentViewModel
	{
		private readonly DateTimeViewDescriptor _descriptor;

		public DateTimeViewModel(DateTimeViewDescriptor descriptor, ParameterDocumentUserRegistry registry,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
			IUserInteraction userInteraction)
			: base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
		{
			_descriptor = descriptor;
			// Initialize is called only after _descriptor is stored, presumably because the
			// overrides it may trigger read the descriptor's formats.
			Initialize();
		}

		public LocalizedString Identifier
		{
			get { return _descriptor.Identifier; }
		}

	    public System.Text.RegularExpressions.MatchCollection HighlightedIdentifierText
	    {
	        // Returns matches only while the search highlight is on the Identifier property; for
	        // any other property, or none, it returns null.
	        get { return _descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == "Identifier" ? _descriptor.HighlightedProperty.MatchingTextValues : null; }
	    }

	    public DateTime? DateTimeValue
		{
			get
			{
				DateTime value;
				// Fails and yields null when the text doesn't match the current pattern exactly,
				// for example while there is no value. With date format yyyy-MM-dd and time format
				// HH:mm:ss, text such as 2021-03-04 14:05:09 parses.
				if (!DateTime.TryParseExact(ParameterValue, DateTimeFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
				    return null;

				return value;
			}
			set
			{
				var parameterValue = ((WgTimeDescriptor)Parameter.Descriptor.DataTypeDescriptor).CreateValue(value.Value);
				// The flag is set before WriteValue so the base class can tell this write came
				// from the user.
				IsUserChangingValue = true;
				WriteValue(parameterValue);
				SignalPropertyChanged("DateTimeValue");
			}
		}

		public Boolean IsReadOnly
		{
			get { return _descriptor.ReadOnly; }
		}

        public bool IsEditable
        {
            get { return !_descriptor.ReadOnly; }
        }

	    public string DateFormat
	    {
            get { return _descriptor.DateFormat; }
	    }

	    public string TimeFormat
	    {
            get { return _descriptor.TimeFormat; }
	    }

        public string DateTimeFormat
        {
            get { return _descriptor.DateFormat + " " + _descriptor.TimeFormat; }
        }

        public bool IsRowLayout
        {
            // Inside a ParameterGroupDescriptor the control is laid out as a row.
            get { return _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)); }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _descriptor.IdentifierPosition; }
        }

		protected override string ValueAsString(IBasicOrArrayParameter parameter)
		{
			// Uses the same combined pattern and culture as DateTimeValue's parse, so text
			// produced here parses back.
			return parameter.TextValue.AsDateTime().ToString(DateFormat + " " + TimeFormat, CultureInfo.CurrentCulture);
		}

		protected override void SetValue(IBasicOrArrayParameter parameter)
		{
			base.SetValue(parameter);
			SignalPropertyChanged("DateTimeValue");
			SignalPropertyChanged("ParameterValue");
		}

		protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
		{
			SignalPropertyChanged("DateTimeValue");
			SignalPropertyChanged("ParameterValue");
		}

		protected override void ParameterUnassigned()
		{
			SignalPropertyChanged("DateTimeValue");
			SignalPropertyChanged("ParameterValue");
		}

		protected override void SecurityLevelChanged()
		{
			base.SecurityLevelChanged();
		}

		protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
		{
			return parameter.Descriptor.DataTypeDescriptor is WgTimeDescriptor;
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

			if (e.PropertyName == "DateFormat" || e.PropertyName == "TimeFormat")
			{
				if (Parameter != null && Parameter.IsValued)
				{
				    // Reformats the current value so that ParameterValue follows the new pattern;
				    // without this step, DateTimeValue would fail to parse it and return null.
				    SetValue(ValueAsString(Parameter));
				}
			}
		    else if (e.PropertyName == "HighlightedProperty")
		    {
		        SignalPropertyChanged("HighlightedIdentifierText");
		    }
		}
	}
}
