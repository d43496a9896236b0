/*
 * Adapts a 2D lookup-table row descriptor for display as a data-grid row, with an edit action that
 * forwards the row's control descriptor to the descriptor's EditValueDelegate. CanEditValue
 * returns true even when that delegate is missing, and in that case EditValue simply returns.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool
{
	public class DataGridLookupTable2DRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		private DataGridLookupTable2DRowDescriptor _dataGridLookupTable2DRowDescriptor;

		/// <summary>
		/// Arguments reach the base with pollingGroupProvider ahead of invalidateVisibility, unlike
		/// this signature's order, and a constant false as the final argument.
		/// </summary>
		public DataGridLookupTable2DRowDescriptorViewModel(DataGridLookupTable2DRowDescriptor dataGridLookupTable2DRowDescriptor, int rowDescriptorIndex, DataGridDescriptor dataGridDescriptor, ParameterDocumentUserRegistry registry, Action invalidateVisibility, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isSelected, bool allowInPlacePropertyEditing) : base(dataGridLookupTable2DRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			this._dataGridLookupTable2DRowDescriptor = dataGridLookupTable2DRowDescriptor;
			base.Initialize();
		}

		public bool CanEditValue()
		{
			return true;
		}

		public void EditValue()
		{
			Action<IControlDescriptor> editValueDelegate = this._dataGridLookupTable2DRowDescriptor.EditValueDelegate;
			if (editValueDelegate == null)
			{
				return;
			}
			editValueDelegate(this._dataGridLookupTable2DRowDescriptor.ControlDescriptor);
		}
	}
}
