using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The logic manager of a quick tool, edited in place: the edit panel's choices are held until
    /// the user applies them, which writes the edited logic to the device, or reverts them to the
    /// device's logic.
    /// </summary>
    public class LogicManagerEditorViewModel : LogicManagerEditPanelViewModel
    {
        public LogicManagerEditorViewModel(LogicManagerControlDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction,
            IServiceProvider serviceProvider)
            : base(descriptor.Title?.ToString(), descriptor, registry, pollingGroupProvider, userInteraction, serviceProvider)
        {
        }

        /// <summary>
        /// True when the edited logic is valid and differs from the device's.
        /// </summary>
        public bool CanApply => CanWriteValue();

        /// <summary>
        /// Writes the edited logic to the device.
        /// </summary>
        public void Apply()
        {
            if (!CanWriteValue())
            {
                return;
            }
            Parameter.WriteValue(EditedValue, WriteFinished, null);
        }

        /// <summary>
        /// Drops the edits: the panel shows the device's logic again.
        /// </summary>
        public void Revert()
        {
            if (Parameter != null && Parameter.IsValued)
            {
                UndoValueEdit();
            }
        }
    }
}
