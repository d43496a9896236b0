/*
 * Tree-leaf data for a parameter with an enumerated data type. It produces
 * EnumerationViewDescriptor controls, and component-list view models through EnumNode's builders.
 * The parameter's IsReadOnly flag picks the default control: read-only controls update
 * continuously, editable ones do not.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;

namespace Obtanix.ToolKit.Design.ParameterTree
{public class TouchEnumNode:IDataTypeNode

{
    private readonly ParameterDescriptor _paramDescriptor;

    public TouchEnumNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
        ToolParameterName = toolParameterName;
        _paramDescriptor = paramDescriptor;
    }

    public ToolParameterName ToolParameterName
    {
        get;
        private set;
    }

    public string ImageSource
    {
        get
        {
            // The icon is fixed, whatever the descriptor holds.
            return "/ToolKit;component/Images/Enum.png";
        }
    }

    public IControlDescriptor CreateDefaultControlDescriptor()
    {
        return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
    }

    public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
    {
        return new EnumerationViewDescriptor(
            ToolParameterName,
            _paramDescriptor)
        {
            ReadOnly = true,
            UpdateContinuously = true
        };
    }

    public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
    {
        return new EnumerationViewDescriptor(
            ToolParameterName,
            _paramDescriptor)
        {
            ReadOnly = false,
            UpdateContinuously = false
        };
    }

    /// <summary>
    /// A read-only parameter offers only the read-only view.
    /// </summary>
    public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
    {
        componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
    }

    public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
    {
        // An editable parameter offers both views, read-only first; TouchNumericNode lists them in
        // the opposite order.
        componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        componentViewModels.Add(EnumNode.BuildEnumerationViewViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
    }
} }
