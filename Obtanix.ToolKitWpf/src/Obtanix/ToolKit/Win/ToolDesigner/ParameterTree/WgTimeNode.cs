namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System.Collections.Generic;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Node that represents a node with WgTime data on the panel.
    /// </summary>
    public class WgTimeNode : IDataTypeNode
    {
        #region Public Constants

        /// <summary>
        /// "DateTime - Read Only" list item identifier
        /// </summary>
        public const string DateTimeReadOnlyIdentifier = "DateTime - Read Only";

        /// <summary>
        /// "DateTime" list item identifier
        /// </summary>
        public const string DateTimeReadWriteIdentifier = "DateTime";

        /// <summary>
        /// DateTime icon resource (using pack syntax)
        /// </summary>
        public const string DateTimeImageSource = "/ToolKit;component/Images/DateTime.png";

        /// <summary>
        /// DateTime icon for read only resource (using pack syntax)
        /// </summary>
        public const string DateTimeReadOnlyImageSource = "/ToolKit;component/Images/ReadOnlyDateTime.png";

        /// <summary>
        /// DateTime icon for read write resource (using pack syntax)
        /// </summary>
        public const string DateTimeReadWriteImageSource = "/ToolKit;component/Images/ReadWriteDateTime.png";
        #endregion

        #region Private Fields and Properties

        /// <summary>
        /// Used for the read-only check and passed into every DateTimeViewDescriptor.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WgTimeNode"/> class.
        /// Constructor.
        /// </summary>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="paramDescriptor">The param descriptor.</param>
        public WgTimeNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            // Unlike the numeric node, no descriptor provider is kept, because date-time
            // descriptors do not take one.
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
        /// DateTime icon resource (using pack syntax)
        /// </summary>
        public string ImageSource
        {
            get
                {
                // The tree icon is the same either way; the list items use separate read-only and
                // read-write icons.
                return DateTimeImageSource;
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
            // Read-only dates refresh continuously.
            return new DateTimeViewDescriptor(this.ToolParameterName, this._paramDescriptor) { UpdateContinuously = true, ReadOnly = true };
        }

        /// <summary>
        /// Creates the default read write control descriptor.  Always uses read-write.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Editable dates do not update continuously, so incoming values do not overwrite what
            // the user is entering.
            return new DateTimeViewDescriptor(this.ToolParameterName, this._paramDescriptor) { UpdateContinuously = false, ReadOnly = false };
        }

        /// <summary>
        /// Adds the standard WgTime read-only list items to a list
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Builds the item from the default read-only descriptor so placement and list match.
            componentViewModels.Add(new ComponentListItemViewModel(
                DateTimeReadOnlyIdentifier, 
                DateTimeReadOnlyImageSource, 
                toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, this.CreateDefaultReadOnlyControlDescriptor())));
        }

        /// <summary>
        /// Adds the standard WgTime list items to a list (both read-only and read-write).
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Unlike strings, the read-only item comes first here, so list order differs between
            // the two node types.
            this.AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
            // The editable date item is added after the read-only one and shows its own read-write
            // icon.
            componentViewModels.Add(new ComponentListItemViewModel(
                DateTimeReadWriteIdentifier, 
                DateTimeReadWriteImageSource, 
                toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, this.CreateDefaultReadWriteControlDescriptor())));
        }
        #endregion
    }
}
