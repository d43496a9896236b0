/*
 * Parameter tree nodes for logic managers, two- and three-dimensional lookup tables and momentary
 * functions, each also a TreeViewItem. Every control they build is a standalone descriptor passed
 * to addToDescriptors; none of them calls addToParameterGroup. The table nodes label each index
 * array and the output array with the default identifier of that array's own name and give each
 * one the number format ArrayNode.GetDefaultNumberFormat picks for its data type. The logic
 * manager and table nodes build the same control for read-only and writable use, while a momentary
 * function offers only a writable button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Tree node of a logic manager: one logic manager control serves read-only and writable use
    /// alike.
    /// </summary>
    public class LogicManagerNode : TreeViewItem, IDataTypeNode
    {
        private const string LogicManagerIdentifier = "Logic Manager";

        private readonly LogicManagerDescriptor _logicMgrDescriptor;

        public LogicManagerNode(ToolParameterName toolParameterName, LogicManagerDescriptor logicMgrDescriptor)
        {
            ToolParameterName = toolParameterName;

            _logicMgrDescriptor = logicMgrDescriptor;
        }

        /// <summary>
        /// The setter is private and only the constructor assigns it.
        /// </summary>
        public ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// The key used to access the image of the node
        /// </summary>
        public string ImageResourceKey => @"LogicMgrTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // A new control descriptor is built for each call, labelled with the default
            // identifier of the tool parameter name.
            addToDescriptors(new LogicManagerControlDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _logicMgrDescriptor));
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Builds the same control as the read-only variant; nothing differs between the two.
            addToDescriptors(new LogicManagerControlDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _logicMgrDescriptor));
        }       


        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Takes the read-only path without checking any flag, which is equivalent here because
            // both paths build the same control.
            CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // The list entry carries its own new descriptor, separate from any built for default
            // placement.
            componentViewModels.Add(new ComponentListItemViewModel(LogicManagerIdentifier, "LogicMgrTreeXAML", new LogicManagerControlDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _logicMgrDescriptor)));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // Identical to the read-only list entry.
            componentViewModels.Add(new ComponentListItemViewModel(LogicManagerIdentifier, "LogicMgrTreeXAML", new LogicManagerControlDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _logicMgrDescriptor)));
        }
    }

    /// <summary>
    /// Tree node of a two-dimensional lookup table, shown as one control built from the first index
    /// array and the output array.
    /// </summary>
    public class LookupTable2DNode : TreeViewItem, IDataTypeNode
    {
        private const string LookupTable2DIdentifier = "2D Table";

        private readonly LookupTableDescriptor _paramDescriptor;

        public LookupTable2DNode(ToolParameterName toolParameterName, LookupTableDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        /// <summary>
        /// The tool parameter name is built with null as its first part and the array's own name,
        /// so each label comes from that array's name instead of the table's parameter name.
        /// </summary>
        private LocalizedString GetDefaultLabel(ParameterDescriptor descriptor)
        {
            return WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, descriptor.Name));
        }

        public ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// The key used to access the image of the node
        /// </summary>
        public string ImageResourceKey => @"Table2DTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Reads IndexArrayDescriptors[0], so the table descriptor must hold at least one index
            // array; the index and output number formats are chosen separately, each from its own
            // array's data type.
            addToDescriptors(new LookupTable2DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
            {
                IndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
            });
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Builds exactly the same descriptor as the read-only variant.
            addToDescriptors(new LookupTable2DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
            {
                IndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
            });
        }

        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Only the first index array's read-only flag decides; the output array's flag is not
            // consulted.
            if (_paramDescriptor.IndexArrayDescriptors[0].IsReadOnly)
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
            else
                CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }


        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // Each call adds a fresh descriptor, built the same way as for default placement.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable2DIdentifier, @"Table2DTreeXAML",
                new LookupTable2DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
                {
                    IndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                    OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
                }));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // The writable list gets the same entry as the read-only list.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable2DIdentifier, @"Table2DTreeXAML",
                new LookupTable2DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
                {
                    IndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                    OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
                }));
        }
    }

    /// <summary>
    /// Tree node of a three-dimensional lookup table, which has two index arrays and one output
    /// array.
    /// </summary>
    public class LookupTable3DNode : TreeViewItem, IDataTypeNode
    {
        private const string LookupTable3DIdentifier = "3D Table";

        private readonly LookupTableDescriptor _paramDescriptor;

        public LookupTable3DNode(ToolParameterName toolParameterName, LookupTableDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        /// <summary>
        /// Same labelling as in the two-dimensional node: the label is taken from the array's own
        /// name, not the table's parameter name.
        /// </summary>
        private LocalizedString GetDefaultLabel(ParameterDescriptor descriptor)
        {            
            return WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, descriptor.Name));
        }

        public ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// The key used to access the image of the node
        /// </summary>
        public string ImageResourceKey => @"Table3DTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // IndexArrayDescriptors[0] becomes the vertical axis and [1] the horizontal one, so
            // the table descriptor must hold at least two index arrays; each axis and the output
            // get a number format from their own data type.
            addToDescriptors(new LookupTable3DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[1]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
            {
                VerticalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                HorizontalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[1].DataTypeDescriptor),
                OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
            });
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Builds exactly the same descriptor as the read-only variant.
            addToDescriptors(new LookupTable3DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[1]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
            {
                VerticalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                HorizontalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[1].DataTypeDescriptor),
                OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
            });
        }

        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // As with the two-dimensional table, only the first index array's read-only flag picks
            // the path.
            if (_paramDescriptor.IndexArrayDescriptors[0].IsReadOnly)
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
            else
                CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // Each call adds a fresh descriptor with the same labels and formats as default
            // placement.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable3DIdentifier, @"Table3DTreeXAML",
                new LookupTable3DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[1]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
                {
                    VerticalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                    HorizontalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[1].DataTypeDescriptor),
                    OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
                }));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // The writable list gets the same entry as the read-only list.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable3DIdentifier, @"Table3DTreeXAML",
                new LookupTable3DDescriptor(GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[0]), GetDefaultLabel(_paramDescriptor.IndexArrayDescriptors[1]), GetDefaultLabel(_paramDescriptor.OutputArrayDescriptor), ToolParameterName, _paramDescriptor)
                {
                    VerticalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor),
                    HorizontalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.IndexArrayDescriptors[1].DataTypeDescriptor),
                    OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(_paramDescriptor.OutputArrayDescriptor.DataTypeDescriptor)
                }));

        }
    }

    /// <summary>
    /// Tree node of a momentary function, offered only as a momentary button.
    /// </summary>
    public class MomentaryFunctionNode : TreeViewItem, IDataTypeNode
    {
        private const string FunctionButtonIdentifier = "Momentary Button";

        private readonly SerializableFontSize _fontSize;
        private readonly MomentaryFunctionDescriptor _descriptor;

        public MomentaryFunctionNode(ToolParameterName toolParameterName, SerializableFontSize fontSize, MomentaryFunctionDescriptor descriptor)
        {
            ToolParameterName = toolParameterName;
            _fontSize = fontSize;
            _descriptor = descriptor;
        }

        /// <summary>
        /// The same image key is also passed to the component list entry.
        /// </summary>
        public string ImageResourceKey => @"GearWheelsTreeXAML";

        public ToolParameterName ToolParameterName { get; }

        /// <summary>
        /// Goes straight to the writable path; no read-only flag is checked.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        /// <summary>
        /// Calling this adds nothing to either callback.
        /// </summary>
        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // There's currently no read only momentary button
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // The button takes its text and background colors from the defaults of
            // WpfComponentBuildingTreeNodeFactory and the font size given to this node.
            addToDescriptors(new MomentaryButtonDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _descriptor, WpfComponentBuildingTreeNodeFactory.DefaultButtonTextColor, WpfComponentBuildingTreeNodeFactory.DefaultButtonColor){FontSize = _fontSize});
        }

        /// <summary>
        /// The read-only component list stays unchanged for a momentary function.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // There's currently no read only momentary button
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // A new button descriptor is built per call, with the same colors and font size as
            // default placement.
            var descriptor = new MomentaryButtonDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _descriptor, WpfComponentBuildingTreeNodeFactory.DefaultButtonTextColor, WpfComponentBuildingTreeNodeFactory.DefaultButtonColor) { FontSize = _fontSize };
            componentViewModels.Add(new ComponentListItemViewModel(FunctionButtonIdentifier, "GearWheelsTreeXAML", descriptor));
        }
    }
}
