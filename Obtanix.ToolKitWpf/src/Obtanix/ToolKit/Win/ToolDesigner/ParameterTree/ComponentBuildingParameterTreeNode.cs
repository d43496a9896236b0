/*
 * Base class for leaf nodes of the component-building parameter tree, each bound to one tool
 * parameter name. Subclasses supply the parameter's default control and its candidate components.
 * This class collects the defaults for drag and drop and builds the component list through a
 * ToolboxItemFactory made from its three injected services. Dragging from a leaf gathers all
 * selected leaves and folders into one toolbox item, sharing the de-duplicating
 * AddDefaultDescriptors with ComponentBuildingFolderTreeNode.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Win.ToolDesigner.ParameterTree.DragDrop;
using DataObject = System.Windows.Forms.DataObject;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public abstract class ComponentBuildingParameterTreeNode : TreeNode, IDraggableObjectProvider
    {
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;

        private readonly PresentationFactory _presentationFactory;

        #region Constructors
        public ComponentBuildingParameterTreeNode(string name, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, parent)
        {
            _serviceProvider = serviceProvider;
            _descriptorProvider = descriptorProvider;
            _presentationFactory = presentationFactory;
        }

        /// <summary>
        /// Only this constructor sets ToolParameterName; the shorter one leaves it at its default
        /// value.
        /// </summary>
        public ComponentBuildingParameterTreeNode(string name, ToolParameterName toolParameterName, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : this(name, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            ToolParameterName = toolParameterName;
        }
        #endregion

        public virtual ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// The dictionary doubles as a seen-set. The first call for a name adds the parameter
        /// descriptor and one default control; later calls for that name add nothing, which also
        /// keeps Dictionary.Add from throwing on a duplicate key. The descriptor comes from the
        /// provider argument rather than the node's own field, so each caller chooses the source.
        /// </summary>
        public void AddDefaultDescriptors(IDescriptorProvider descriptorProvider, ICollection<IControlDescriptor> controlDescriptors, IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors)
        {
            if (parameterDescriptors.ContainsKey(ToolParameterName)) return;

            parameterDescriptors.Add(ToolParameterName, descriptorProvider.Descriptor(ToolParameterName));
            controlDescriptors.Add(CreateDefaultControlDescriptor());
        }

        protected abstract IControlDescriptor CreateDefaultControlDescriptor();

        protected abstract void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory);

        /// <summary>
        /// Builds a new list and a new ToolboxItemFactory on every read, so each caller gets its
        /// own snapshot.
        /// </summary>
        public ICollection<ComponentListItemViewModel> ComponentListItemViewModels
        {
            get
            {
                var componentViewModels = new List<ComponentListItemViewModel>();
                AddComponentsListItemViewModels(componentViewModels, new ToolboxItemFactory(_descriptorProvider, _serviceProvider, _presentationFactory));
                return componentViewModels;
            }
        }

        public DataObject GetDraggableObject()
        {
            var controlDescriptors = new List<IControlDescriptor>();
            var parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>();

            // Keeps selection order rather than sorting by name as the folder path does. Directly
            // selected leaves are added without a MatchesCriteria check, while folders still
            // filter their descendants with it.
            foreach (var node in SelectedNodes)
            {
                if (node is ComponentBuildingParameterTreeNode)
                {
                    var parameterNode = (ComponentBuildingParameterTreeNode)node;
                    parameterNode.AddDefaultDescriptors(_descriptorProvider, controlDescriptors, parameterDescriptors);
                }
                else if (node is ComponentBuildingFolderTreeNode)
                {
                    var folderNode = (ComponentBuildingFolderTreeNode)node;
                    folderNode.AddLeafControlDescriptors(node, controlDescriptors, parameterDescriptors, _descriptorProvider);
                }
            }

            var toolKitToolboxItem = new ToolKitToolboxItem(controlDescriptors.ToArray(), parameterDescriptors, _descriptorProvider, _presentationFactory);
            return new DataObject(toolKitToolboxItem);
        }
    }
}
