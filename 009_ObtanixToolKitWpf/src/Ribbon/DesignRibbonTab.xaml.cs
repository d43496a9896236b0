namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for DesignRibbonTab.xaml
    /// </summary>
    public partial class DesignRibbonTab
    {
        /// <summary>
        /// The tab's groups are declared entirely in XAML.
        /// </summary>
        public DesignRibbonTab()
        {
            InitializeComponent();
        }
    }
}
