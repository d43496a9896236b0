/*
 * Opens a modal dialog for editing a SwitchablePanelView's panels. When the user approves, it
 * returns a new list of those panels in view-model order, with the edited names applied.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Allows custom editing of the <see cref="Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanelView.SwitchablePanels"/> property
    /// in the <see cref="Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanelView"/> control.
    /// </summary>
    internal class SwitchablePanelsEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            SwitchablePanelView control = context.Instance as SwitchablePanelView;
            // Any other instance skips the dialog, and value passes through unchanged.
            if (control != null)
            {
                DesignToolsView designToolsView = (DesignToolsView)control.GetService(typeof(DesignToolsView));
                SwitchablePanelsEditorViewModel switchablePanelsEditorViewModel = new SwitchablePanelsEditorViewModel(control, new SwitchablePanelsEditorView(), designToolsView, (IUserInteraction)control.GetService(typeof(IUserInteraction)));
                if (switchablePanelsEditorViewModel.ShowDialog().Approved)
                {
                    foreach (SwitchablePanelsEditorViewModel.SwitchablePanelViewModel viewModel in switchablePanelsEditorViewModel.SwitchablePanelViewModels)
                    {
                        // Edited names are written to the panels only after approval, so
                        // cancelling leaves them untouched.
                        viewModel.Panel.Name = viewModel.PanelName;
                    }
                    // A new List replaces value, so the property receives a fresh object rather
                    // than the collection passed in.
                    value = switchablePanelsEditorViewModel.SwitchablePanelViewModels.Select(viewModel => viewModel.Panel).ToList();
                }
            }
            // The base UITypeEditor.EditValue returns value as given.
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
