using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The logic manager of a quick tool page, edited in place through its edit panel: Apply writes
    /// the edited logic to the device, Revert shows the device's logic again.
    /// </summary>
    public partial class LogicManagerEditor : IRunModeSelectable
    {
        public LogicManagerEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicking the editor selects its logic manager.
        /// </summary>
        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            return new[] { (Node)Tag };
        }

        /// <summary>
        /// Part of IRunModeSelectable; the editor's selection is always its one node.
        /// </summary>
        public event System.Action<IEnumerable<Node>> SelectedNodesChanged
        {
            add { }
            remove { }
        }

        private LogicManagerEditorViewModel ViewModel => DataContext as LogicManagerEditorViewModel;

        private void _applyButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }
            // A delay still being typed is taken into the edited logic first.
            _editPanel.CommitPendingEdits();
            if (viewModel.CanApply)
            {
                viewModel.Apply();
            }
        }

        private void _revertButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.Revert();
        }
    }
}
