/*
 * Supplies the string-typed content for parameter tree nodes: given a parameter's name, descriptor
 * and default size, it builds StringViewDescriptor controls and wraps them as component list
 * items. The tree node classes reach it through IDataTypeNode, asking either for the default
 * control descriptor or for the components offered in a read-only or read-write tree. Every
 * descriptor comes from one of the static Build methods, so the grouped list items match the
 * default descriptor, and the ungrouped items differ only by also carrying the stored default
 * size. Nothing is cached; each call creates fresh descriptors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class StringNode : TreeViewItem, IDataTypeNode
    {
        /// <summary>
        /// These label the four list item variants, grouped or ungrouped, each in a read-only and
        /// an editable form; only the read-only labels name their state.
        /// </summary>
        private const string StringIdentifier = "String";
        private const string StringReadOnlyIdentifier = "String - Read Only";
        private const string StringNoGroupingIdentifier = "String (No Grouping)";
        private const string StringNoGroupingReadOnlyIdentifier = "String - Read Only (No Grouping)";

        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Applied only to the ungrouped list items; the grouped descriptors and the default
        /// descriptor are built without a Size.
        /// </summary>
        private readonly SerializableSize _defaultNongroupedSize; 
 
        public StringNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, SerializableSize defaultNongroupedSize)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _defaultNongroupedSize = defaultNongroupedSize;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageResourceKey => "StringTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadOnlyDescriptor(ToolParameterName, addToParameterGroup, _paramDescriptor);
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadWriteDescriptor(ToolParameterName, addToParameterGroup, _paramDescriptor);
        }

        /// <summary>
        /// The parameter's own IsReadOnly flag picks the variant, whereas the tree node classes
        /// pick by calling the read-only or read-write method directly; for example a descriptor
        /// reporting IsReadOnly true gets the read-only view here.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            if (_paramDescriptor.IsReadOnly)
            {
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
                return;
            }

            CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        /// <summary>
        /// Adds two items, the grouped one first and the ungrouped one second, both read-only.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(BuildStringViewReadOnlyViewModel(ToolParameterName, _defaultNongroupedSize, _paramDescriptor));
        }

        // those included in a read/write tree
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // read write components
            componentViewModels.Add(BuildParameterGroupReadWriteViewModel(ToolParameterName, _paramDescriptor));
            // This and the grouped item above form the editable pair; the read-only pair follows,
            // built by the same helpers AddReadOnlyComponentsListItemViewModels uses, so a
            // read-write tree lists four items with the editable ones first.
            componentViewModels.Add(BuildStringViewReadWriteViewModel(ToolParameterName, _defaultNongroupedSize, _paramDescriptor));

            // read only components
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(BuildStringViewReadOnlyViewModel(ToolParameterName, _defaultNongroupedSize, _paramDescriptor));
        }

        /// <summary>
        /// Ungrouped read-only item: sets UpdateContinuously, ReadOnly and AutoSizeValue and
        /// applies the given default size, and shows the read-only image key rather than the node's
        /// own.
        /// </summary>
        internal static ComponentListItemViewModel BuildStringViewReadOnlyViewModel(ToolParameterName toolParameterName, SerializableSize defaultSize, ParameterDescriptor parameterDescriptor)
        {
            StringViewDescriptor stringViewDescriptor = new StringViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                        {
                                                            UpdateContinuously = true,
                                                            ReadOnly = true,
                                                            AutoSizeValue = true,
                                                            Size = defaultSize
                                                        };
            return new ComponentListItemViewModel(StringNoGroupingReadOnlyIdentifier, "ReadonlyStringTreeXAML", stringViewDescriptor);
        }

        /// <summary>
        /// Wraps the same descriptor that BuildParameterGroupReadOnlyDescriptor gives the default
        /// control into a new ParameterGroupDescriptor; the callback casts each control descriptor
        /// to Node, so a descriptor that is not a Node would throw InvalidCastException.
        /// </summary>
        internal static ComponentListItemViewModel BuildParameterGroupReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            ParameterGroupDescriptor parameterGroupDescriptor = new ParameterGroupDescriptor();
            BuildParameterGroupReadOnlyDescriptor(toolParameterName, controlDescriptor => parameterGroupDescriptor.AddChild((Node)controlDescriptor), parameterDescriptor);
            return new ComponentListItemViewModel(StringReadOnlyIdentifier, "ReadonlyStringTreeXAML", parameterGroupDescriptor);
        }

        /// <summary>
        /// Shared by the default read-only descriptor and the grouped read-only item, so a change
        /// here affects both; it passes one StringViewDescriptor to the callback and sets no Size.
        /// </summary>
        internal static void BuildParameterGroupReadOnlyDescriptor(ToolParameterName toolParameterName, Action<IControlDescriptor> addToParameterGroup, ParameterDescriptor parameterDescriptor)
        {
            StringViewDescriptor stringViewDescriptor = new StringViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                        {
                                                            UpdateContinuously = true,
                                                            ReadOnly = true,
                                                            AutoSizeValue = true
                                                        };
            addToParameterGroup(stringViewDescriptor);
        }
        /// <summary>
        /// Ungrouped editable item: only AutoSizeValue and the default size are set, with
        /// UpdateContinuously and ReadOnly left unset, and it shows the node's own image key.
        /// </summary>
        internal static ComponentListItemViewModel BuildStringViewReadWriteViewModel(ToolParameterName toolParameterName, SerializableSize defaultSize, ParameterDescriptor parameterDescriptor)
        {
            StringViewDescriptor stringViewDescriptor = new StringViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                        {
                                                            AutoSizeValue = true,
                                                            Size = defaultSize
                                                        };
            return new ComponentListItemViewModel(StringNoGroupingIdentifier, "StringTreeXAML", stringViewDescriptor);
        }

        internal static ComponentListItemViewModel BuildParameterGroupReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            ParameterGroupDescriptor parameterGroupDescriptor = new ParameterGroupDescriptor();
            BuildParameterGroupReadWriteDescriptor(toolParameterName, controlDescriptor => parameterGroupDescriptor.AddChild((Node)controlDescriptor), parameterDescriptor);
            return new ComponentListItemViewModel(StringIdentifier, "StringTreeXAML", parameterGroupDescriptor);
        }

        /// <summary>
        /// Editable counterpart of BuildParameterGroupReadOnlyDescriptor, shared the same way by
        /// the default descriptor and the grouped item; only AutoSizeValue is set, so ReadOnly
        /// stays at whatever StringViewDescriptor starts with.
        /// </summary>
        internal static void BuildParameterGroupReadWriteDescriptor(ToolParameterName toolParameterName, Action<IControlDescriptor> addToParameterGroup, ParameterDescriptor parameterDescriptor)
        {
            addToParameterGroup(new StringViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                {
                                    AutoSizeValue = true
                                });
        }
    }
}
