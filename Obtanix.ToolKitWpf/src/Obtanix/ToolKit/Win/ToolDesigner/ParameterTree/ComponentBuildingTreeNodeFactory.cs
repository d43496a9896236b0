/*
 * Turns one parameter descriptor into a node for the tool designer's parameter tree, or into null
 * when its kind is not handled. Build first screens the descriptor with IsSupportedDataType, then
 * picks a node class by descriptor kind. Plain parameters go through CreateBasicParameterNode,
 * which asks CreateBasicDataTypeNode for a node describing the value type and wraps it in a
 * read-only or read-write tree node. Structures call CreateBasicDataTypeNode once per field. Every
 * node built here receives the descriptor provider, service provider and presentation factory held
 * by the factory.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Each instance is bound to one descriptor and one tool parameter name at construction, so
    /// Build only supplies the display name and parent; a separate factory is needed for each
    /// parameter.
    /// </summary>
    public class ComponentBuildingTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        private readonly IParameterDescriptor _parameterDescriptor;
        private readonly ToolParameterName _toolParameterName;
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly PresentationFactory _presentationFactory;
        /// <summary>
        /// Data type descriptor classes that a ParameterDescriptor may carry and still pass
        /// IsSupportedDataType; matching uses IsInstanceOfType, so subclasses of these types pass
        /// as well.
        /// </summary>
        private readonly object[] _supportedTypes = new object[]
        {
            typeof (BooleanDescriptor),
            typeof (EnumeratedIntegerDescriptor),
            typeof (IntegerDescriptor),
            typeof (FloatDescriptor),
            typeof (StringDescriptor),
            typeof (EventStatusDescriptor),
            typeof (LogicManagerDescriptor),
            typeof (FixedRealDescriptor),
            typeof (EventStatusDescriptor),
            typeof (ArrayDescriptor),
            typeof (StructureParameterDescriptor),
            typeof (WgTimeDescriptor),
        };

        public ComponentBuildingTreeNodeFactory(IParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            _parameterDescriptor = parameterDescriptor;
            _toolParameterName = toolParameterName;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;
        }

        public TreeNode Build(string name, TreeNode parent)
        {
            // An unsupported descriptor yields null rather than a node, so callers must allow for
            // a null result.
            if (!IsSupportedDataType(_parameterDescriptor))
            {
                return null;
            }

            // The folder node is only the fallback; it is returned as it is for a lookup table
            // whose IndexCount is neither 1 nor 2, for example a table with three indexes.
            TreeNode treeNode = new FolderTreeNode(name, parent);
            if (_parameterDescriptor is ParameterDescriptor)
            {
                // This can still give null: a data type that passes the screen but has no branch
                // in CreateBasicDataTypeNode, such as EventStatusDescriptor or
                // StructureParameterDescriptor as a value type, produces no data type node.
                treeNode = CreateBasicParameterNode(name, _parameterDescriptor as ParameterDescriptor, parent);
            }
            else if (_parameterDescriptor is LookupTableDescriptor)
            {
                var parameterDescriptor = (LookupTableDescriptor)_parameterDescriptor;
                if (parameterDescriptor.IndexCount == 1)
                {
                    treeNode = new Table2DNode(name, _toolParameterName, parameterDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
                } else if (parameterDescriptor.IndexCount == 2)
                {
                    treeNode = new Table3DNode(name, _toolParameterName, parameterDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
                }
            }
            else if (_parameterDescriptor is FunctionDescriptor)
            {
                treeNode = new FunctionNode(name, _toolParameterName, _parameterDescriptor as FunctionDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is MomentaryFunctionDescriptor)
            {
                treeNode = new MomentaryFunctionNode(name, _toolParameterName, _parameterDescriptor as MomentaryFunctionDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is EventStatusDescriptor)
            {
                treeNode = new EventStatusNode(name, _toolParameterName, _parameterDescriptor as EventStatusDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is LogicManagerDescriptor)
            {
                treeNode = new LogicManagerNode(name, _toolParameterName, _parameterDescriptor as LogicManagerDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is StructureParameterDescriptor)
            {
                var parameterDescriptor = _parameterDescriptor as StructureParameterDescriptor;

                List<IDataTypeNode> parameterTreeNodes = new List<IDataTypeNode>();
                // Every field must be a ParameterDescriptor, because foreach casts each element to
                // that type and a field of another kind throws InvalidCastException.
                foreach (ParameterDescriptor paramDescriptor in parameterDescriptor.FieldParameterDescriptors)
                {
                    // Each field is named by the structure's device name plus the field's own
                    // descriptor name, not by the structure's parameter name.
                    IDataTypeNode parameterTreeNode = CreateBasicDataTypeNode(new ToolParameterName(_toolParameterName.DeviceName, paramDescriptor.Name), paramDescriptor);
                    // Fields whose value type has no data type node are skipped, so the structure
                    // node may hold fewer entries than the structure has fields, or none at all.
                    if (parameterTreeNode != null)
                    {

                        parameterTreeNodes.Add(parameterTreeNode);
                    }
                }

                treeNode = new StructureNode(name, _toolParameterName, parameterDescriptor, parameterTreeNodes, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }

            return treeNode;
        }
        /// <summary>
        /// For a ParameterDescriptor the test runs on its value type against _supportedTypes; any
        /// other descriptor passes only by its own kind. The parameter shares the field's name and
        /// hides it, but Build passes the field itself.
        /// </summary>
        private bool IsSupportedDataType(IParameterDescriptor _parameterDescriptor)
        {
            if (_parameterDescriptor is ParameterDescriptor)
            {
                for (var i = 0; i < _supportedTypes.Length; i++)
                {
                    if (((Type)_supportedTypes[i]).IsInstanceOfType(((ParameterDescriptor)_parameterDescriptor).DataTypeDescriptor))
                    {
                        return true;
                    }
                }
                return false;
            }
            return _parameterDescriptor is LookupTableDescriptor
                || _parameterDescriptor is FunctionDescriptor
                || _parameterDescriptor is MomentaryFunctionDescriptor
                || _parameterDescriptor is EventStatusDescriptor
                || _parameterDescriptor is LogicManagerDescriptor
                || _parameterDescriptor is StructureParameterDescriptor;
        }

        /// <summary>
        /// Wraps the value-type node in a tree node whose editability follows IsReadOnly, and
        /// returns null when no value-type node exists for the data type.
        /// </summary>
        private ComponentBuildingParameterTreeNode CreateBasicParameterNode(string name, ParameterDescriptor parameterDescriptor, TreeNode parent)
        {

            ComponentBuildingParameterTreeNode treeNode;
            var dataTypenode = CreateBasicDataTypeNode(_toolParameterName, parameterDescriptor as ParameterDescriptor);
            if (dataTypenode == null)
            {
                return null;
            }

            if (parameterDescriptor.IsReadOnly)
            {
                treeNode = new ReadOnlyTreeNode(name, dataTypenode, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else
            {
                treeNode = new ReadWriteTreeNode(name, dataTypenode, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }

            return treeNode;
        }

        /// <summary>
        /// Maps a value type to the node class that offers its components. The branches are tested
        /// in order, the first match wins, and null is returned when none matches.
        /// </summary>
        private IDataTypeNode CreateBasicDataTypeNode(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            IDataTypeNode node = null;
            IDataTypeDescriptor dataTypeDescriptor = parameterDescriptor.DataTypeDescriptor;
            if (dataTypeDescriptor is WgTimeDescriptor)
            {
                // A Timestamp time gets a WgTimeNode; every other WgTimeType value gets a
                // TimeSpanNode, which also needs the descriptor provider.
                if (((WgTimeDescriptor)parameterDescriptor.DataTypeDescriptor).Type ==
                    WgTimeDescriptor.WgTimeType.Timestamp)
                {
                    node = new WgTimeNode(toolParameterName, parameterDescriptor);
                }
                else
                {
                    node = new TimeSpanNode(toolParameterName, parameterDescriptor, _descriptorProvider);
                }
            }
            else if (dataTypeDescriptor is BooleanDescriptor)
            {
                node = new BooleanNode(toolParameterName, parameterDescriptor, _descriptorProvider);
            }
            else if (dataTypeDescriptor is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration.IsAnalog)
            {
                node = new EnumNode(toolParameterName, parameterDescriptor);
            }
            else if (dataTypeDescriptor is IntegerDescriptor ||
                     dataTypeDescriptor is FloatDescriptor ||
                     dataTypeDescriptor is FixedRealDescriptor)
            {
                node = new NumericNode(toolParameterName, parameterDescriptor, _descriptorProvider);
            }
            else if (dataTypeDescriptor is StringDescriptor)
            {
                node = new StringNode(toolParameterName, parameterDescriptor);
            }
            else if (dataTypeDescriptor is ArrayDescriptor)
            {
                node = new ArrayNode(toolParameterName, parameterDescriptor);
            }

            return node;
        }
    }
}
