using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
	public class DataGridEnumerationRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		private DataGridEnumerationRowDescriptor _dataGridEnumerationRowDescriptor;
		private LocalizedEnumeration _displayedEnumeration;
		private LocalizedEnumeration.Element _selectedElement;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataGridEnumerationRowDescriptor">The model for this viewmodel</param>
		/// <param name="rowDescriptorIndex">The index of this viewmodel in the parent's collection of childrem</param>
		/// <param name="dataGridDescriptor">The parent's viewmodel</param>
		/// <param name="registry">The parameter document registry</param>
		/// <param name="invalidateVisibility">Delegate to invalidate visibility of viewmodel</param>
		/// <param name="pollingGroupProvider">The parameter polling group provider delegate</param>
		/// <param name="serviceProvider">The application's service provider</param>
		/// <param name="userInteraction">The application's user interaction control</param>
		/// <param name="isSelected"></param>
		/// <param name="allowInPlacePropertyEditing"></param>
		public DataGridEnumerationRowDescriptorViewModel(
			DataGridEnumerationRowDescriptor dataGridEnumerationRowDescriptor,
			Int32 rowDescriptorIndex,
			DataGridDescriptor dataGridDescriptor,
			ParameterDocumentUserRegistry registry,
			Action invalidateVisibility,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
			IServiceProvider serviceProvider,
			IUserInteraction userInteraction,
			Boolean isSelected,
			Boolean allowInPlacePropertyEditing
		) : base(dataGridEnumerationRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			_dataGridEnumerationRowDescriptor = dataGridEnumerationRowDescriptor;
			_displayedEnumeration = _dataGridEnumerationRowDescriptor.Enumeration;

			Initialize();
		}

		#region Public Mechanisms

		/// <summary>
		/// The selected element
		/// </summary>
		public LocalizedEnumeration.Element SelectedElement
		{
			get { return _selectedElement; }
			set
			{
				_selectedElement = value;
				if (_selectedElement == null) return; // this case came from the localized enumeration changed event with different keys.

				IsUserChangingValue = true;
				WriteValue(_displayedEnumeration.GetWritableValue(_selectedElement));
			}
		}

		/// <summary>
		/// The displayed elements
		/// </summary>
		public LocalizedEnumeration.Element[] Elements
		{
			get { return _displayedEnumeration?.Elements; }
		}

		#endregion

		#region Override methods

		/// <summary>
		/// Checks the given parameter to be sure it is compatible with this row type.
		/// </summary>
		/// <param name="parameter">A potential parameter</param>
		protected override Boolean ParameterIsCompatible(IBasicOrArrayParameter parameter)
		{
			return parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor || parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor;
		}

		/// <summary>
		/// Initializes the new parameter
		/// </summary>
		/// <param name="parameter"></param>
		protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
		{
			base.ParameterAssigned(parameter);

			_displayedEnumeration = LocalizedEnumeration.Get(_dataGridEnumerationRowDescriptor.Enumeration, parameter.Descriptor);
			SignalPropertyChanged("Elements");
		}

		/// <inheritdoc />
		protected override void ParameterUnassigned()
		{
			base.ParameterUnassigned();

			_displayedEnumeration = _dataGridEnumerationRowDescriptor.Enumeration;
			SignalPropertyChanged("Elements");
			SelectedValue = null;
		}

		/// <inheritdoc />
		protected override void SecurityLevelChanged()
		{
			base.SecurityLevelChanged();

			SelectedValue = null;
		}

		/// <inheritdoc />
		public override TrendServicePlotInfo TrendServicePlotInfo => new TrendServicePlotInfo(
			_dataGridEnumerationRowDescriptor.ToolParameterName, 
			Parameter.Descriptor, 
			_dataGridEnumerationRowDescriptor.Identifier, 
			_dataGridEnumerationRowDescriptor.Units,
			_dataGridEnumerationRowDescriptor.Enumeration);

		/// <summary>
		/// Convert the given parameter to the string to be displayed in the row
		/// </summary>
		/// <param name="parameter"></param>
		protected override String ValueAsString(IBasicOrArrayParameter parameter)
		{
			return _displayedEnumeration.GetDisplayString(((IBasicParameter)parameter).ValueAsString((String)null, (CultureInfo)null));
		}

		/// <summary>
		/// Set the current value with ths given parameter
		/// </summary>
		/// <param name="parameter">The source for the parameter data</param>
		protected override void SetValue(IBasicOrArrayParameter parameter)
		{
			Object selected = _displayedEnumeration.GetDisplayValue(((IBasicParameter)parameter).ValueAsString((String)null, (CultureInfo)null));
			if (selected is LocalizedEnumeration.Element)
			{
				SelectedValue = (LocalizedEnumeration.Element)selected;
			}
			base.SetValue(parameter);
		}

		/// <inheritdoc />
		protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
		{
			base.DescriptorPropertyChanged(e);

			if (e.PropertyName.Equals("Enumeration"))
			{
				_displayedEnumeration = _dataGridEnumerationRowDescriptor.Enumeration;
				SignalPropertyChanged("Elements");
			}
		}

		#endregion

		private LocalizedEnumeration.Element SelectedValue
		{
			set
			{
				_selectedElement = value;
				SignalPropertyChanged("SelectedElement");
			}
		}
	}
}
