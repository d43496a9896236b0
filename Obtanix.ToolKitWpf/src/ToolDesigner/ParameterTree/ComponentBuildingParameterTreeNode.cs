using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Base for parameter leaves; subclasses decide which default controls a parameter produces and
    /// which components appear in the component list.
    /// </summary>
    public abstract class ComponentBuildingParameterTreeNode : TreeNode, IDragSource
    {
        private readonly IDescriptorProvider _descriptorProvider;

        public ComponentBuildingParameterTreeNode(string name, TreeNode parent, IDescriptorProvider descriptorProvider)
            : base(name, parent)
        {
            _descriptorProvider = descriptorProvider;
        }

        public ComponentBuildingParameterTreeNode(string name, ToolParameterName toolParameterName, TreeNode parent, IDescriptorProvider descriptorProvider)
            : this(name, parent, descriptorProvider)
        {
            ToolParameterName = toolParameterName;
        }

        public virtual ToolParameterName ToolParameterName
        {
            get; private set;
        }

        /// <summary>
        /// Collects one parameter's default controls into shared collections that persist across
        /// every node of a single drag, so the ordering of calls determines layout.
        /// </summary>
        public void AddDefaultDescriptors(IDescriptorProvider descriptorProvider, ICollection<IControlDescriptor> controlDescriptors, IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, ParameterGroupDescriptor parameterGroupDescriptor)
        {
            // Duplicates arise when a parameter is selected directly and also reached through a
            // selected folder.
            if (parameterDescriptors.ContainsKey(ToolParameterName))
            {
                // Note that because multiple components may be selected, we allow only one instance of a component to be created per instance of the DataObject
                // For now this means that we'll simply skip duplicate paramters
                return;
            }
            
            // The descriptor is registered before controls are created, so a later call for the
            // same parameter returns early even if this one produced no control.
            parameterDescriptors.Add(ToolParameterName, descriptorProvider.Descriptor(ToolParameterName));

            CreateDefaultControlDescriptor(
                (controlDescriptor) =>
                {
                    if (controlDescriptor == null)
                    {
                        return;
                    }

                    // When added to the top level descriptors, we apply a vertical offset to
                    // spring multiple components apart, otherwise they'd all be created in the same
                    // place, stacked on top of each other
                    controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y + controlDescriptors.Sum((x) => x.Size.Height));
                    controlDescriptors.Add(controlDescriptor);
                },
                (controlDescriptor) =>
                {
                    if (controlDescriptor == null)
                    {
                        return;
                    }

                    // When added to the top level descriptors, we apply a vertical offset to
                    // spring multiple components apart, otherwise they'd all be created in the same
                    // place, stacked on top of each other

                    // The parameter group is persistent across iterations of the enclosing loop
                    // and each descriptor added to it needs to be added at a new location
                    // so we'll offset based on the number of children it already has.
                    parameterGroupDescriptor.AddChild((Node)controlDescriptor);

                    // The shared group is inserted into the top-level list only on its first
                    // child, so later grouped parameters join the same group instead of creating
                    // new ones.
                    if (parameterGroupDescriptor.Children.Count == 1)
                    {
                        // The group takes its position from its first child, offset by the heights
                        // of the top-level controls already present.
                        parameterGroupDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y + controlDescriptors.Sum((x) => x.Size.Height));
                        controlDescriptors.Add(parameterGroupDescriptor);
                    }
                });
        }

        /// <summary>
        /// Implementations call the first action for standalone controls and the second for
        /// controls that belong in the shared parameter group; either may receive null, which is
        /// ignored.
        /// </summary>
        protected abstract void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup);        

        public ICollection<ComponentListItemViewModel> ComponentListItemViewModels
        {
            get
            {
                var componentViewModels = new List<ComponentListItemViewModel>();
                // A new list is built on every read, so callers get fresh descriptor instances
                // each time.
                AddComponentsListItemViewModels(componentViewModels);
                return componentViewModels;
            }
        }

        protected abstract void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels);

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Copy; }
        }

        public IDataObject GetDraggableObject(Point dragStartPoint, FrameworkElement elementDragged)
        {
            DataObject dataObject = new DataObject();
            var controlDescriptors = new List<IControlDescriptor>();
            var parameterDescriptors = new Dictionary<ToolParameterName, Sid.IParameterDescriptor>();
            var parameterGroupDescriptor = new ParameterGroupDescriptor();

            // Unlike the folder node, selection order is kept here and MatchesCriteria is not
            // checked for parameter nodes.
            foreach (var node in SelectedNodes)
            {
                if (node is ComponentBuildingParameterTreeNode)
                {
                    ((ComponentBuildingParameterTreeNode)node).AddDefaultDescriptors(_descriptorProvider, controlDescriptors, parameterDescriptors, parameterGroupDescriptor);
                }
                else if (node is ComponentBuildingFolderTreeNode)
                {
                    ((ComponentBuildingFolderTreeNode)node).AddLeafControlDescriptors(node, controlDescriptors, parameterDescriptors, parameterGroupDescriptor);
                }
            }

            // The first control descriptor is null if the selection yielded no control descriptors.
            dataObject.SetData("DragDataFormat", new DragData(controlDescriptors.ToArray(), parameterDescriptors, new Point(0, 0), parameterDescriptors.Count > 1, controlDescriptors.FirstOrDefault(), _descriptorProvider));
            return dataObject;
        }

        public bool IsDraggable(FrameworkElement dragElement)
        {
            return true;
        }

        public bool CaptureMouse()
        {
            return false;
        }

        public void ReleaseMouseCapture()
        {
        }

        public void DragFailed(IDataObject draggedDataObject)
        {
        }
    }
}
