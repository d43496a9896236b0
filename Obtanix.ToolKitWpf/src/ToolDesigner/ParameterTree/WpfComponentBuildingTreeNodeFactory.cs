/*
 * Creates the node that a parameter tree shows for a single parameter descriptor, which is fixed
 * when the factory is constructed. The constructor reads an optional layout version from the
 * service provider and uses it to set the font size and the default row size. Build rejects
 * unsupported descriptors with null. Otherwise it picks a specialised node by the descriptor's
 * runtime type, wrapping most of them in a ReadOnlyTreeNode or ReadWriteTreeNode. Plain parameters
 * go through CreateBasicParameterNode, which relies on the public static CreateBasicDataTypeNode
 * to choose a node from the parameter's data type.
 */
using System;
using System.Drawing;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using DelimitedNameTree = Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    /// <summary>
    /// One instance serves one descriptor and parameter name, while the display name and parent are
    /// supplied on each Build call.
    /// </summary>
    public class WpfComponentBuildingTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        /// <summary>
        /// These defaults are captured once, at type initialisation, from the system control
        /// colours; the signed ARGB int is cast to UInt32 so the alpha byte stays in the high bits.
        /// </summary>
        public static readonly SerializableColor DefaultButtonTextColor = new SerializableColor((UInt32)SystemColors.ControlText.ToArgb());
        public static readonly SerializableColor DefaultButtonColor = new SerializableColor((UInt32)System.Drawing.SystemColors.Control.ToArgb());
        public static readonly SerializableColor DefaultTextColor = new SerializableColor((UInt32)SystemColors.ControlText.ToArgb());
                

        private readonly IParameterDescriptor _parameterDescriptor;
        private readonly ToolParameterName _toolParameterName;
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly SerializableFontSize _fontSize;
        private readonly SerializableSize _defaultNongroupedSize;

        /// <summary>
        /// Holds Type objects and is matched with IsInstanceOfType against a ParameterDescriptor's
        /// data type, so subclasses and implementers of these types also count as supported.
        /// </summary>
        private readonly Object[] _supportedTypes = new Object[]
        {
            typeof (EnumeratedIntegerDescriptor),
            typeof (IntegerDescriptor),
            typeof (FloatDescriptor),
            typeof (FixedRealDescriptor),
            typeof (BooleanDescriptor),
            typeof (StringDescriptor),
            typeof (WgTimeDescriptor),
            typeof (IArrayDescriptor),
            typeof (LookupTableDescriptor)
        };

        public WpfComponentBuildingTreeNodeFactory(IParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName,
                                                    IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            _parameterDescriptor = parameterDescriptor;
            _toolParameterName = toolParameterName;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;

            // Falls back to version 1 when no ILayoutVersionProvider is registered; the pattern
            // test is also false when GetService returns null.
            Int32 layoutVersion = 1;
            if (_serviceProvider.GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider provider)
            {
                layoutVersion = provider.LayoutVersion;
            }
            // The version-dependent default size in device-independent units is stored with pixel
            // units.
            _fontSize = new SerializableFontSize(SerializableFontSize.DefaultFontSizeDIP(layoutVersion), SerializableFontSize.Units.PX);
            // Layout version 0 gives 400 x 19; every other version, including the fallback 1,
            // gives 400 x 21.
            _defaultNongroupedSize = new SerializableSize(400.0, layoutVersion == 0 ? 19.0 : 21.0);
        }

        public TreeNode Build(string name, TreeNode parent)
        {
            // Callers must handle a null result, both here and when CreateBasicParameterNode finds
            // no matching data type.
            if (!IsSupportedDataType(_parameterDescriptor))
                return null;

            // The folder node stays only if none of the type tests below matches.
            TreeNode newNode = new FolderTreeNode(name, parent);

            if (_parameterDescriptor is ParameterDescriptor)
            {
                // May yield null when the data type has no matching node, so a supported
                // descriptor can still produce no node.
                newNode = CreateBasicParameterNode(name, _parameterDescriptor as ParameterDescriptor, parent);
            }
            else if (_parameterDescriptor is FunctionDescriptor)
            {
                newNode = new ReadWriteTreeNode(name, new FunctionNode(_toolParameterName, (FunctionDescriptor)_parameterDescriptor, _fontSize), parent, _descriptorProvider);
            }
            else if (_parameterDescriptor is MomentaryFunctionDescriptor)
            {
                MomentaryFunctionDescriptor functionDescriptor = _parameterDescriptor as MomentaryFunctionDescriptor;
                newNode = new ReadWriteTreeNode(name, new MomentaryFunctionNode(_toolParameterName, _fontSize, functionDescriptor), parent, _descriptorProvider);
            }
            else if (_parameterDescriptor is StructureParameterDescriptor)
            {
                // Structure nodes are not wrapped, and they receive the service provider and
                // layout sizes so they can build their own child nodes.
                newNode = new StructureNode(name, _toolParameterName, parent, (StructureParameterDescriptor)_parameterDescriptor, _descriptorProvider, _serviceProvider, _fontSize, _defaultNongroupedSize);
            }
            else if (_parameterDescriptor is LookupTableDescriptor)
            {
                LookupTableDescriptor tableDescriptor = _parameterDescriptor as LookupTableDescriptor;
                // With one index the table is shown as a 2D table; any other count, for example 2
                // or 0, selects the 3D node.
                if (tableDescriptor.IndexCount == 1)
                {
                    newNode = new ReadWriteTreeNode(name, new LookupTable2DNode(_toolParameterName, tableDescriptor), parent, _descriptorProvider);
                }
                else
                {
                    newNode = new ReadWriteTreeNode(name, new LookupTable3DNode(_toolParameterName, tableDescriptor), parent, _descriptorProvider);
                }
            }
            else if (_parameterDescriptor is EventStatusDescriptor)
            {
                EventStatusDescriptor eventStatusDescriptor = _parameterDescriptor as EventStatusDescriptor;
                newNode = new ReadWriteTreeNode(name, new EventStatusNode(_toolParameterName, eventStatusDescriptor), parent, _descriptorProvider);
            }
            else if (_parameterDescriptor is LogicManagerDescriptor)
            {
                LogicManagerDescriptor managerDescriptor = _parameterDescriptor as LogicManagerDescriptor;
                newNode = new ReadWriteTreeNode(name, new LogicManagerNode(_toolParameterName, managerDescriptor), parent, _descriptorProvider);
            }

            return newNode;
        }


        /// <summary>
        /// The parameter shadows the field of the same name, so only the argument is tested. A
        /// ParameterDescriptor is accepted when its data type matches _supportedTypes. If it does
        /// not match, it is still checked against the descriptor-kind list below.
        /// </summary>
        private bool IsSupportedDataType(IParameterDescriptor _parameterDescriptor)
        {
            if (_parameterDescriptor is ParameterDescriptor)
            {
                for (int i = 0; i < _supportedTypes.Length; ++i)
                {
                    if (((Type)_supportedTypes[i]).IsInstanceOfType(((ParameterDescriptor)_parameterDescriptor).DataTypeDescriptor))
                    {
                        return true;
                    }
                }
            }
            return _parameterDescriptor is FunctionDescriptor ||
                _parameterDescriptor is MomentaryFunctionDescriptor ||
                _parameterDescriptor is StructureParameterDescriptor ||
                _parameterDescriptor is LookupTableDescriptor ||
                _parameterDescriptor is EventStatusDescriptor ||
                _parameterDescriptor is LogicManagerDescriptor;
        }


        private ComponentBuildingParameterTreeNode CreateBasicParameterNode(string name, ParameterDescriptor parameterDescriptor, TreeNode parent)
        {
            ComponentBuildingParameterTreeNode newNode;

            // This reads the field rather than the argument; Build passes that same field, so both
            // refer to one descriptor.
            IDataTypeNode dataTypeNode = CreateBasicDataTypeNode(_toolParameterName, _parameterDescriptor as ParameterDescriptor, _descriptorProvider, _serviceProvider, _fontSize, _defaultNongroupedSize);

            if (dataTypeNode == null)
                return null;

            // Read-only parameters get a ReadOnlyTreeNode around the same data-type node, and
            // writable ones get a ReadWriteTreeNode.
            if (parameterDescriptor.IsReadOnly)
            {

                newNode = new ReadOnlyTreeNode(name, dataTypeNode, parent, _descriptorProvider);
            }
            else
            {
                newNode = new ReadWriteTreeNode(name, dataTypeNode, parent, _descriptorProvider);
            }
            return newNode;
        }

        /// <summary>
        /// Being static and taking every dependency as an argument, this can build a data-type node
        /// without a factory instance. The result depends only on the parameter's data type
        /// descriptor, and null is returned when no branch matches.
        /// </summary>
        public static IDataTypeNode CreateBasicDataTypeNode(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, SerializableFontSize fontSize, SerializableSize defaultNongroupedSize)
        {
            IDataTypeNode newNode = null;
            IDataTypeDescriptor dataTypeDescriptor = parameterDescriptor.DataTypeDescriptor;
            EnumeratedIntegerDescriptor descriptor = dataTypeDescriptor as EnumeratedIntegerDescriptor;

            // Only non-analog enumerations become an EnumNode; an analog enumerated integer skips
            // this branch and is tested against the branches below.
            if (descriptor != null && !descriptor.Enumeration.IsAnalog)
            {
                newNode = new EnumNode(toolParameterName, parameterDescriptor, descriptorProvider, serviceProvider, defaultNongroupedSize);
            }
            else if (dataTypeDescriptor is IntegerDescriptor ||
                    dataTypeDescriptor is FloatDescriptor ||
                    dataTypeDescriptor is FixedRealDescriptor)
            {
                newNode = new NumericNode(toolParameterName, parameterDescriptor, descriptorProvider, serviceProvider, defaultNongroupedSize);
            }
            else if (dataTypeDescriptor is BooleanDescriptor)
            {
                newNode = new BooleanNode(toolParameterName, parameterDescriptor, descriptorProvider, serviceProvider, fontSize, defaultNongroupedSize);
            }
            else if (dataTypeDescriptor is StringDescriptor)
            {
                newNode = new StringNode(toolParameterName, parameterDescriptor, defaultNongroupedSize);
            }
            else if (dataTypeDescriptor is ArrayDescriptor)
            {
                newNode = new ArrayNode(toolParameterName, parameterDescriptor);
            }
            else if (dataTypeDescriptor is WgTimeDescriptor)
            {
                // TimeOfDay descriptors use WgTimeNode, and every other WgTimeType gets a
                // TimeSpanNode, which also receives the descriptor provider.
                if (((WgTimeDescriptor)dataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.TimeOfDay)
                {
                    newNode = new WgTimeNode(toolParameterName, parameterDescriptor, defaultNongroupedSize);
                }
                else
                {
                    newNode = new TimeSpanNode(toolParameterName, parameterDescriptor, descriptorProvider, defaultNongroupedSize);
                }
            }
            // Stays null for any data type not tested above.
            return newNode;
        }
    }
}
