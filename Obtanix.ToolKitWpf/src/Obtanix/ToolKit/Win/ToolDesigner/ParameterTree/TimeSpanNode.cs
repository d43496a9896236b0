namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System.Collections.Generic;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Node that represents a node with timespan data on the panel.
    /// </summary>
    public class TimeSpanNode : IDataTypeNode
    {
        #region Public Constants

        /// <summary>
        /// Timespan list item identifier
        /// </summary>
        public const string TimeSpanIdentifier = "Timespan";

        /// <summary>
        /// Timespan icon resource (using pack syntax)
        /// </summary>
        public const string TimeSpanImageSource = "/ToolKit;component/Images/TimeSpan.png";
        #endregion

        #region Private Fields and Properties

        /// <summary>
        /// Passed to the TextRowDescriptor; time spans are shown as read-only text rows.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Kept only for the read-only text row; no editable descriptor is ever built.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanNode"/> class.
        /// Constructor.
        /// </summary>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="paramDescriptor">The param descriptor.</param>
        /// <param name="descriptorProvider">The descriptor provider.</param>
        public TimeSpanNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            // Fixed at construction; the list item and the default descriptor are bound to this
            // name.
            this.ToolParameterName = toolParameterName;
            this._paramDescriptor = paramDescriptor;
            this._descriptorProvider = descriptorProvider;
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
        /// Timespan icon resource (using pack syntax)
        /// </summary>
        public string ImageSource
        {
            get
            {
                // Fixed icon; time spans have no separate read-only or read-write icons.
                return TimeSpanImageSource;
            }
        }

        /// <summary>
        /// Creates the default control descriptor.  Always uses read-only, since read-write is not supported for Timespans.
        /// </summary>
        /// <returns>A control descriptor for the new control on the tool.</returns>
        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // Ignores IsReadOnly, so structures containing a time span field get read-only text
            // for it.
            return this.CreateDefaultReadOnlyControlDescriptor();
        }

        /// <summary>
        /// Creates the default Read-Only control descriptor.  Always uses read-only.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Same settings as read-only numeric text: continuous update, no editing.
            return new TextRowDescriptor(this.ToolParameterName, this._paramDescriptor, this._descriptorProvider) { UpdateContinuously = true, ReadOnly = true };
        }

        /// <summary>
        /// Creates the default read write control descriptor.  Not supported for Timespans.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Callers going through a read-write tree node get null here and must cope with it.
            return null;
        }

        /// <summary>
        /// Adds the standard Timespan read-only list items to a list
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The item uses the time span icon, not a read-only variant, since there is no
            // read-write one to set it apart from.
            componentViewModels.Add(new ComponentListItemViewModel(
                TimeSpanIdentifier, 
                TimeSpanImageSource, 
                toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, this.CreateDefaultReadOnlyControlDescriptor())));
        }

        /// <summary>
        /// Adds the read-write list items to a list.  Not supported for Timespans, so nothing is added.
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
        }
        #endregion

    }
}
