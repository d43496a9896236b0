using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Viewmodel for a data grid row that holds a function button.
	/// </summary>
	public class DataGridFunctionButtonRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		/// <summary>
		/// Link to the model for this viewmodel.
		/// </summary>
		private DataGridFunctionButtonRowDescriptor _dataGridFunctionButtonRowDescriptor;

		/// <summary>
		/// Member variable holding the Function Button Descriptor instance
		/// </summary>
		private FunctionButtonDescriptor _funcButtonDesc;

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataGridFunctionButtonRowDescriptor">The row descriptor associated with the viewmodel</param>
		/// <param name="rowDescriptorIndex"></param>
		/// <param name="dataGridDescriptor"></param>
		/// <param name="registry">The parameter document user registration table.</param>
		/// <param name="pollingGroupProvider">Instance delegate used to get the active parameter polling group for either the save or load data session.</param>
		/// <param name="invalidateVisibility">Instance delegate to force visibility to be recalculated.</param>
		/// <param name="serviceProvider">The global service provider.</param>
		/// <param name="userInteraction"></param>
		/// <param name="isSelected"></param>
		/// <param name="allowInPlacePropertyEditing"></param>
		public DataGridFunctionButtonRowDescriptorViewModel(
			DataGridFunctionButtonRowDescriptor dataGridFunctionButtonRowDescriptor,
			Int32 rowDescriptorIndex,
			DataGridDescriptor dataGridDescriptor,
			ParameterDocumentUserRegistry registry,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
			Action invalidateVisibility,
			IServiceProvider serviceProvider,
			IUserInteraction userInteraction,
			Boolean isSelected, 
			Boolean allowInPlacePropertyEditing
		) : base(dataGridFunctionButtonRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			_dataGridFunctionButtonRowDescriptor = dataGridFunctionButtonRowDescriptor;
			_funcButtonDesc = new FunctionButtonDescriptor(
				new LocalizedString(Identifier), 
				_dataGridFunctionButtonRowDescriptor.ToolParameterName, 
				_dataGridFunctionButtonRowDescriptor.FunctionDescriptor, 
				new SerializableColor(), 
				new SerializableColor())
			{ 
				Size = new SerializableSize(Double.NaN, Double.NaN)
			};
			FunctionButtonViewModel = new FunctionButtonViewModel(_funcButtonDesc, registry, pollingGroupProvider, serviceProvider, userInteraction);

			Initialize();
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			// This can be null due to a failed load of a tool
			FunctionButtonViewModel?.Dispose();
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
		public FunctionButtonViewModel FunctionButtonViewModel { get; }

		#region Overridden methods

		/// <inheritdoc/>
		protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
		{
			return paramDocument.FunctionParameter(_dataGridFunctionButtonRowDescriptor.ParameterName, _dataGridFunctionButtonRowDescriptor.FunctionDescriptor.InvokeParameterDescriptor.Name);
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
				_funcButtonDesc.ButtonText = _dataGridFunctionButtonRowDescriptor.Identifier;
			}
		}

		/// <inheritdoc />
		public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider)
		{
			FunctionButtonViewModel.ParametersAvailable(paramDocument, pollingGroupProvider);
			base.ParametersAvailable(paramDocument, pollingGroupProvider);
		}

		/// <inheritdoc />
		public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
		{
			FunctionButtonViewModel.ParametersUnavailable(pollingGroupProvider);
			base.ParametersUnavailable(pollingGroupProvider);
		}

		#endregion

		#endregion
	}
}
