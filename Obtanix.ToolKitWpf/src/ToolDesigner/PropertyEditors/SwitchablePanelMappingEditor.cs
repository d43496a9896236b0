/*
 * Property grid editor for a switchable panel's panel mapping. The text cell is read-only, and the
 * button runs a command that takes the SwitchablePanelViewDescriptor from the property model. It
 * finds the design tools view model through that descriptor's service lookup and edits the mapping
 * in a modal dialog. The result is written back only when the dialog reports success.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ActiproSoftware.Windows.Input;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class SwitchablePanelMappingEditor : DialogPropertyEditor
    {
        public SwitchablePanelMappingEditor()
        {
            InitializeDialog();
            // Read-only, so the mapping can be changed only through the dialog.
            Behavior = ExtendedStringPropertyEditorBehavior.ReadOnly;
        }

        private void InitializeDialog()
        {
            ButtonCommand = new DelegateCommand<object>((p) =>
            {
                try
                {
                    IPropertyModel model = p as IPropertyModel;
                    if (model != null)
                    {
                        SwitchablePanelViewDescriptor viewDescriptor = model.Target as SwitchablePanelViewDescriptor;
                        // The descriptor serves as its own panel provider for the dialog.
                        ISwitchablePanelsProvider switchablePanelsProvider = viewDescriptor;
                        if (viewDescriptor != null)
                        {
                            // Reaches the design tools view model through the view registered as a
                            // service on the descriptor.
                            DesignToolsViewModel designToolsViewModel = (DesignToolsViewModel)((DesignToolsView)viewDescriptor.GetService(typeof(DesignToolsView))).DataContext;
                            Dictionary<string, SwitchablePanel> panelMapping = viewDescriptor.PanelMapping;
                            string parameterName = viewDescriptor.ParameterName.DisplayName;
                            if (panelMapping != null && designToolsViewModel != null)
                            {
                                SwitchablePanelMappingEditorViewModel switchablePanelMappingEditorViewModel = new SwitchablePanelMappingEditorViewModel(panelMapping, switchablePanelsProvider, parameterName);
                                if (designToolsViewModel.UserInteraction.ShowDialog(switchablePanelMappingEditorViewModel))
                                {
                                    // Assigned only when ShowDialog returns true, so a cancelled
                                    // dialog leaves the descriptor's mapping unchanged.
                                    viewDescriptor.PanelMapping = switchablePanelMappingEditorViewModel.PanelMapping;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the lookup or the dialog is reported through ShowErrorMessage
                    // and not propagated.
                    ShowErrorMessage(ex);
                }
            });
        }
    }
}
