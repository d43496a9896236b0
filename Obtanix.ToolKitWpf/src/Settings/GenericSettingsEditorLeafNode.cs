using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// A setting in the settings tree of a generic settings editor panel: the row view model that
    /// shows and edits its value. When the row is selected (e.g. by a search), the node is
    /// selected and the tree is asked to bring it into view by its full path.
    /// </summary>
    public class GenericSettingsEditorLeafNode : TreeNode
    {
        private readonly Action<string> _navigate;
        private bool _isEditing;
        private bool _includedInFiltering = true;

        public GenericSettingsEditorLeafNode(string name, TreeNode parent, DataGridRowDescriptorViewModel rowDescriptorViewModel, Action<string> navigate)
            : base(name, parent)
        {
            RowDescriptorViewModel = rowDescriptorViewModel;
            _navigate = navigate;
            RowDescriptorViewModel.PropertyChanged += RowDescriptorViewModelPropertyChanged;
        }

        public DataGridRowDescriptorViewModel RowDescriptorViewModel { get; }

        /// <summary>
        /// Whether the value of the setting is being edited in the tree.
        /// </summary>
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                _isEditing = value;
                SignalPropertyChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Whether the setting passes the filter the tree is shown with.
        /// </summary>
        public bool IncludedInFiltering
        {
            get { return _includedInFiltering; }
            set
            {
                _includedInFiltering = value;
                SignalPropertyChanged(nameof(IncludedInFiltering));
            }
        }

        /// <summary>
        /// The names of the nodes from below the (hidden) root down to this one, separated by
        /// backslashes.
        /// </summary>
        public string FullPath
        {
            get
            {
                var names = new List<string>();
                for (TreeNode node = this; node?.Parent != null; node = node.Parent)
                {
                    names.Insert(0, node.Name);
                }
                return string.Join("\\", names);
            }
        }

        private void RowDescriptorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataGridRowDescriptorViewModel.IsSelected) && RowDescriptorViewModel.IsSelected)
            {
                IsSelected = true;
                _navigate?.Invoke(FullPath);
            }
        }
    }
}
