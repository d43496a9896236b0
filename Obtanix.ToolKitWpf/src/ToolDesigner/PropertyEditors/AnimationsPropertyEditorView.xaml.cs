/*
 * Code-behind for a CustomWindow-derived dialog window; its constructor only loads the
 * XAML-defined content, and no other logic lives here.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for AnimationsPropertyEditorView.xaml
    /// </summary>
    public partial class AnimationsPropertyEditorView : CustomWindow
    {
        #region constructors

        public AnimationsPropertyEditorView()
        {
            InitializeComponent();
        }

        #endregion constructors
    }
}
