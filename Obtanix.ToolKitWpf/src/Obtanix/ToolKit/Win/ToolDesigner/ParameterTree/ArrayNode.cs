/*
 * Describes an array-typed tool parameter in the designer's parameter tree and turns its name and
 * descriptor into a one-dimensional array control. Unlike the other data type nodes, it offers a
 * single choice. The default control, the read-only default and the read-write default are all an
 * Array1DDescriptor. The component list gets exactly one "Array" entry in either mode.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class ArrayNode : IDataTypeNode
    {
        public const string ArrayIdentifier = "Array";
        /// <summary>
        /// WPF pack URI into the ToolKit assembly's resources, used both as the node's tree icon
        /// and as the image of its single list entry.
        /// </summary>
        public const string ArrayImageSource = @"/ToolKit;component/Images/Array1D.png";

        private readonly ParameterDescriptor _paramDescriptor;

        public ArrayNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        #region IDataTypeNode Implementation

        public ToolParameterName ToolParameterName { get; private set; }
        public string ImageSource
        {
            get { return ArrayImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            return new Array1DDescriptor(ToolParameterName, _paramDescriptor);
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Read-write delegates to the read-only builder, so both modes yield the same
            // Array1DDescriptor and the IsReadOnly check in CreateDefaultControlDescriptor does
            // not change the outcome.
            return CreateDefaultReadOnlyControlDescriptor();
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(new ComponentListItemViewModel(ArrayIdentifier, ArrayImageSource, toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new Array1DDescriptor(ToolParameterName, _paramDescriptor))));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }

        #endregion
    }
}
