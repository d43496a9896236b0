/*
 * A tree node for a structure parameter that keeps one data-type node per field. The factory
 * builds those field nodes and may have left some fields out. The default control is a
 * StructureControlDescriptor whose children are each field's default control, in field order. The
 * node offers a single "Structure" list entry built from that same composite control.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Tool.Structure;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class StructureNode : ComponentBuildingParameterTreeNode
    {
        public const string StructureIdentifier = "Structure";
        public const string StructureImageSource = "/ToolKit;component/Images/Structure.png";
        private readonly StructureParameterDescriptor _structureParameterDescriptor;
        /// <summary>
        /// This holds the list instance passed to the constructor, not a copy.
        /// </summary>
        private List<IDataTypeNode> _fields;

        public StructureNode(string name, ToolParameterName toolParameterName, StructureParameterDescriptor structureParameterDescriptor,
            List<IDataTypeNode> fields, TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _structureParameterDescriptor = structureParameterDescriptor;
            _fields = fields;
        }

        public override string ImageSource
        {
            get { return StructureImageSource; }
        }

        #region Overrides of ComponentBuildingParameterTreeNode

        /// <summary>
        /// Each call rebuilds every field's default control. An empty field list produces a
        /// structure control with no children.
        /// </summary>
        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            var fields = new List<IControlDescriptor>();
            foreach (var fieldNode in _fields)
            {
                fields.Add(fieldNode.CreateDefaultControlDescriptor());
            }
            return new StructureControlDescriptor(ToolParameterName, fields.ToArray());
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The list entry uses the whole composite control, so choosing it places every field
            // at once.
            componentViewModels.Add(new ComponentListItemViewModel(StructureIdentifier, StructureImageSource, toolboxItemFactory.Build(ToolParameterName, _structureParameterDescriptor, CreateDefaultControlDescriptor())));
        }

        #endregion
    }
}
