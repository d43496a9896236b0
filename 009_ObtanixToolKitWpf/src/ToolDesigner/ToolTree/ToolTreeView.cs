using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Shows the tool explorer's tree (of the ToolTreeViewModel in the data context, directly or
    /// through the tool explorer panel or the design tools): each node by its name, with its
    /// selection and expansion kept in the node.
    /// </summary>
    public class ToolTreeView : TreeView
    {
        public ToolTreeView()
        {
            var nameFactory = new FrameworkElementFactory(typeof(TextBlock));
            nameFactory.SetBinding(TextBlock.TextProperty, new Binding(nameof(ToolTreeNode.Name)));
            nameFactory.SetBinding(ToolTipProperty, new Binding(nameof(ToolTreeNode.ToolTip)));
            ItemTemplate = new HierarchicalDataTemplate(typeof(ToolTreeNode))
            {
                ItemsSource = new Binding(nameof(ToolTreeNode.ChildNodes)),
                VisualTree = nameFactory
            };

            var itemStyle = new Style(typeof(TreeViewItem));
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding(nameof(ToolTreeNode.IsSelected)) { Mode = BindingMode.TwoWay }));
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(ToolTreeNode.IsExpanded)) { Mode = BindingMode.TwoWay }));
            ItemContainerStyle = itemStyle;

            DataContextChanged += ToolTreeViewDataContextChanged;
        }

        private void ToolTreeViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ToolTreeViewModel toolTreeViewModel = null;
            switch (e.NewValue)
            {
                case ToolTreeViewModel viewModel:
                    toolTreeViewModel = viewModel;
                    break;
                case ToolExplorerPanelViewModel toolExplorerPanelViewModel:
                    toolTreeViewModel = toolExplorerPanelViewModel.ToolTreeViewModel;
                    break;
                case DesignToolsViewModel designToolsViewModel:
                    toolTreeViewModel = designToolsViewModel.ToolExplorerPanelViewModel?.ToolTreeViewModel;
                    break;
            }
            ItemsSource = toolTreeViewModel?.RootNodes;
        }
    }
}
