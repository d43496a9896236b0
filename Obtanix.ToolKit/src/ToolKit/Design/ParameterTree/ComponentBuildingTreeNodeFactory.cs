/*
 * Turns one parameter's descriptor into the matching tree node for DelimitedNameTree. The
 * constructor captures the descriptor, its ToolParameterName and the services, and Build decides
 * from the descriptor's runtime type. Unsupported descriptors are rejected up front with a null
 * result. Plain parameters become read-only or read-write nodes wrapping a data-type node. Lookup
 * tables, functions, momentary functions, event status, logic manager and structure descriptors
 * get dedicated node classes. CreateBasicDataTypeNode holds the data-type choice, and it is shared
 * by plain parameters and by each structure field.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using DelimitedNameTree = Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Each instance is bound to a single parameter. Build always uses the captured descriptor,
    /// whatever name and parent it is given.
    /// </summary>
    internal class ComponentBuildingTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        private readonly IParameterDescriptor _parameterDescriptor;
        private readonly ToolParameterName _toolParameterName;
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly PresentationFactory _presentationFactory;

        /// <summary>
        /// These are matched against a ParameterDescriptor's DataTypeDescriptor with
        /// Type.IsInstanceOfType, so derived descriptor types also count as supported. Entries are
        /// stored as object and cast back to Type when read.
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
                typeof (WgTimeDescriptor)
            };

        public ComponentBuildingTreeNodeFactory(IParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName, IDescriptorProvider descriptorProvider,
            IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            _parameterDescriptor = parameterDescriptor;
            _toolParameterName = toolParameterName;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;
        }

        #region Implementation of IParameterTreeNodeFactory

        /// <summary>
        /// Callers must handle a null result. It comes back for an unsupported descriptor, and also
        /// for a supported plain parameter whose data type has no node in CreateBasicDataTypeNode.
        /// </summary>
        public TreeNode Build(string name, TreeNode parent)
        {
            //  Check if _parameterDescriptor is supported
            if (!IsSupportedDataType(_parameterDescriptor))
            {
                return null;
            }

            // Default to FolderTreeNode
            TreeNode node = new FolderTreeNode(name, parent);
            // The branches are tested in order, and the first type match decides the node.
            if (_parameterDescriptor is ParameterDescriptor)
            {
                // This assigns null when no data-type node exists, and that null replaces the
                // folder default.
                node = CreateBasicParameterNode(name, _parameterDescriptor as ParameterDescriptor, parent);
            }
            else if (_parameterDescriptor is LookupTableDescriptor)
            {
                var lookupTableDescriptor = (LookupTableDescriptor) _parameterDescriptor;
                
                // One index gives a 2D table node and two indexes give a 3D table node. Any other
                // count leaves the FolderTreeNode default in place.
                if (lookupTableDescriptor.IndexCount == 1)
                    node = new Table2DNode(name, _toolParameterName, lookupTableDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
                else if (lookupTableDescriptor.IndexCount == 2)
                    node = new Table3DNode(name, _toolParameterName, lookupTableDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is FunctionDescriptor)
            {
                node = new FunctionNode(name, _toolParameterName, _parameterDescriptor as FunctionDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is MomentaryFunctionDescriptor)
            {
                node = new MomentaryFunctionNode(name, _toolParameterName, _parameterDescriptor as MomentaryFunctionDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is EventStatusDescriptor)
            {
                node = new EventStatusNode(name, _toolParameterName, _parameterDescriptor as EventStatusDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is LogicManagerDescriptor)
            {
                node = new LogicManagerNode(name, _toolParameterName, _parameterDescriptor as LogicManagerDescriptor, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else if (_parameterDescriptor is StructureParameterDescriptor)
            {
                var structureParameterDescriptor = _parameterDescriptor as StructureParameterDescriptor;
                var fields = new List<IDataTypeNode>();
                // Each field gets its own ToolParameterName: the structure's device name plus the
                // field's Name. For example, device "Pump1" with field "Speed" gives
                // ToolParameterName("Pump1", "Speed").
                foreach (ParameterDescriptor fieldParamDescriptor in structureParameterDescriptor.FieldParameterDescriptors)
                {
                    IDataTypeNode dataTypeNode = CreateBasicDataTypeNode(new ToolParameterName(_toolParameterName.DeviceName, fieldParamDescriptor.Name), fieldParamDescriptor);
                    // Fields whose data type yields no node are dropped without error. The
                    // structure node is still built, even if the list ends up empty.
                    if (dataTypeNode != null)
                    {
                        fields.Add(dataTypeNode);
                    }
                }
                node = new StructureNode(name, _toolParameterName, structureParameterDescriptor, fields, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            return node;
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// For a ParameterDescriptor, the result is true as soon as its data type is an instance of
        /// any listed type, and false after the whole list is scanned. Any other descriptor is
        /// supported only if it is one of the six kinds named below. Passing this check does not
        /// promise a node: a data type listed here but not handled in CreateBasicDataTypeNode still
        /// ends in null.
        /// </summary>
        private bool IsSupportedDataType(IParameterDescriptor _parameterDescriptor)
        {
            if (_parameterDescriptor is ParameterDescriptor)
            {
                for (int i = 0; i < _supportedTypes.Length; i++)
                {
                    Type type = (Type) _supportedTypes[i];
                    if (type.IsInstanceOfType(((ParameterDescriptor) _parameterDescriptor).DataTypeDescriptor))
                        return true;
                }
                return false;
            }
            return _parameterDescriptor is LookupTableDescriptor ||
                _parameterDescriptor is FunctionDescriptor ||
                _parameterDescriptor is MomentaryFunctionDescriptor ||
                _parameterDescriptor is EventStatusDescriptor ||
                _parameterDescriptor is LogicManagerDescriptor ||
                _parameterDescriptor is StructureParameterDescriptor;
        }

        /// <summary>
        /// The choice between read-only and read-write wrappers follows
        /// parameterDescriptor.IsReadOnly. Both wrappers receive the same data-type node and
        /// services.
        /// </summary>
        private ComponentBuildingParameterTreeNode CreateBasicParameterNode(string name, ParameterDescriptor parameterDescriptor, TreeNode parent)
        {
            ComponentBuildingParameterTreeNode returnNode;
            IDataTypeNode dataTypeNode = CreateBasicDataTypeNode(_toolParameterName, (ParameterDescriptor) _parameterDescriptor);
            // A data type with no matching node makes this method, and so Build, return null.
            if (dataTypeNode == null)
            {
                return null;
            }
            if (parameterDescriptor.IsReadOnly)
            {
                // Read Only Node
                returnNode = new ReadOnlyTreeNode(name, dataTypeNode, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            else
            {
                // Read Write Node
                returnNode = new ReadWriteTreeNode(name, dataTypeNode, parent, _descriptorProvider, _serviceProvider, _presentationFactory);
            }
            return returnNode;
        }

        /// <summary>
        /// The data type is tested in a fixed order: WgTime, Boolean, non-analog enumerated
        /// integer, then integer/float/fixed-real, string and array. An enumerated integer gets an
        /// EnumNode only when its enumeration is not analog.
        /// </summary>
        private IDataTypeNode CreateBasicDataTypeNode(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            IDataTypeNode dataTypeNode = null;
            IDataTypeDescriptor dataType = parameterDescriptor.DataTypeDescriptor;
            if (dataType is WgTimeDescriptor)
            {
                // Only the TimeOfDay kind becomes a WgTimeNode. Every other WgTime kind becomes a
                // TimeSpanNode, which also needs the descriptor provider.
                if (((WgTimeDescriptor)parameterDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.TimeOfDay)
                {  
                    dataTypeNode = new WgTimeNode(toolParameterName, parameterDescriptor);
                }
                else
                {
                    dataTypeNode = new TimeSpanNode(toolParameterName, parameterDescriptor, _descriptorProvider);
                }
            }
            else if (dataType is BooleanDescriptor)
            {
                dataTypeNode = new BooleanNode(toolParameterName, parameterDescriptor, _descriptorProvider);
            }
            else if (dataType is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration.IsAnalog)
            {
                // The enums may have been modified (i.e. 2 = Unused) by the application before sending to this method.
                // The ScreenDescriptor contained in the .tool file keeps track of the proper enum values displayed to the user.
                dataTypeNode = new EnumNode(toolParameterName, parameterDescriptor);
            }
            else if (dataType is IntegerDescriptor || dataType is FloatDescriptor || dataType is FixedRealDescriptor)
            {
                // Integer, float and fixed-real data types all share the NumericNode component
                // set.
                dataTypeNode = new NumericNode(toolParameterName, parameterDescriptor, _descriptorProvider);
            }
            else if (dataType is StringDescriptor)
            {
                dataTypeNode = new StringNode(toolParameterName, parameterDescriptor);
            }
            else if (dataType is ArrayDescriptor)
            {
                dataTypeNode = new ArrayNode(toolParameterName, parameterDescriptor);
            }

            // Null here means no branch matched. Callers skip such structure fields, and for plain
            // parameters they produce no node.
            return dataTypeNode;
        }

        #endregion
    }
}
