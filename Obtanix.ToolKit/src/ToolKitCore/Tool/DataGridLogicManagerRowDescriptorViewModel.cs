/*
 * Wraps a logic-manager row descriptor as a data-grid row view model whose edit action passes the
 * row's control descriptor to a delegate held by that descriptor. The constructor stores the
 * descriptor and then runs the base Initialize. CanEditValue reports true unconditionally, and
 * EditValue quietly returns when no delegate is set.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool
{
	public class DataGridLogicManagerRowDescriptorViewModel : DataGridRowDescriptorViewModel
	{
		private DataGridLogicManagerRowDescriptor _dataGridLogicManagerRowDescriptor;

		/// <summary>
		/// The base receives pollingGroupProvider before invalidateVisibility, the reverse of this
		/// constructor's parameter order, plus a fixed false as its last argument.
		/// </summary>
		public DataGridLogicManagerRowDescriptorViewModel(DataGridLogicManagerRowDescriptor dataGridLogicManagerRowDescriptor, int rowDescriptorIndex, DataGridDescriptor dataGridDescriptor, ParameterDocumentUserRegistry registry, Action invalidateVisibility, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isSelected, bool allowInPlacePropertyEditing) : base(dataGridLogicManagerRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility, serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, false)
		{
			this._dataGridLogicManagerRowDescriptor = dataGridLogicManagerRowDescriptor;
			base.Initialize();
		}

		public bool CanEditValue()
		{
			return true;
		}

		public void EditValue()
		{
			Action<IControlDescriptor> editValueDelegate = this._dataGridLogicManagerRowDescriptor.EditValueDelegate;
			if (editValueDelegate == null)
			{
				return;
			}
			editValueDelegate(this._dataGridLogicManagerRowDescriptor.ControlDescriptor);
		}
	}
}
