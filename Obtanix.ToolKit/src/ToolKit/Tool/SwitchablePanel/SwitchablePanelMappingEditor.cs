/*
 * Provides a modal property-grid editor for a string-keyed panel mapping. EditValue collects the
 * design-tool service, current mapping, panel provider and parameter display name from a
 * SwitchablePanelView or SwitchablePanelViewDescriptor, then opens a dialog over them. Approval
 * replaces the value with the dialog's mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Tool
{
    public class SwitchablePanelMappingEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The descriptor is tried only when the instance is not a view; any other instance
            // leaves all four locals null.
            var switchablePanelView = context.Instance as SwitchablePanelView;
            DesignToolsView designTool = null;
            Dictionary<string, SwitchablePanel> panelMapping = null;
            ISwitchablePanelsProvider switchablePanelProvider = null;
            string parameterName = null;
            if (switchablePanelView != null)
            {
                designTool = (DesignToolsView)switchablePanelView.GetService(typeof(DesignToolsView));
                panelMapping = switchablePanelView.PanelMapping;
                switchablePanelProvider = switchablePanelView;
                parameterName = switchablePanelView.ParameterName.DisplayName;
            }
            else
            {
                var switchablePanelViewDescriptor = context.Instance as SwitchablePanelViewDescriptor;
                if (switchablePanelViewDescriptor != null)
                {
                    designTool = (DesignToolsView)switchablePanelViewDescriptor.GetService(typeof(DesignToolsView));
                    panelMapping = switchablePanelViewDescriptor.PanelMapping;
                    switchablePanelProvider = switchablePanelViewDescriptor;
                    parameterName = switchablePanelViewDescriptor.ParameterName.DisplayName;
                }
            }

            // Without a mapping or design-tool service no dialog opens, so the value passes
            // through unchanged.
            if (panelMapping != null && designTool != null)
            {
                var swvp = new SwitchablePanelMappingEditorViewModel(new SwitchablePanelMappingEditorView(), designTool, panelMapping, switchablePanelProvider, parameterName);
                if (swvp.ShowDialog().Approved)
                {
                    // An unapproved dialog keeps the original value.
                    value = swvp.PanelMapping;
                }
            }

            // The base UITypeEditor returns the value it is given, so this yields the edited or
            // original mapping.
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
    }
}
