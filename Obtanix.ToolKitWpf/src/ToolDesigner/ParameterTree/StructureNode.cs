/*
 * Builds the parameter tree node of a structure parameter. The constructor turns each field
 * descriptor into a basic data-type node and keeps those that were made. Each request for a
 * control asks those field nodes for their default controls and wraps them in one structure
 * control. The default control and the component list entry both call the same builder, so each
 * gets a fresh structure control with the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Structure;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Parameter tree node of a structure parameter: one structure control holding the default
    /// control of each field (fields of a type no node supports are left out).
    /// </summary>
    public class StructureNode : ComponentBuildingParameterTreeNode
    {
        public const string StructureIdentifier = "Structure";

        /// <summary>
        /// Holds the field nodes in the order the descriptor lists the fields, minus any field for
        /// which no node was made.
        /// </summary>
        private readonly List<IDataTypeNode> _fields = new List<IDataTypeNode>();

        public StructureNode(string name, ToolParameterName toolParameterName, TreeNode parent, StructureParameterDescriptor structureParameterDescriptor,
            IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, SerializableFontSize fontSize, SerializableSize defaultNongroupedSize)
            : base(name, toolParameterName, parent, descriptorProvider)
        {
            // The fields are read only here, so a later change to the structure descriptor's
            // fields is not reflected in this node.
            foreach (ParameterDescriptor fieldDescriptor in structureParameterDescriptor.FieldParameterDescriptors)
            {
                // Each field is named by the device and the field's own name.
                var field = WpfComponentBuildingTreeNodeFactory.CreateBasicDataTypeNode(new ToolParameterName(toolParameterName.DeviceName, fieldDescriptor.Name),
                    fieldDescriptor, descriptorProvider, serviceProvider, fontSize, defaultNongroupedSize);
                if (field != null)
                {
                    _fields.Add(field);
                }
            }
        }

        public override string ImageResourceKey => "StructureTreeXAML";

        /// <summary>
        /// The structure control goes straight into the descriptors, and addToParameterGroup is not
        /// used, so the structure never adds a row to the caller's parameter group.
        /// </summary>
        protected override void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            addToDescriptors(CreateStructureControlDescriptor());
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // Builds its own descriptor, separate from the one made for the default control.
            componentViewModels.Add(new ComponentListItemViewModel(StructureIdentifier, ImageResourceKey, CreateStructureControlDescriptor()));
        }

        /// <summary>
        /// The fields' default controls, each field's grouped controls in a group of its own.
        /// </summary>
        private StructureControlDescriptor CreateStructureControlDescriptor()
        {
            // The result is a flat list: for each field, its own descriptors come first, then its
            // group. For example, a field that adds one control and two rows yields [control,
            // group(row1, row2)].
            var fieldDescriptors = new List<IControlDescriptor>();
            foreach (var field in _fields)
            {
                var group = new ParameterGroupDescriptor();
                // Each grouped row is cast to ToolKit.ToolGraph.Node, so a field that hands over a
                // row of another type makes the cast throw.
                field.CreateDefaultControlDescriptor(fieldDescriptors.Add, row => group.AddChild((ToolKit.ToolGraph.Node)row));
                // A field whose controls are all ungrouped adds no empty group.
                if (group.Children.Any())
                {
                    fieldDescriptors.Add(group);
                }
            }
            return new StructureControlDescriptor(ToolParameterName, fieldDescriptors.ToArray());
        }
    }
}
