using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// The tool explorer's tree: the tool's properties, its devices, its online views and its
    /// settings editors. It follows the designer: a control selected in a designer is selected
    /// (and shown) in the tree, and one deselected there is deselected here.
    /// </summary>
    public class ToolTreeViewModel : IDisposable
    {
        private ToolKitSelectionService _toolKitSelectionService;

        public ToolTreeViewModel(ToolTreeFactory toolTreeFactory, ToolKitSelectionService toolKitSelectionService, IUserInteraction userInteraction)
        {
            UserInteraction = userInteraction;
            RootNodes = new ObservableCollection<ToolTreeNode>
            {
                toolTreeFactory.CreateToolPropertiesTreeNode(),
                toolTreeFactory.CreateDevicesTreeNode(),
                toolTreeFactory.CreateOnlineViewsTreeNode(),
                toolTreeFactory.CreateSettingsEditorsTreeNode()
            };
            SetToolKitSelectionService(toolKitSelectionService);
        }

        public ObservableCollection<ToolTreeNode> RootNodes { get; }

        public IUserInteraction UserInteraction { get; }

        /// <summary>
        /// Follows the selections of another selection service from now on.
        /// </summary>
        public void SetToolKitSelectionService(ToolKitSelectionService toolKitSelectionService)
        {
            if (_toolKitSelectionService != null)
            {
                _toolKitSelectionService.UserSelectionInDesignerChanged -= UserSelectionInDesignerChanged;
            }
            _toolKitSelectionService = toolKitSelectionService;
            if (_toolKitSelectionService != null)
            {
                // Subscribing replays the current selections.
                _toolKitSelectionService.UserSelectionInDesignerChanged += UserSelectionInDesignerChanged;
            }
        }

        public void Dispose()
        {
            SetToolKitSelectionService(null);
            foreach (var rootNode in RootNodes)
            {
                rootNode.Dispose();
            }
            RootNodes.Clear();
        }

        /// <summary>
        /// Each path runs from its view (on top) down to the control; the node of each view is
        /// found below the roots and walks the path down.
        /// </summary>
        private void UserSelectionInDesignerChanged(ICollection<Stack<IToolGraphNode>> selected, ICollection<Stack<IToolGraphNode>> deselected)
        {
            foreach (var rootNode in RootNodes)
            {
                rootNode.UserSelectionInDesignerChanged();
            }
            foreach (var selectionStack in deselected)
            {
                ForEachViewNode(viewNode => viewNode.Deselect(Copy(selectionStack)));
            }
            foreach (var selectionStack in selected)
            {
                ForEachViewNode(viewNode => viewNode.SynchronizeSelection(Copy(selectionStack)));
            }
        }

        private void ForEachViewNode(Func<IDesignerSelection, bool> action)
        {
            foreach (var viewNode in RootNodes.SelectMany(rootNode => rootNode.ChildNodes).OfType<IDesignerSelection>().ToList())
            {
                if (action(viewNode))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A copy in the same order (walking a path takes nodes off it).
        /// </summary>
        private static Stack<IToolGraphNode> Copy(Stack<IToolGraphNode> stack)
        {
            return new Stack<IToolGraphNode>(new Stack<IToolGraphNode>(stack));
        }
    }
}
