/*
 * Makes a structure row descriptor usable as a data-grid row view model, where editing hands the
 * row's control descriptor to the descriptor's EditValueDelegate. CanEditValue is constantly true,
 * and EditValue becomes a no-op when the delegate is null.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool
{
	public class DataGridStructureRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		private DataGridStructureRowDescriptor _dataGridStructureRowDescriptor;

		/// <summary>
		/// The base call takes pollingGroupProvider before invalidateVisibility, opposite to this
		/// parameter list, and ends with a fixed false.
		/// </summary>
		public DataGridStructureRowDescriptorViewModel(DataGridStructureRowDescriptor dataGridStructureRowDescriptor, int rowDescriptorIndex, DataGridDescriptor dataGridDescriptor, ParameterDocumentUserRegistry registry, Action invalidateVisibility, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isSelected, bool allowInPlacePropertyEditing) : base(dataGridStructureRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			this._dataGridStructureRowDescriptor = dataGridStructureRowDescriptor;
			base.Initialize();
		}

		public bool CanEditValue()
		{
			return true;
		}

		public void EditValue()
		{
			Action<IControlDescriptor> editValueDelegate = this._dataGridStructureRowDescriptor.EditValueDelegate;
			if (editValueDelegate == null)
			{
				return;
			}
			editValueDelegate(this._dataGridStructureRowDescriptor.ControlDescriptor);
		}
	}
}
