/*
 * Presents a 3D lookup-table row descriptor as a data-grid row view model, and routes edit
 * requests to the descriptor's EditValueDelegate together with its control descriptor. The edit
 * command always reports itself available, but invoking it does nothing when the descriptor
 * carries no delegate.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool
{
	public class DataGridLookupTable3DRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		private DataGridLookupTable3DRowDescriptor _dataGridLookupTable3DRowDescriptor;

		/// <summary>
		/// Note the swapped order of invalidateVisibility and pollingGroupProvider between this
		/// signature and the base call, and the fixed false passed last.
		/// </summary>
		public DataGridLookupTable3DRowDescriptorViewModel(DataGridLookupTable3DRowDescriptor dataGridLookupTable3DRowDescriptor, int rowDescriptorIndex, DataGridDescriptor dataGridDescriptor, ParameterDocumentUserRegistry registry, Action invalidateVisibility, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isSelected, bool allowInPlacePropertyEditing) : base(dataGridLookupTable3DRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			this._dataGridLookupTable3DRowDescriptor = dataGridLookupTable3DRowDescriptor;
			// Initialize runs here, after the descriptor field is assigned, rather than inside the
			// base constructor.
			base.Initialize();
		}

		public bool CanEditValue()
		{
			return true;
		}

		public void EditValue()
		{
			Action<IControlDescriptor> editValueDelegate = this._dataGridLookupTable3DRowDescriptor.EditValueDelegate;
			if (editValueDelegate == null)
			{
				return;
			}
			editValueDelegate(this._dataGridLookupTable3DRowDescriptor.ControlDescriptor);
		}
	}
}
