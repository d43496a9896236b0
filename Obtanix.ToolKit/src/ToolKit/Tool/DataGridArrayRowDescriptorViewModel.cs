/*
 * Presents an array row in the data grid. It accepts only parameters whose data type is an array
 * and renders their value as one line of space-separated numbers. It also owns an editable
 * vertical array view built from the row descriptor's parameter descriptor; the view and its
 * Array1DDescriptor are disposed together before each rebuild and on unassign. Rebuilds come from
 * a parameter being assigned or from the row descriptor announcing a new ParameterDescriptor,
 * while a NumberFormat change is pushed into the existing editor descriptor instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Security;
using System.Text;
using System.Windows;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	public class DataGridArrayRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		private DataGridArrayRowDescriptor _dataGridArrayRowDescriptor;
		private Array1DDescriptor _editorArray1DDescriptor;
		private SerializableColor _highlightColor = new SerializableColor(0xFF, 0xB0, 0xC4, 0xDE); // Corresponds to Color Name : LightSteelBlue

		public DataGridArrayRowDescriptorViewModel(DataGridArrayRowDescriptor dataGridArrayRowDescriptor,int rowDescriptorIndex,
			DataGridDescriptor dataGridDescriptor,ParameterDocumentUserRegistry registry,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,Action invalidateVisibility,
			IServiceProvider serviceProvider,IUserInteraction userInteraction,bool isSelected,bool allowInPlacePropertyEditing)
			: base(dataGridArrayRowDescriptor,rowDescriptorIndex,dataGridDescriptor,registry,pollingGroupProvider,
				invalidateVisibility,serviceProvider,userInteraction,isSelected,allowInPlacePropertyEditing,isConnectivityRequired:false)
		{
			// Assigned before Initialize so that any override reached from it finds the descriptor
			// already set.
			_dataGridArrayRowDescriptor = dataGridArrayRowDescriptor;
			Initialize();
		}

        public override void Dispose()
        {
            ArrayViewModel?.Dispose();
            base.Dispose();

        }

		public Array1DViewModel ArrayViewModel { get; private set; }

		protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
		{
			return parameter.Descriptor.DataTypeDescriptor is Sid.Descriptors.IArrayDescriptor;
		}

		protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
		{
			base.ParameterAssigned(parameter);
			SetArrayGridViewModel(parameter.Descriptor);
		}

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            // Without a parameter name there is nothing to look up, so null is returned instead of
            // querying the document.
            return ParameterName == null ? null : paramDocument.GetArrayParameter(ParameterName);
        }

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
		{
            // A direct cast, so a parameter that is not an IArrayParameter throws here.
            IArrayParameter arrayParameter = (IArrayParameter)parameter;

			StringBuilder builder = new StringBuilder();
			// Each element uses the row's current number format and culture, with a single space
			// between elements and none trailing. Three elements give "a b c", and an empty array
			// gives an empty string because the separator test is never reached.
			for (uint n = 0; n < arrayParameter.Size; ++n)
			{
                builder.Append(arrayParameter.GetValue(n, _dataGridArrayRowDescriptor.NumberFormat.ToString(), CultureInfo.CurrentCulture));
				if( n < arrayParameter.Size - 1)
				{
					builder.Append(" ");
				}
			}
			return builder.ToString();
		}

		protected override void ParameterUnassigned()
		{
			base.ParameterUnassigned();

			// Both objects are disposed and then cleared, and the notice lets bindings drop the
			// old array view.
			_editorArray1DDescriptor?.Dispose();
			ArrayViewModel?.Dispose();
			_editorArray1DDescriptor = null;
			ArrayViewModel = null;
			SignalPropertyChanged("ArrayViewModel");
		}

		protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
		{
			base.DescriptorPropertyChanged(e);


			if(e.PropertyName == nameof(DataGridArrayRowDescriptor.ParameterDescriptor))
			{
				SetArrayGridViewModel(_dataGridArrayRowDescriptor.ParameterDescriptor);
			}

			else if(e.PropertyName == nameof(DataGridArrayRowDescriptor.NumberFormat))
			{
				// With no editor yet, the new format is picked up from the row descriptor at the
				// next rebuild.
				if (_editorArray1DDescriptor != null)
				{
					_editorArray1DDescriptor.NumberFormat = _dataGridArrayRowDescriptor.NumberFormat;
				}

			}
		}

		private void SetArrayGridViewModel(Sid.Descriptors.ParameterDescriptor parameterDescriptor)
		{
			// The previous editor descriptor and view are disposed before being replaced, so they
			// do not linger.
			_editorArray1DDescriptor?.Dispose();
			ArrayViewModel?.Dispose();
			_editorArray1DDescriptor = new Array1DDescriptor(null, _dataGridArrayRowDescriptor.ToolParameterName, parameterDescriptor)
			{ Orientation = Array1DDescriptor.ArrayOrientation.Vertical, NumberFormat = _dataGridArrayRowDescriptor.NumberFormat };

			ArrayViewModel = new Array1DViewModel(_editorArray1DDescriptor, UserInteraction.Clipboard, Registry,
				PollingGroupProvider, UserInteraction, ServiceProvider, ReadOnly);
			// Height grows linearly with the element count: 4 elements give 4 * 30 + 30 + 5 = 155.
			ArrayViewModel.MinHeight = _editorArray1DDescriptor.Elements * 30 + 30 + 5;
			ArrayViewModel.IsMetroStyle = true;
			SignalPropertyChanged("ArrayViewModel");
		}
	}
}
