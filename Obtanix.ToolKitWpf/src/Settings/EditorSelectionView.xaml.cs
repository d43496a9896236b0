using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for EditorSelectionView.xaml
    /// </summary>
    public partial class EditorSelectionView : CustomWindow
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public EditorSelectionView()
        {
            // Builds the window from its XAML; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
