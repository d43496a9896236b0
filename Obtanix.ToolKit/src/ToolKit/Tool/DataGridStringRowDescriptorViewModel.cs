/*
 * Wraps a string grid row for display and, when the row is writable, adds a StringEditorViewModel
 * as its value editor, which it disposes together with the row.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a data grid row of a text parameter; an editable row edits the text through
    /// its string editor.
    /// </summary>
    public class DataGridStringRowDescriptorViewModel : DataGridRowDescriptorViewModel
    {
        /// <summary>
        /// Note the order: invalidateVisibility comes before pollingGroupProvider here, but after
        /// it in the base constructor.
        /// </summary>
        public DataGridStringRowDescriptorViewModel(DataGridStringRowDescriptor dataGridStringRowDescriptor,
                                                    int rowDescriptorIndex,
                                                    DataGridDescriptor dataGridDescriptor,
                                                    ParameterDocumentUserRegistry registry,
                                                    Action invalidateVisibility,
                                                    ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                                    IServiceProvider serviceProvider,
                                                    IUserInteraction userInteraction,
                                                    bool isSelected,
                                                    bool allowInPlacePropertyEditing)
            : base(dataGridStringRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility,
                   serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, supportsTrendingWhileEditing: false)
        {
            // Read-only rows get no editor, so their ValueEditorViewModel stays null.
            if (!dataGridStringRowDescriptor.ReadOnly)
            {
                ValueEditorViewModel = new StringEditorViewModel(dataGridStringRowDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            }
            // Called only after ValueEditorViewModel is set, as the last step of construction.
            Initialize();
        }

        public override void Dispose()
        {
            // The row is disposed first, then the editor; for a read-only row the cast yields null
            // and nothing more is disposed.
            base.Dispose();
            (ValueEditorViewModel as StringEditorViewModel)?.Dispose();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // A parameter is accepted only when its descriptor's data type is a StringDescriptor.
            return parameter.Descriptor.DataTypeDescriptor is StringDescriptor;
        }
    }
}
