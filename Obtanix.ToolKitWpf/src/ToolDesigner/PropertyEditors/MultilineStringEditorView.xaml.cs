/*
 * Code-behind for a user control that only loads its XAML-defined content in the constructor and
 * adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for MultilineStringEditorView.xaml
    /// </summary>
    public partial class MultilineStringEditorView : UserControl
    {
        public MultilineStringEditorView()
        {
            InitializeComponent();
        }
    }
}
