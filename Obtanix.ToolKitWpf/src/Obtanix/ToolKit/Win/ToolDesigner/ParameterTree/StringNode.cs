namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System.Collections.Generic;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Node that represents a node with string data on the panel.
    /// </summary>
    public class StringNode : IDataTypeNode
    {
        #region Public Constants

        /// <summary>
        /// "String" list item identifier
        /// </summary>
        public const string StringIdentifier = "String";

        /// <summary>
        /// "String - Read Only" list item identifier
        /// </summary>
        public const string StringReadOnlyIdentifier = "String - Read Only";

        /// <summary>
        /// String icon resource (using pack syntax)
        /// </summary>
        public const string StringImageSource = "/ToolKit;component/Images/String.png";

        /// <summary>
        /// String icon resource for read/write strings (using pack syntax)
        /// </summary>
        public const string StringReadWriteImageSource = "/ToolKit;component/Images/ReadWriteString.png";

        /// <summary>
        /// String icon resource for read-only strings (using pack syntax)
        /// </summary>
        public const string StringReadOnlyImageSource = "/ToolKit;component/Images/ReadOnlyString.png";
        #endregion

        #region Private Fields and Properties

        /// <summary>
        /// Used for the read-only check and for building toolbox items; StringViewDescriptor itself
        /// is built from the name alone.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringNode"/> class.  
        /// Constructor.
        /// </summary>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="paramDescriptor">The param descriptor.</param>
        public StringNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            // Unlike the numeric node, no descriptor provider is kept, because string descriptors
            // do not take one.
            this.ToolParameterName = toolParameterName;
            this._paramDescriptor = paramDescriptor;
        }
        #endregion

        #region Interface Implementations

        /// <summary>
        /// Gets the tool parameter name.
        /// </summary>
        /// <value>
        /// The tool parameter name.
        /// </value>
        public ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// String icon resource (using pack syntax)
        /// </summary>
        public string ImageSource
        {
            get
                {
                // The tree icon is the same either way; the list items use separate read-only and
                // read-write icons.
                return StringImageSource;
                }
        }

        /// <summary>
        /// Creates the default control descriptor.  Uses read-write if the parameter is read-write and read-only if the paramter is read-only.
        /// </summary>
        /// <returns>A control descriptor for the new control on the tool.</returns>
        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // A read-only parameter never gets an editable default control.
            return this._paramDescriptor.IsReadOnly ? this.CreateDefaultReadOnlyControlDescriptor() : this.CreateDefaultReadWriteControlDescriptor();
        }

        /// <summary>
        /// Creates the default Read-Only control descriptor.  Always uses read-only.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Read-only strings refresh continuously because they cannot be edited.
            return new StringViewDescriptor(this.ToolParameterName) { UpdateContinuously = true, ReadOnly = true };
        }

        /// <summary>
        /// Creates the default read write control descriptor.  Always uses read-write.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // No flags are set here, so editable behaviour depends on StringViewDescriptor's own
            // defaults.
            return new StringViewDescriptor(this.ToolParameterName);
        }

        /// <summary>
        /// Adds the standard String read-only list items to a list
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Builds the item from the same default descriptor, so the list item and the default
            // placement match.
            componentViewModels.Add(new ComponentListItemViewModel(
                StringReadOnlyIdentifier, 
                StringReadOnlyImageSource, 
                toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, this.CreateDefaultReadOnlyControlDescriptor())));
        }

        /// <summary>
        /// Adds the standard string list items to a list (both read-only and read-write).
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Editable item first, then the read-only one; this is the order shown in the list.
            componentViewModels.Add(new ComponentListItemViewModel(
                StringIdentifier, 
                StringReadWriteImageSource, 
                toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, this.CreateDefaultReadWriteControlDescriptor())));
            // Reuses the read-only method so both lists carry the same read-only item.
            this.AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }
        #endregion
    }
}
