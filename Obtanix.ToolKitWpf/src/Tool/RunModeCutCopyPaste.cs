using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.ToolDesigner;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Cut, copy, paste and delete for nodes selected in the current page's data grid while the
    /// tool runs.
    /// </summary>
    class RunModeCutCopyPaste : BaseCommandsAdapter
    {
        #region Variables...

        private readonly IRunModeSelectionService _selectionService;
        private readonly QuickToolService _quickToolService;
        private RelayCommandBinding _cutCommandBinding;
        private RelayCommandBinding _copyCommandBinding;
        private RelayCommandBinding _pasteCommandBinding;
        private RelayCommandBinding _deleteCommandBinding;

        #endregion

        #region Constructor

        /// <summary>
        /// The selection service is taken once here; later changes to the service's
        /// SelectionService are not picked up.
        /// </summary>
        internal RunModeCutCopyPaste(Window window, QuickToolService quickToolService) : base(window, false)
        {
            _quickToolService = quickToolService;
            _selectionService = _quickToolService.SelectionService;
        }

        #endregion

        #region Commands...

        /// <summary>
        /// Bindings are created lazily; if the cut binding was never created, bindings were never
        /// added and there is nothing to remove.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (CutCommandBinding == null) return;

            // Bindings are removed from the window before they are disposed and cleared.
            RemoveCommandBindings();
            _cutCommandBinding?.Dispose();
            _copyCommandBinding?.Dispose();
            _pasteCommandBinding?.Dispose();
            _deleteCommandBinding?.Dispose();
            _cutCommandBinding = null;
            _copyCommandBinding = null;
            _pasteCommandBinding = null;
            _deleteCommandBinding = null;
        }

        public Page CurrentPage => _quickToolService.CurrentPage;

        /// <summary>
        /// Gets the current page editable node.
        /// DataGrid is the only editable node currently. If current page contains
        /// any children that are of type DataGrint, then return that child node
        /// else will return null.
        /// </summary>
        /// <value>
        /// The current page editable node.
        /// </value>
        private IToolGraphNode CurrentPageEditableNode
        {
            get
            {
                // The first data grid child of the page is the only node these commands act on; a
                // page without one disables them all.
                if (((Node)CurrentPage).Children.Any(child => child is DataGridDescriptor))
                    return ((Node)CurrentPage).Children.FirstOrDefault(child => child is DataGridDescriptor);
                return null;
            }
        }

        /// <summary>
        /// Gets the cut command.
        /// </summary>
        /// <value>
        /// The cut command.
        /// </value>
        public RelayCommandBinding CutCommandBinding
        {
            get
            {
                // Created on first use and reused, so adding and removing always involve the same
                // binding instance.
                return _cutCommandBinding ??
                    (_cutCommandBinding = new RelayCommandBinding(ApplicationCommands.Cut, Cut, CanCut));
            }
        }

        /// <summary>
        /// Gets the copy command.
        /// </summary>
        /// <value>
        /// The copy command.
        /// </value>
        public RelayCommandBinding CopyCommandBinding
        {
            get { return _copyCommandBinding ??
                    (_copyCommandBinding = new RelayCommandBinding(ApplicationCommands.Copy, Copy, CanCopy)); }
        }

        /// <summary>
        /// Gets the paste command.
        /// </summary>
        /// <value>
        /// The paste command.
        /// </value>
        public RelayCommandBinding PasteCommandBinding
        {
            get { return _pasteCommandBinding ??
                    (_pasteCommandBinding = new RelayCommandBinding(ApplicationCommands.Paste, Paste, CanPaste)); }
        }

        /// <summary>
        /// Gets the delete command.
        /// </summary>
        /// <value>
        /// The delete command.
        /// </value>
        public RelayCommandBinding DeleteCommandBinding
        {
            get { return _deleteCommandBinding ??
                    (_deleteCommandBinding = new RelayCommandBinding(ApplicationCommands.Delete, Delete, CanDelete)); }
        }

        #endregion

        #region Command Support Methods...


        #region Command Bindings

        /// <summary>
        /// Adds the command bindings that are supported by this class
        /// </summary>
		internal override void AddCommandBindings()
        {
            AddCommandBinding(CutCommandBinding);
            AddCommandBinding(CopyCommandBinding);
            AddCommandBinding(PasteCommandBinding);
            AddCommandBinding(DeleteCommandBinding);
        }

        /// <summary>
        /// Removes the command bindings that are supported by this class
        /// </summary>
		internal override void RemoveCommandBindings()
        {
            RemoveCommandBinding(CutCommandBinding);
            RemoveCommandBinding(CopyCommandBinding);
            RemoveCommandBinding(PasteCommandBinding);
            RemoveCommandBinding(DeleteCommandBinding);
        }

        #endregion

        #region Delete support

        /// <summary>
        /// Gets a value indicating whether this instance can perform action with selected nodes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can perform action with selected nodes; otherwise, <c>false</c>.
        /// </value>
        private bool CanPerformActionWithSelectedNodes
        {
            get
            {
                // Needs at least one selected node, a current page and a data grid on it.
                if (_selectionService.SelectedCount == 0 || CurrentPage == null) return false;
                return CurrentPageEditableNode != null;
            }
        }

        /// <summary>
        /// Determines whether this instance can delete children. 
        /// <seealso cref="IRunModeSelectionService"/>
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// <c>true</c> if this instance can delete children; otherwise, <c>false</c>.
        /// </returns>
        private bool CanDelete(object obj)
        {
            if (!CanPerformActionWithSelectedNodes)
                return false;
            return CurrentPageEditableNode.CanRemoveChildren(_selectionService.SelectedNodes);
        }

        /// <summary>
        /// Deletes the children based on selected nodes.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Delete(object obj)
        {
            if (CanDelete(null))
            {
                // Every selected node is removed from the grid, and the selection is cleared
                // afterwards so it holds no removed nodes.
                foreach (Node node in _selectionService.SelectedNodes)
                {
                    CurrentPageEditableNode.RemoveChild(node);
                }
                _selectionService.ClearAllSelections();
            }
        }

        #endregion

        #region Paste Support

        /// <summary>
        /// Determines whether [can paste] [the specified obj].
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// <c>true</c> if this instance can perform paste; otherwise, <c>false</c>.
        /// </returns>
        public bool CanPaste(object obj)
        {
            //checks the clipboard for any data, then checks if graph nodes are valid 
            if (!ToolKitClipboard.ContainsData()) return false;

            // Pasting is refused when the clipboard holds no nodes or an empty array.
            IToolGraphNode[] graphNodes = ToolKitClipboard.GetGraphNodes();
            if (CurrentPage == null || CurrentPageEditableNode == null || graphNodes == null || graphNodes.Length == 0)
                return false;

            // Each node needs to be able to be children via paste
            foreach (IToolGraphNode node in graphNodes)
            {
                // One node the grid cannot accept disables the whole paste, so a paste is never
                // partial.
                if (!CurrentPageEditableNode.CanPasteChild(node))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Performs paste.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Paste(object obj)
        {
            if (CanPaste(null))
            {
                // Paste each node
                foreach (IToolGraphNode node in ToolKitClipboard.GetGraphNodes())
                {
                    // Each paste inserts a fresh deep copy, so pasting the same clipboard twice
                    // gives independent nodes.
                    CurrentPageEditableNode.PasteChild(node.DeepCopy<IToolGraphNode>());
                }
            }
        }

        #endregion

        #region Copy

        /// <summary>
        /// Determines whether we can perform copy.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// <c>true</c> if this instance can perform copy; otherwise, <c>false</c>.
        /// </returns>
        private bool CanCopy(object obj)
        {
            // We need something selected to copy and an editable node
            return CanPerformActionWithSelectedNodes;
        }

        /// <summary>
        /// Perform copy.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Copy(object obj)
        {
            if (CanCopy(null))
            {
                // The previous clipboard content is dropped even if no new nodes are set
                // afterwards.
                ToolKitClipboard.Clear();
                var newSelectNodeList = new System.Collections.Generic.List<IToolGraphNode>();

                foreach (Node node in _selectionService.SelectedNodes)
                {
                    // Copies are stored rather than the live nodes, so later edits or deletion do
                    // not change the clipboard.
                    newSelectNodeList.Add(node.DeepCopy<IToolGraphNode>());
                }

                // put the new list on the clipboard
                if (newSelectNodeList.Count > 0)
                {
                    // The second argument is true only when more than one node is copied.
                    ToolKitClipboard.SetData(new ClipboardData(newSelectNodeList.ToArray(), (newSelectNodeList.Count > 1)));
                }
            }
        }

        #endregion

        #region Cut

        /// <summary>
        /// Determines whether this instance can perform cut.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// <c>true</c> if this instance can perform cut; otherwise, <c>false</c>.
        /// </returns>
        private bool CanCut(object obj)
        {
            // Cut needs both a removable selection and a copyable one.
            return CanDelete(null) && CanCopy(null);
        }

        /// <summary>
        /// Performs a cut.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Cut(object obj)
        {
            if (CanCut(null))
            {
                // Copy must run before Delete, because Delete clears the selection that Copy
                // reads.
                Copy(null);
                Delete(null);
            }
        }

        #endregion

        #endregion
    }
}
