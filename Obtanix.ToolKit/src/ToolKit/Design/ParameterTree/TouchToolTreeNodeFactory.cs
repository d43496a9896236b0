/*
 * Per-parameter node factory for the touch parameter tree. It holds one descriptor and tool
 * parameter name, and Build returns a read-only or read-write parameter node for supported numeric
 * and enumerated data types, or null otherwise. Support is decided by the runtime type of the
 * descriptor's DataTypeDescriptor. CreateBasicDataTypeNode then picks the enum or numeric leaf
 * that the tree node wraps.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using DelimitedNameTree = Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{internal class TouchComponentBuildingTreeNodeFactory:DelimitedNameTree.IParameterTreeNodeFactory

{
    private readonly IParameterDescriptor _parameterDescriptor;

    private readonly ToolParameterName _toolParameterName;

    private readonly IDescriptorProvider _descriptorProvider;

    private readonly IServiceProvider _serviceProvider;

    private readonly PresentationFactory _presentationFactory;

    /// <summary>
    /// Stored as object and cast to Type when tested. IsInstanceOfType means subclasses of these
    /// descriptor types count as supported too.
    /// </summary>
    private readonly object[] _supportedTypes =
    {
        typeof(EnumeratedIntegerDescriptor),
        typeof(IntegerDescriptor),
        typeof(FloatDescriptor),
        typeof(FixedRealDescriptor)
    };

    public TouchComponentBuildingTreeNodeFactory(IParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
    {
        _parameterDescriptor = parameterDescriptor;
        _toolParameterName = toolParameterName;
        _descriptorProvider = descriptorProvider;
        _serviceProvider = serviceProvider;
        _presentationFactory = presentationFactory;
    }

    public TreeNode Build(string name, TreeNode parent)
    {
        // Returns null when the descriptor is not a ParameterDescriptor or its data type is not in
        // the supported list.
        if (!IsSupportedDataType(_parameterDescriptor))
            return null;

        TreeNode node = new FolderTreeNode(name, parent);

        if (_parameterDescriptor is ParameterDescriptor)
        {
            node = CreateBasicParameterNode(name, _parameterDescriptor as ParameterDescriptor, parent);
        }

        return node;
    }

    private bool IsSupportedDataType(IParameterDescriptor _parameterDescriptor)
    {
        if (_parameterDescriptor is ParameterDescriptor)
        {
            for (int i = 0; i < _supportedTypes.Length; i++)
            {
                if (((Type)_supportedTypes[i]).IsInstanceOfType(((ParameterDescriptor)_parameterDescriptor).DataTypeDescriptor))
                    return true;
            }
        }

        return false;
    }

    private ComponentBuildingParameterTreeNode CreateBasicParameterNode(string name, ParameterDescriptor parameterDescriptor, TreeNode parent)
    {
        // When no leaf can be built the method returns null, and Build passes that null on in
        // place of a node.
        var dataTypeNode = CreateBasicDataTypeNode(_toolParameterName, (ParameterDescriptor)_parameterDescriptor);
        if (dataTypeNode == null)
        {
            return null;
        }

        // The cast on the read-write branch gives the conditional operator one common type for its
        // two node classes.
        return parameterDescriptor.IsReadOnly
            ? new ReadOnlyTreeNode(name, dataTypeNode, parent, _descriptorProvider, _serviceProvider, _presentationFactory)
            : (ComponentBuildingParameterTreeNode) new ReadWriteTreeNode(name, dataTypeNode, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
    }

    private IDataTypeNode CreateBasicDataTypeNode(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
    {
        IDataTypeNode dataTypeNode = null;

        var type = parameterDescriptor.DataTypeDescriptor;

        // Only non-analog enumerations get the enum leaf. An analog enumeration falls through to
        // the numeric test, which then depends on whether its descriptor is also an instance of
        // one of the numeric types.
        if (type is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration.IsAnalog)
        {
            dataTypeNode = new TouchEnumNode(toolParameterName, parameterDescriptor);
        }
        else if (type is IntegerDescriptor || type is FloatDescriptor || type is FixedRealDescriptor)
        {
            dataTypeNode = new TouchNumericNode(toolParameterName, parameterDescriptor, _descriptorProvider);
        }

        // Stays null when neither branch matched.
        return dataTypeNode;
    }
} }
