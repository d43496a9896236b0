namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.Tool.BarChart;
    using Obtanix.ToolKit.Tool.NumericView;
    using Obtanix.ToolKit.Tool.Trending;
    using Obtanix.ToolKit.Tool.Trending.DataLogging;

    /// <summary>
    /// Node that represents a node with numeric data on the panel.
    /// </summary>
    public class NumericNode : IDataTypeNode
    {
        #region Public Constants

        /// <summary>
        /// "Text - Read Only" list item identifier
        /// </summary>
        public const string TextReadOnlyIdentifier = "Text - Read Only";

        /// <summary>
        /// "Text - Read Only (No Grouping)" list item identifier
        /// </summary>
        public const string TextReadOnlyNoGroupingIdentifier = "Text - Read Only (No Grouping)";

        /// <summary>
        /// "Text" list item identifier
        /// </summary>
        public const string TextReadWriteIdentifier = "Text";

        /// <summary>
        /// "Text (No Grouping)" list item identifier
        /// </summary>
        public const string TextReadWriteNoGroupingIdentifier = "Text (No Grouping)";

        /// <summary>
        /// "Text With Up Down Buttons" list item identifier
        /// </summary>
        public const string TextWithUpDownButtonsIdentifier = "Text with Up/Down Buttons";

        /// <summary>
        /// "Trend Chart" list item identifier
        /// </summary>
        public const string TrendChartIdentifier = "Trend Chart";

        /// <summary>
        /// "Bar Chart" list item identifier
        /// </summary>
        public const string BarChartIdentifier = "Bar Chart";

        /// <summary>
        /// "Round Gauge" list item identifier
        /// </summary>
        public const string RoundGaugeIdentifier = "Round Gauge";

        /// <summary>
        /// Text icon resource (using pack syntax)
        /// </summary>
        public const string TextImageSource = "/ToolKit;component/Images/Text.png";

        /// <summary>
        /// Number icon resource (using pack syntax)
        /// </summary>
        public const string NumberImageSource = "/ToolKit;component/Images/Number.png";

        /// <summary>
        /// Text with up down buttons icon resource (using pack syntax)
        /// </summary>
        public const string TextWithUpDownButtonsImageSource = "/ToolKit;component/Images/SpinEdit.png";

        /// <summary>
        /// Trend Chart icon resource (using pack syntax)
        /// </summary>
        public const string TrendChartImageSource = "/ToolKit;component/Images/Trend.png";

        /// <summary>
        /// Bar Chart icon resource (using pack syntax)
        /// </summary>
        public const string BarChartImageSource = "/ToolKit;component/Images/BarChart.png";

        /// <summary>
        /// Round Gauge icon resource (using pack syntax)
        /// </summary>
        public const string RoundGaugeImageSource = "/ToolKit;component/Images/Gauge.png";
        #endregion

        #region Private Fields and Properties

        /// <summary>
        /// Descriptor of the parameter this node offers components for; shared by every descriptor
        /// and toolbox item built here.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Passed on to every descriptor this node creates; the static builders take the factory's
        /// provider instead.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericNode"/> class.
        /// Constructor
        /// </summary>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="paramDescriptor">The param descriptor.</param>
        /// <param name="descriptorProvider">The descriptor provider.</param>
        public NumericNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            // Fixed at construction; every list item and default descriptor is bound to this
            // parameter name.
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
        /// Number icon resource (using pack syntax)
        /// </summary>
        public virtual string ImageSource
        {
            get
                {
                // Enumerated integers are still handled as numbers, so only the icon differs from
                // plain numeric parameters.
                return this._paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor ?
                    "/ToolKit;component/Images/Enum.png" : NumberImageSource;
                }
        }

        /// <summary>
        /// Creates the default control descriptor.  Uses read-write if the parameter is read-write and read-only if the paramter is read-only.
        /// </summary>
        /// <returns>A control descriptor for the new control on the tool.</returns>
        public IControlDescriptor CreateDefaultControlDescriptor()
            {
            // The parameter's own access decides the default, so a read-only parameter never gets
            // an editable control by default.
            return this._paramDescriptor.IsReadOnly ? this.CreateDefaultReadOnlyControlDescriptor() : this.CreateDefaultReadWriteControlDescriptor();
            }

        /// <summary>
        /// Creates the default Read-Only control descriptor.  Always uses read-only.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Read-only text refreshes continuously because the user cannot be editing it.
            return new TextRowDescriptor(this.ToolParameterName, this._paramDescriptor, this._descriptorProvider) { UpdateContinuously = true, ReadOnly = true };
        }

        /// <summary>
        /// Creates the default read write control descriptor.  Always uses read-write.
        /// </summary>
        /// <returns></returns>
        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Editable text does not update continuously, so incoming values do not overwrite what
            // the user is typing.
            return new TextRowDescriptor(this.ToolParameterName, this._paramDescriptor, this._descriptorProvider) { UpdateContinuously = false, ReadOnly = false };
        }

        /// <summary>
        /// Adds the standard numeric read-only list items to a list
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The read-only set leaves out every editable item, including the spin box; gauge and
            // charts are display-only and appear in both sets.
            componentViewModels.Add(BuildTextReadOnlyViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildNumericViewReadOnlyViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildRoundGaugeViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildTrendChartViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildBarChartViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
        }

        /// <summary>
        /// Adds the standard numeric list items to a list (both read-only and read-write).
        /// </summary>
        /// <param name="componentViewModels">The collection of component view models.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Editable items come first, then the read-only ones, then the up/down spin box, gauge
            // and charts; this order is the order of the list shown to the user.
            componentViewModels.Add(BuildTextReadWriteViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildNumericViewReadWriteViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildTextReadOnlyViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildNumericViewReadOnlyViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            // The spin box exists only in the editable set, since its buttons write values.
            componentViewModels.Add(this.BuildTextWithUpDownButtonsViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildRoundGaugeViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildTrendChartViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildBarChartViewModel(this.ToolParameterName, this._paramDescriptor, toolboxItemFactory));
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Static so other node types can offer the same read-only text item; the toolbox item is
        /// disposed by whoever owns the list.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it gets added")]
        internal static ComponentListItemViewModel BuildTextReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // Uses the factory's descriptor provider rather than a node field, which is what lets
            // this method be static.
            TextRowDescriptor viewDescriptor = new TextRowDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider) { UpdateContinuously = true, ReadOnly = true };
            // Read-only text shows the number icon, while editable text uses the text icon.
            return new ComponentListItemViewModel(TextReadOnlyIdentifier, NumberImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, viewDescriptor));
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it gets added")]
        internal static ComponentListItemViewModel BuildTextReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // Same settings as the default read-write descriptor: no continuous update while
            // editable.
            TextRowDescriptor viewDescriptor = new TextRowDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider) { UpdateContinuously = false, ReadOnly = false };
            return new ComponentListItemViewModel(TextReadWriteIdentifier, TextImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, viewDescriptor));
        }

        /// <summary>
        /// Instance method because it uses this node's own descriptor provider rather than the
        /// factory's.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it gets added")]
        private ComponentListItemViewModel BuildTextWithUpDownButtonsViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            // The up/down buttons appear only when the box has focus.
            TextRowDescriptor viewDescriptor = new TextRowDescriptor(
                this.ToolParameterName, this._paramDescriptor, this._descriptorProvider) { UpdateContinuously = false, ReadOnly = false, ShowUpDownButtons = SpinEditTextBox.ShowButtons.WhenFocused };
            return new ComponentListItemViewModel(TextWithUpDownButtonsIdentifier, TextWithUpDownButtonsImageSource, toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, viewDescriptor));
        }

        /// <summary>
        /// The NumericView variant is the "No Grouping" item; the TextRow variants are the grouped
        /// ones.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it gets added")]
        internal static ComponentListItemViewModel BuildNumericViewReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            NumericViewDescriptor viewDescriptor = new NumericViewDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider) { UpdateContinuously = true, ReadOnly = true };
            return new ComponentListItemViewModel(TextReadOnlyNoGroupingIdentifier, NumberImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, viewDescriptor));
        }

        /// <summary>
        /// Editable counterpart of the no-grouping item; like the other editable items it does not
        /// update continuously.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it gets added")]
        internal static ComponentListItemViewModel BuildNumericViewReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            NumericViewDescriptor viewDescriptor = new NumericViewDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider) { UpdateContinuously = false, ReadOnly = false };
            return new ComponentListItemViewModel(TextReadWriteNoGroupingIdentifier, TextImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, viewDescriptor));
        }

        /// <summary>
        /// The gauge takes no read-only flag and is offered in both the read-only and read-write
        /// sets.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed where it gets added")]
        private ComponentListItemViewModel BuildRoundGaugeViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(RoundGaugeIdentifier, RoundGaugeImageSource, toolboxItemFactory.Build(this.ToolParameterName, this._paramDescriptor, new RoundGaugePanelDescriptor(this.ToolParameterName, this._paramDescriptor, this._descriptorProvider)));
        }

        /// <summary>
        /// The trend chart gets its data log provider from the factory's service provider; that
        /// service must be registered before charts are listed.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed by caller.")]
        internal static ComponentListItemViewModel BuildTrendChartViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // The service result is cast straight to DataLogProvider, so a registered service of
            // another type throws InvalidCastException here.
            return new ComponentListItemViewModel(TrendChartIdentifier, TrendChartImageSource,
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor,
                new TrendChartDescriptor(toolParameterName, parameterDescriptor, (DataLogProvider)toolboxItemFactory.GetService(typeof(DataLogProvider)), toolboxItemFactory.DescriptorProvider)));
        }

        /// <summary>
        /// Static like the trend chart builder, so other node types can offer the same bar chart
        /// item.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed by caller.")]
        internal static ComponentListItemViewModel BuildBarChartViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // The bar chart needs only the parameter and the factory's descriptor provider, with
            // no services.
            return new ComponentListItemViewModel(BarChartIdentifier, BarChartImageSource,
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor,
                new BarChartDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider)));
        }
        #endregion
    }
}
