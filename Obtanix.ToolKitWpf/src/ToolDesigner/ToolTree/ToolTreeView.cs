using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Shows the tool explorer's tree (of the ToolTreeViewModel in the data context, directly or
    /// through the tool explorer panel or the design tools): each node by its name, with its
    /// selection and expansion kept in the node, and the commands of the selected node in its menu.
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
            ContextMenu = new ContextMenu();
            ContextMenuOpening += ToolTreeViewContextMenuOpening;
        }

        /// <summary>
        /// The menu of the selected node: what it adds below itself, its views imported and its
        /// sharing; and what its parent does with it (insert beside it, delete, move). Only what
        /// the nodes support is offered.
        /// </summary>
        private void ToolTreeViewContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu.Items.Clear();
            if (!(SelectedItem is ToolTreeNode node))
            {
                e.Handled = true;
                return;
            }

            var parent = node.Parent;
            AddMenuItem(node.CreateNewCommandToolTip, node.IsCreateNewSupported, node.CreateNewSubItem);
            AddMenuItem("Add new folder", node.IsCreateNewFolderSupported, node.CreateNewSubFolder);
            AddMenuItem(parent?.CreateInsertBeforeCommandToolTip, parent != null && parent.IsInsertBeforeSupported, () => parent.InsertBefore(node));
            AddMenuItem(parent?.CreateInsertAfterCommandToolTip, parent != null && parent.IsInsertAfterSupported, () => parent.InsertAfter(node));
            AddMenuItem("Delete", parent != null && parent.IsDeleteSupported, () => parent.Delete(node));
            AddMenuItem("Move up", parent != null && parent.IsMoveUpSupported, () => parent.MoveUp(node));
            AddMenuItem("Move down", parent != null && parent.IsMoveDownSupported, () => parent.MoveDown(node));
            AddMenuItem("Import views...", node.IsImportViewsSupported, node.ImportViews);
            AddMenuItem("Share...", node.IsSharingSupported, node.Share);
            e.Handled = ContextMenu.Items.Count == 0;
        }

        private void AddMenuItem(string header, bool supported, System.Action action)
        {
            if (!supported)
            {
                return;
            }
            var menuItem = new MenuItem { Header = header };
            menuItem.Click += (sender, e) => action();
            ContextMenu.Items.Add(menuItem);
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
