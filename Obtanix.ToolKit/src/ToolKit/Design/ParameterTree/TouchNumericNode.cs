/*
 * Tree-leaf data for a numeric parameter. It produces NumericViewDescriptor controls, which also
 * receive the descriptor provider, and component-list view models through NumericNode's builders.
 * The default control follows the parameter's IsReadOnly flag. Read-only controls update
 * continuously and editable ones do not.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;

namespace Obtanix.ToolKit.Design.ParameterTree
{public class TouchNumericNode:IDataTypeNode

{
    private readonly ParameterDescriptor _paramDescriptor;

    private readonly IDescriptorProvider _descriptorProvider;

    public TouchNumericNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
    {
        ToolParameterName = toolParameterName;
        _paramDescriptor = paramDescriptor;
        _descriptorProvider = descriptorProvider;
    }

    public ToolParameterName ToolParameterName
    {
        get;
        private set;
    }

    /// <summary>
    /// Virtual, so derived nodes can supply their own icon. An EnumeratedIntegerDescriptor data
    /// type shows the enum icon even though this node builds numeric views for it.
    /// </summary>
    public virtual string ImageSource
    {
        get
        {
            if (_paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                return "/ToolKit;component/Images/Enum.png";

            return "/ToolKit;component/Images/Number.png";
        }
    }

    public IControlDescriptor CreateDefaultControlDescriptor()
    {
        return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
    }

    /// <summary>
    /// The read-only variant refreshes continuously because the user cannot change the value.
    /// </summary>
    public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
    {
        return new NumericViewDescriptor(
            ToolParameterName,
            _paramDescriptor,
            _descriptorProvider)
        {
            UpdateContinuously = true,
            ReadOnly = true
        };
    }

    public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
    {
        return new NumericViewDescriptor(
            ToolParameterName,
            _paramDescriptor,
            _descriptorProvider)
        {
            UpdateContinuously = false,
            ReadOnly = false
        };
    }

    /// <summary>
    /// A read-only parameter offers only the read-only numeric view.
    /// </summary>
    public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
    {
        componentViewModels.Add(NumericNode.BuildNumericViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
    }

    public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
    {
        // An editable parameter lists the editable view before the read-only one.
        componentViewModels.Add(NumericNode.BuildNumericViewReadWriteViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        componentViewModels.Add(NumericNode.BuildNumericViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
    }
} }
