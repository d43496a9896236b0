/*
 * Wraps a graph Node as a tree-view item whose display name comes from a supplied delegate, and
 * raises a Name change whenever any property of that graph node changes, so bound views can
 * refresh the label.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class OfflineSettingsEditorTreeNode : IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        private Func<string> _getName;

        public OfflineSettingsEditorTreeNode(Func<string> getName, Node graphNode, string imageSource)
        {
            _getName = getName;
            GraphNode = graphNode;
            // The graph node now holds a reference to this item until Dispose removes the handler,
            // so discarded items should be disposed.
            GraphNode.PropertyChanged += GraphNodeChanged;
            ImageSource = imageSource;
            ChildNodes = new ObservableCollection<OfflineSettingsEditorTreeNode>();
        }

        public void Dispose()
        {
            GraphNode.PropertyChanged -= GraphNodeChanged;
        }

        #region properties

        public string ImageSource { get; private set; }
        /// <summary>
        /// The delegate runs on every read and nothing is cached.
        /// </summary>
        public string Name { get { return _getName.Invoke(); } }
        public Node GraphNode { get; private set; }
        public ObservableCollection<OfflineSettingsEditorTreeNode> ChildNodes { get; private set; }
        #endregion

        private void GraphNodeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every graph-node change, whatever its property name, is reported as a Name change.
            this.SignalPropertyChanged(() => Name);
        }

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        #endregion
    }
}
