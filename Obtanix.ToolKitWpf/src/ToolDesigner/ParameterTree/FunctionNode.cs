/*
 * Represents a function parameter in the designer tree. Its only control is a
 * FunctionButtonDescriptor with the parameter's default identifier, the default button colours
 * from WpfComponentBuildingTreeNodeFactory and the font size given at construction. Dragging adds
 * the button at top level, and the component list offers it as the single writable entry.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Fonts;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class FunctionNode : System.Windows.Controls.TreeViewItem, IDataTypeNode
    {
        private const string FunctionButtonIdentifier = "Function Button";
        
        public FunctionNode(ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor, SerializableFontSize fontSize)
        {
            ToolParameterName = toolParameterName;
            _functionDescriptor = functionDescriptor;
            _fontSize = fontSize;
        }

        public string ImageResourceKey => "GearWheelsTreeXAML";

        public ToolParameterName ToolParameterName { get; }

        /// <summary>
        /// Always takes the read-write path; the read-only path would add nothing.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        /// <summary>
        /// Calls neither callback, so a caller asking for a read-only control gets none.
        /// </summary>
        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Added at top level, so AddDefaultDescriptors stacks it below the heights of earlier
            // controls. The same construction is repeated in
            // AddReadWriteComponentsListItemViewModels, so both places must change together.
            addToDescriptors(new FunctionButtonDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _functionDescriptor, WpfComponentBuildingTreeNodeFactory.DefaultButtonTextColor, WpfComponentBuildingTreeNodeFactory.DefaultButtonColor) { FontSize = _fontSize });
        }

        /// <summary>
        /// Adds no entries, so a read-only listing of a function is empty.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            //functions can't be read-only
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            var descriptor = new FunctionButtonDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _functionDescriptor, WpfComponentBuildingTreeNodeFactory.DefaultButtonTextColor, WpfComponentBuildingTreeNodeFactory.DefaultButtonColor) { FontSize = _fontSize };
            componentViewModels.Add(new ComponentListItemViewModel(FunctionButtonIdentifier, "GearWheelsTreeXAML", descriptor));
        }

        private readonly FunctionDescriptor _functionDescriptor;
        private readonly SerializableFontSize _fontSize;
    }
}
