/*
 * Wraps one tool graph node as an observable tree item with a name, an image key and its own child
 * list. The name is computed by the supplied delegate each time it is read. Any PropertyChanged
 * from the graph node, whatever property it names, is relayed as a change of Name so listeners
 * reread it. The constructor subscribes to the graph node, which must not be null, and Dispose
 * removes that subscription.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class OfflineSettingsEditorTreeNode : IDisposable, INotifyPropertyChanged
    {
        private Func<string> _getName;
        public event PropertyChangedEventHandler PropertyChanged;

        public OfflineSettingsEditorTreeNode(Func<string> getName, IToolGraphNode graphNode, string imageResourceKey)
        {
            _getName = getName;

            GraphNode = graphNode;

            GraphNode.PropertyChanged += GraphNodeChanged;

            ImageResourceKey = imageResourceKey;

            ChildNodes = new ObservableCollection<OfflineSettingsEditorTreeNode>();
        }

        public void Dispose()
        {
            GraphNode.PropertyChanged -= GraphNodeChanged;
        }

        public string ImageResourceKey
        {
            get;
        }

        public string Name
        {
            get
            {
                return _getName();
            }
        }

        public IToolGraphNode GraphNode
        {
            get;
        }

        public ObservableCollection<OfflineSettingsEditorTreeNode> ChildNodes 
        {
            get;
        }

        private void GraphNodeChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged("Name");
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
