using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Viewmodel for a data grid row that holds a momentary button.
	/// </summary>
	public class DataGridMomentaryButtonRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		/// <summary>
		/// Link to the model for this viewmodel.
		/// </summary>
		private DataGridMomentaryButtonRowDescriptor _dataGridMomentaryButtonRowDescriptor;

		/// <summary>
		/// Member variable holding the Momentary Button Descriptor instance
		/// </summary>
		private MomentaryButtonDescriptor _momBButtonDesc;

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataGridMomentaryButtonRowDescriptor">The row descriptor associated with the viewmodel</param>
		/// <param name="rowDescriptorIndex"></param>
		/// <param name="dataGridDescriptor"></param>
		/// <param name="registry">The parameter document user registration table.</param>
		/// <param name="pollingGroupProvider">Instance delegate used to get the active parameter polling group for either the save or load data session.</param>
		/// <param name="invalidateVisibility">Instance delegate to force visibility to be recalculated.</param>
		/// <param name="serviceProvider">The global service provider.</param>
		/// <param name="userInteraction"></param>
		/// <param name="isSelected"></param>
		/// <param name="allowInPlacePropertyEditing"></param>
		public DataGridMomentaryButtonRowDescriptorViewModel(
			DataGridMomentaryButtonRowDescriptor dataGridMomentaryButtonRowDescriptor,
			Int32 rowDescriptorIndex,
			DataGridDescriptor dataGridDescriptor,
			ParameterDocumentUserRegistry registry,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
			Action invalidateVisibility,
			IServiceProvider serviceProvider,
			IUserInteraction userInteraction,
			Boolean isSelected, 
			Boolean allowInPlacePropertyEditing
		) : base(dataGridMomentaryButtonRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			_dataGridMomentaryButtonRowDescriptor = dataGridMomentaryButtonRowDescriptor;
			_momBButtonDesc = new MomentaryButtonDescriptor(
				new LocalizedString(Identifier), 
				_dataGridMomentaryButtonRowDescriptor.ToolParameterName,
				_dataGridMomentaryButtonRowDescriptor.FunctionDescriptor,
				new SerializableColor(), 
				new SerializableColor())
			{ 
				Size = new SerializableSize(Double.NaN, Double.NaN)
			};
			MomentaryButtonViewModel = new MomentaryButtonViewModel(_momBButtonDesc, registry, pollingGroupProvider, serviceProvider, userInteraction);

			Initialize();
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			// This can be null due to a failed load of a tool
			MomentaryButtonViewModel?.Dispose();
			base.Dispose();
		}

		#endregion

		/// <inheritdoc />
		public override Boolean UpdateContinuously => true;

		/// <inheritdoc />
		public override Boolean ReadOnly => false;

		/// <summary>
		/// The important instance that the viewmodel uses.
		/// </summary>
		public MomentaryButtonViewModel MomentaryButtonViewModel { get; }

		#region Overridden methods

		/// <inheritdoc/>
		protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
		{
			return paramDocument.FunctionParameter(_dataGridMomentaryButtonRowDescriptor.ParameterName, _dataGridMomentaryButtonRowDescriptor.FunctionDescriptor.InvokeParameterDescriptor.Name);
		}

		#region Abstract Implementations

		/// <inheritdoc/>
		protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
		{
			// nothing to do
		}

		/// <inheritdoc />
		protected override void ParameterUnassigned()
		{
			// nothing to do
		}

		/// <inheritdoc />
		protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
		{
			base.DescriptorPropertyChanged(e);

			if (e.PropertyName.Equals("Identifier"))
			{
				_momBButtonDesc.ButtonText = _dataGridMomentaryButtonRowDescriptor.Identifier;
			}
		}

		/// <inheritdoc />
		public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
		{
			MomentaryButtonViewModel.ParametersAvailable(paramDocument, pollingGroupProvider);
			base.ParametersAvailable(paramDocument, pollingGroupProvider);
		}

		/// <inheritdoc />
		public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
		{
			MomentaryButtonViewModel.ParametersUnavailable(pollingGroupProvider);
			base.ParametersUnavailable(pollingGroupProvider);
		}

		#endregion

		#endregion
	}
}
