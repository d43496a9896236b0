namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// This custom control interacts with SelectionAdorners to allow the user to move a
    /// Widget within a container.
    /// </summary>
    public partial class RepositionThumb
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositionThumb"/> class.
        /// </summary>
        public RepositionThumb()
        {
            // Loads the XAML part; the size of this thumb sets the drag adorner's size and the
            // vertical offset in ContainerSelectionAdorner.
            InitializeComponent();
        }

        #endregion
    }
}
