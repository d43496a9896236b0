/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for CompositeEditorView.xaml
    /// </summary>
    public partial class CompositeEditorView : UserControl
    {
        
        public CompositeEditorView()
        {
            InitializeComponent();
        }
        
    }
}
