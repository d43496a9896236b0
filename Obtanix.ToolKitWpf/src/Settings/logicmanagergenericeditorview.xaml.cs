/*
 * WPF view that joins run-mode selection by reporting the node held in its Tag as the sole
 * selection, whatever mouse event occurred.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    public partial class LogicManagerGenericEditorView : IRunModeSelectable
    {
        public LogicManagerGenericEditorView()
        {
            this.InitializeComponent();
        }

        #region IRunModeSelectable Members

        public event Action<IEnumerable<Node>> SelectedNodesChanged;

        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            // Tag must hold a Node or the cast throws; a null Tag yields a one-element array
            // holding null.
            return new Node[] { (Node)this.Tag };
        }

        #endregion IRunModeSelectable Members
    }
}
