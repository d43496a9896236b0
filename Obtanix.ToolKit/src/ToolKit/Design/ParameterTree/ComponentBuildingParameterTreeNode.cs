/*
 * An abstract base for parameter-tree nodes that can become UI components. Each subclass supplies
 * an icon path, a default control descriptor and its own component list entries. The node stores
 * the descriptor provider, the service provider and the presentation factory, and uses them in two
 * places. ComponentListItemViewModels builds the palette list through a ToolboxItemFactory made
 * from them. GetDraggableObject gathers one default control per distinct parameter across all
 * selected nodes and wraps the result in a Windows Forms DataObject for drag and drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.ToolDesigner.ParameterTree;
using DataObject = System.Windows.Forms.DataObject;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility.DragDrop;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public abstract class ComponentBuildingParameterTreeNode : TreeNode, IDraggableObjectProvider
    {
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly PresentationFactory _presentationFactory;

        /// <summary>
        /// This constructor leaves ToolParameterName at its default value. Only the overload below
        /// assigns it.
        /// </summary>
        public ComponentBuildingParameterTreeNode(string name, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, parent)
        {
            _serviceProvider = serviceProvider;
            _descriptorProvider = descriptorProvider;
            _presentationFactory = presentationFactory;
        }

        public ComponentBuildingParameterTreeNode(string name, ToolParameterName toolParameterName, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : this(name, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            ToolParameterName = toolParameterName;
        }

        /// <summary>
        /// The setter is private, so only the second constructor can set this. Derived classes may
        /// override the getter.
        /// </summary>
        public virtual ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// The image of the node in the tree.
        /// </summary>
        public abstract string ImageSource { get; }


        /// <summary>
        /// Subclasses return a new descriptor for the control placed when this node is dragged on
        /// its own. It is also reused for their single list entry where they have one.
        /// </summary>
        protected abstract IControlDescriptor CreateDefaultControlDescriptor();

        /// <summary>
        /// Deduplicates by parameter name. If the dictionary already holds this node's
        /// ToolParameterName, nothing is added at all, so selecting the same parameter twice yields
        /// one control. The parameter descriptor comes from the provider passed in, not from this
        /// node's own field.
        /// </summary>
        public void AddDefaultDescriptors(IDescriptorProvider descriptorProvider, ICollection<IControlDescriptor> controlDescriptors,
            IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors)
        {
            if (parameterDescriptors.ContainsKey(ToolParameterName))
                return;

            parameterDescriptors.Add(ToolParameterName, descriptorProvider.Descriptor(ToolParameterName));
            controlDescriptors.Add(CreateDefaultControlDescriptor());
        }

        protected abstract void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory);
        /// <summary>
        /// Each read builds and returns a new list. The caller owns it, and the subclass decides
        /// which entries it gets.
        /// </summary>
        public ICollection<ComponentListItemViewModel> ComponentListItemViewModels
        {
            get
            {
                var componentViewModels = new List<ComponentListItemViewModel>();
                // A new ToolboxItemFactory is made on every read from the three services captured
                // at construction.
                AddComponentsListItemViewModels(componentViewModels, new ToolboxItemFactory(_descriptorProvider, _serviceProvider, _presentationFactory));
                return componentViewModels;
            }
        }

        #region IDraggableObjectProvider Members

        public DataObject GetDraggableObject()
        {
            var controlDescriptorList = new List<IControlDescriptor>();
            var parameterDescriptorDictionary = new Dictionary<ToolParameterName, IParameterDescriptor>();

            // Controls are added in the order the selected nodes are enumerated. Selected nodes
            // that are neither component-building leaves nor component-building folders contribute
            // nothing.
            foreach (TreeNode tn in SelectedNodes)
            {
                if (tn is ComponentBuildingParameterTreeNode)
                {
                    ((ComponentBuildingParameterTreeNode)tn).AddDefaultDescriptors(_descriptorProvider, controlDescriptorList, parameterDescriptorDictionary);
                }
                else if (tn is ComponentBuildingFolderTreeNode)
                {
                    ((ComponentBuildingFolderTreeNode)tn).AddLeafControlDescriptors(tn, controlDescriptorList, parameterDescriptorDictionary, _descriptorProvider);
                }
            }

            // The control list is copied into an array, while the parameter dictionary is passed
            // as built. With no usable selection, both are empty.
            var toolboxItem = new ToolKitToolboxItem(controlDescriptorList.ToArray(), parameterDescriptorDictionary, _descriptorProvider, _presentationFactory);
            return new DataObject(toolboxItem);
        }
        #endregion
    }
}
