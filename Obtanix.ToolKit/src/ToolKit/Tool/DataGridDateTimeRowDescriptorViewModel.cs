namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Row view model for TIME parameters that shows values in the descriptor's date and time
    /// format and writes user-picked DateTime values to the device.
    /// </summary>
    public class DataGridDateTimeRowDescriptorViewModel : DataGridRowDescriptorViewModel
    {
		#region Member Variables

		private DataGridDateTimeRowDescriptor _dataGridDateTimeRowDescriptor;
        private DateTime? _dateTimeValue;
		
		#endregion Member Variables

		#region Dependancy Properties

		/// <summary>
		/// Gets or sets the DateTimeValue property. This dependency property indicates the parameter DateTimeValue value
		/// as a DateTime object and also passes that value to the write methods.
		/// </summary>
		public DateTime? DateTimeValue
        {
            get
            {
                return this._dateTimeValue;
            }

            set
            {
                // The field is stored before the guard, so a null value or a missing parameter
                // still changes what the getter returns.
                this._dateTimeValue = value;

                if (this.Parameter == null || value == null)
                {
                    return;
                }

                // Only a non-null value with an assigned parameter reaches the device; null is
                // kept locally and nothing is written.
                TextValue textValue = ((WgTimeDescriptor)this.Parameter.Descriptor.DataTypeDescriptor).CreateValue((DateTime)value);
                // Set before the write so the row counts as user-edited while it runs;
                // WriteFinished clears it again on success and on failure.
                this.IsUserChangingValue = true;
                this.WriteValue(textValue);
            }
        }

		/// <summary>
		/// Gets the string format of the DateTime as it should be
		/// displayed.  This is a merging of the DateFormat and TimeFormat from
		/// the descriptor.
		/// </summary>
		public string DateTimeFormat
		{
			get
			{
				// The two formats are joined with one space, so a date format "dd.MM.yyyy" and a
				// time format "HH:mm" give "dd.MM.yyyy HH:mm".
				return this._dataGridDateTimeRowDescriptor.DateFormat + " " + this._dataGridDateTimeRowDescriptor.TimeFormat;
			}
		}
		
		#endregion Dependancy Properties

		#region Public Properties

		/// <summary>
		/// Gets the DefaultValue property. The string representation of the TIME default value,
		/// converted to local representation.
		/// </summary>
		/// <value>The string representation.</value>
		public override string DefaultValue
		{
			get
			{
				TextValue textValue = this.RowDescriptor.DefaultValue;
				if (textValue == null)
				{
					return null;
				}

				// Formatted with the current culture so the default matches how ValueAsString
				// shows the live value.
				return textValue.AsDateTime().ToString(this.DateTimeFormat, CultureInfo.CurrentCulture);
			}
		}
		#endregion Public Properties
		#region Constructors


		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridDateTimeRowDescriptorViewModel" /> class.
		/// </summary>
		/// <param name="dataGridDateTimeRowDescriptor">The data grid descriptor with which this instance is associated.</param>
		/// <param name="rowDescriptorIndex">Index of the row descriptor.</param>
		/// <param name="dataGridDescriptor">The parent data grid descriptor.</param>
		/// <param name="registry">The parent registry.</param>
		/// <param name="invalidateVisibility">Delegate the row can use to request that its visibility be evaluated.</param>
		/// <param name="pollingGroupProvider">Delegate to call when a polling group needs to be added.</param>
		/// <param name="serviceProvider">The service provider.</param>
		/// <param name="userInteraction">The object of the UserInteraction interface.</param>
		/// <param name="isSelected">if set to <c>true</c> [is selected].</param>
		/// <param name="allowInPlacePropertyEditing">if set to <c>true</c> [allow in place property editing].</param>
		public DataGridDateTimeRowDescriptorViewModel(DataGridDateTimeRowDescriptor dataGridDateTimeRowDescriptor, int rowDescriptorIndex, DataGridDescriptor dataGridDescriptor, ParameterDocumentUserRegistry registry, Action invalidateVisibility, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isSelected, bool allowInPlacePropertyEditing)
			: base(dataGridDateTimeRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
			
		{
			this._dataGridDateTimeRowDescriptor = dataGridDateTimeRowDescriptor;
			this.Initialize();
		}
		#endregion Constructors

		#region Abstract Methods Implementation

		/// <summary>
		/// Represents the parameter value as a string.<br />
		/// Dependent on the type, sub classes should convert the TextValue or x value to the supported display.
		/// Used when there is a inline editor in place.
		/// </summary>
		/// <param name="parameter">The editable parameter.</param>
		/// <returns>The object representing the ParameterValue property.</returns>
		protected override string ValueAsString(IBasicOrArrayParameter parameter)
		{
			// converted to be based on local date time.
			return parameter.TextValue.AsDateTime().ToString(this.DateTimeFormat, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Checks if the specified <paramref name="parameter"/> is compatible with this instance.
		/// It is sub-class responsibility to specify an appropriate compatibility constraint.
		/// </summary>
		/// <param name="parameter">The parameter for which to check compatibility.</param>
		/// <returns>true if the specified <paramref name="parameter"/> is compatible with this instance; false otherwise.</returns>
		protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
		{
			WgTimeDescriptor time = parameter.Descriptor.DataTypeDescriptor as WgTimeDescriptor;
			// Only WgTimeDescriptor parameters of type TIME are accepted; other time types and
			// other descriptors are rejected.
			return time != null && time.Type == WgTimeDescriptor.WgTimeType.TIME;
		}

        /// <summary>
        /// After a descriptor property changed the formatted value might need to change.
        /// </summary>
        /// <param name="e">Describes the property which changed. You can use this to determine if you want to perform any action.</param>
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
		{
			base.DescriptorPropertyChanged(e);
			// Only a change of either format can change the displayed text, so other descriptor
			// changes skip re-formatting.
			if (e.PropertyName == "DateFormat" || e.PropertyName == "TimeFormat")
				{
					// Re-evaluate parameter value string
					if (this.Parameter != null && this.Parameter.IsValued)
					{
						// An unvalued parameter has no TextValue to format, so the string is only
						// rebuilt when IsValued is true.
						this.SetValue(this.ValueAsString(this.Parameter));
					}

					this.SignalPropertyChanged("DateTimeFormat");
				}
		}

        /// <summary>
        /// Called on the UI thread when the write operation finished. This method will invoke the finish operation
        /// callback in case it is not null.
        /// Derived instances must override this method in case they must execute some code once the write operation finished.
        /// </summary>
        /// <param name="succeeded">if set to <c>true</c> the write operation succeeded; otherwise it failed.</param>
        protected override void WriteFinished(bool succeeded)
		{
			base.WriteFinished(succeeded);

			// Cleared after the base call so the base completion handling still sees the user edit
			// in progress.
			this.IsUserChangingValue = false;
            // Re-reads the parameter so the shown DateTime follows what the device holds, also
            // after a failed write.
            this.SignalValueChanged();
		}

		/// <summary>
		/// Represents the parameter value as a string and sets it.<br />
		/// It is sub-class responsibility to specify how to express the Value as a string and how to assign it to the
		/// string-valued ParameterValue property.
		/// </summary>
		/// <param name="parameter">The editable parameter.</param>
		protected override void SetValue(IBasicOrArrayParameter parameter)
		{
			base.SetValue(parameter);
            this.SignalValueChanged();
		}

		/// <summary>
		/// Called when a parameter was assigned
		/// </summary>
		/// <param name="parameter">The assigned parameter.</param>
		protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
		{
            this.SignalValueChanged();
        }

		/// <summary>
		/// Called when parameter is unassigned.
		/// </summary>
		protected override void ParameterUnassigned()
		{
			this.SignalValueChanged();
		}
		#endregion Abstract Methods Implementation
		#region Private Methods

		/// <summary>
		/// Gets the date time representation of the current value
		/// </summary>
		/// <returns>The DateTime value of the parameter.</returns>
		private DateTime? GetDateTimeParameterValue()
		{
			DateTime dateTime;

			// The parsed string is the one built from DateTimeFormat with the current culture;
			// text that does not parse gives null rather than an exception.
			if (!DateTime.TryParseExact(this.ParameterValue, this.DateTimeFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTime))
			{
				return null;
			}

			return dateTime;
		}

        /// <summary>
        /// Notify property has changed.
		/// This method retrieves the new DateTime of the parameter and updates the 
		/// underlying dependency property ONLY if it is NOT the same as the last set value.
        /// </summary>
        private void SignalValueChanged()
        {
			DateTime? dateTimeParameterValue = this.GetDateTimeParameterValue();

			// Raises change notifications only when the parsed value differs from the cached one,
			// which avoids redundant notifications.
			if ((!dateTimeParameterValue.HasValue && (this._dateTimeValue != null)) || !dateTimeParameterValue.Equals(this._dateTimeValue))
			{
				// The field is set directly, not via DateTimeValue, so refreshing from the
				// parameter never writes back to the device.
				this._dateTimeValue = dateTimeParameterValue;
				this.SignalPropertyChanged("DateTimeValue");
				this.SignalPropertyChanged("ParameterValue");
			}
		}
		#endregion Private Methods

	}
}
