/*
 * Wires the standard WPF Cut, Copy, Paste, Delete and SelectAll commands to the designers chosen
 * through the selection service. Copy and delete act once per distinct parent container of the
 * topmost selected designers, so a child whose ancestor is also selected is not handled twice.
 * Copy output goes to ToolKitClipboard, and paste reads it back into a target container chosen
 * from the primary selection. Cut, Delete and Paste group their changes under one labelled
 * aggregated change operation on a single container designer. The five bindings are built in the
 * constructor and registered or unregistered through the base adapter's AddCommandBindings and
 * RemoveCommandBindings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    internal class CutCopyPaste : BaseCommandsAdapter
    {
        private readonly SelectionService _selectionService;
        /// <summary>
        /// Used as the paste and select-all target whenever there is no primary selection.
        /// </summary>
        private readonly ContainerDesigner _defaultPasteDesigner;

        /// <summary>
        /// These fields are set to null by Dispose, and the properties below build fresh bindings
        /// with the same handlers on their next access.
        /// </summary>
        private RelayCommandBinding _cutCommandBinding;
        private RelayCommandBinding _copyCommandBinding;
        private RelayCommandBinding _pasteCommandBinding;
        private RelayCommandBinding _deleteCommandBinding;
        private RelayCommandBinding _selectAllCommandBinding;

        internal CutCopyPaste(Window window, SelectionService selectionService, ContainerDesigner defaultPasteDesigner)
            : base(window)
        {
            _selectionService = selectionService;
            _defaultPasteDesigner = defaultPasteDesigner;

            _cutCommandBinding = new RelayCommandBinding(ApplicationCommands.Cut, Cut, CanCut);
            _copyCommandBinding = new RelayCommandBinding(ApplicationCommands.Copy, Copy, CanCopy);
            _pasteCommandBinding = new RelayCommandBinding(ApplicationCommands.Paste, Paste, CanPaste);
            _deleteCommandBinding = new RelayCommandBinding(ApplicationCommands.Delete, Delete, CanExecute);
            _selectAllCommandBinding = new RelayCommandBinding(ApplicationCommands.SelectAll, SelectAll);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (CutCommandBinding == null)
                return;

            CutCommandBinding.Dispose();
            CopyCommandBinding.Dispose();
            PasteCommandBinding.Dispose();
            DeleteCommandBinding.Dispose();
            SelectAllCommandBinding.Dispose();

            // With the fields cleared, a later AddCommandBindings call gets new bindings from the
            // properties instead of the disposed ones.
            _cutCommandBinding = null;
            _copyCommandBinding = null;
            _pasteCommandBinding = null;
            _deleteCommandBinding = null;
            _selectAllCommandBinding = null;
        }

        public RelayCommandBinding CutCommandBinding
        {
            // Each property returns the stored binding, or creates it with the same command,
            // handler and can-execute pair the constructor uses and stores it.
            get { return _cutCommandBinding ?? (_cutCommandBinding = new RelayCommandBinding(ApplicationCommands.Cut, Cut, CanCut)); }
        }

        public RelayCommandBinding CopyCommandBinding
        {
            get { return _copyCommandBinding ?? (_copyCommandBinding = new RelayCommandBinding(ApplicationCommands.Copy, Copy, CanCopy)); }
        }

        public RelayCommandBinding PasteCommandBinding
        {
            get { return _pasteCommandBinding ?? (_pasteCommandBinding = new RelayCommandBinding(ApplicationCommands.Paste, Paste, CanPaste)); }
        }

        public RelayCommandBinding DeleteCommandBinding
        {
            get { return _deleteCommandBinding ?? (_deleteCommandBinding = new RelayCommandBinding(ApplicationCommands.Delete, Delete, CanExecute)); }
        }

        public RelayCommandBinding SelectAllCommandBinding
        {
            get { return _selectAllCommandBinding ?? (_selectAllCommandBinding = new RelayCommandBinding(ApplicationCommands.SelectAll, SelectAll)); }
        }

        internal override void AddCommandBindings()
        {
            AddCommandBinding(CutCommandBinding);
            AddCommandBinding(CopyCommandBinding);
            AddCommandBinding(PasteCommandBinding);
            AddCommandBinding(DeleteCommandBinding);
            AddCommandBinding(SelectAllCommandBinding);
        }

        internal override void RemoveCommandBindings()
        {
            RemoveCommandBinding(CutCommandBinding);
            RemoveCommandBinding(CopyCommandBinding);
            RemoveCommandBinding(PasteCommandBinding);
            RemoveCommandBinding(DeleteCommandBinding);
            RemoveCommandBinding(SelectAllCommandBinding);
        }

        /// <summary>
        /// True only when at least one node is selected and none of the selected nodes is a Page.
        /// Delete uses it directly, and CanCut and CanCopy build on it.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _selectionService.SelectionCount > 0 &&
                   _selectionService.CurrentSelection.FirstOrDefault(node => node is Page) == null;
        }

        public bool CanCut(object parameter)
        {
            // CanCopy already includes CanExecute, so the result is that of CanCopy alone.
            return CanExecute(null) && CanCopy(null);
        }

        public void Cut(object parameter)
        {
            var containerDesigner = _selectionService.PrimarySelectionDesigner.ParentDesigner;
            // The label gets a plural "s" when more than one designer is selected, for example
            // "Cut components" for two selected controls. Copying before deleting lets the
            // clipboard capture the descriptors while they still exist. Both steps are grouped on
            // the primary selection's parent, even when the deletions span several parents.
            containerDesigner.BeginAggregatingChangeOperations("Cut component" + (_selectionService.CurrentSelectedDesigners.Count() > 1 ? "s" : ""));
            Copy(null);
            DeleteSelections();
            containerDesigner.EndAggregatingChangeOperations();
        }

        public bool CanCopy(object parameter)
        {
            // Adds one rule on top of CanExecute: a selection that contains a
            // ToolPropertiesPanelDescriptor cannot be copied or cut.
            return CanExecute(null) &&
                   !_selectionService.CurrentSelection.Any(node => node is ToolPropertiesPanelDescriptor);
        }

        public void Copy(object parameter)
        {
            // The clipboard is cleared first, so if no container returns descriptors it stays
            // empty and CanPaste later reports false.
            ToolKitClipboard.Clear();

            var controlDescriptors = new System.Collections.Generic.List<IControlDescriptor>();
            // Each distinct parent container contributes whatever its own Copy returns, and the
            // results are joined in the order the parents were first found.
            foreach (var containerDesigner in GetSelectionParentDesigners())
            {
                controlDescriptors.AddRange(containerDesigner.Copy());
            }

            if (controlDescriptors.Count > 0)
            {
                var data = controlDescriptors.ToArray();
                // The multiple flag records whether more than one designer was selected. Paste
                // later reads it back to choose the plural label.
                ToolKitClipboard.SetData(new ClipboardData(data, _selectionService.CurrentSelectedDesigners.Count() > 1));
            }
        }

        public bool CanPaste(object parameter)
        {
            // Chooses the target the same way GetPasteTarget does, but returns false, not null,
            // when a non-container primary selection has no parent.
            if (!ToolKitClipboard.ContainsData())
                return false;

            var graphNodes = ToolKitClipboard.GetGraphNodes();
            if (!CanPaste(graphNodes))
                return false;

            // Every node passed the IControlDescriptor check in the overload below, so each cast
            // succeeds.
            var controlDescriptors = graphNodes.Select(node => (IControlDescriptor) node).ToArray();
            if (_selectionService.PrimarySelection == null)
                return _defaultPasteDesigner.CanPaste(controlDescriptors);
            if (_selectionService.PrimarySelectionDesigner is IContainerDesigner)
                return ((IContainerDesigner) _selectionService.PrimarySelectionDesigner).CanPaste(controlDescriptors);
            return _selectionService.PrimarySelectionDesigner.ParentDesigner != null && _selectionService.PrimarySelectionDesigner.ParentDesigner.CanPaste(controlDescriptors);
        }

        private bool CanPaste(IToolGraphNode[] toolGraphNodes)
        {
            // A null or empty array is rejected here. Otherwise All would return true for an empty
            // array.
            if (toolGraphNodes == null || toolGraphNodes.Length == 0)
                return false;

            return toolGraphNodes.All(node => node is IControlDescriptor);
        }

        public void Paste(object parameter)
        {
            // The target is resolved before the clipboard is read. A null or empty descriptor
            // array ends the paste before any change operation is opened.
            var pasteTarget = GetPasteTarget();
            var controlDescriptors = ToolKitClipboard.GetControlDescriptors();
            if (controlDescriptors == null)
                return;

            if (controlDescriptors.Length == 0)
                return;

            pasteTarget.BeginAggregatingChangeOperations("Paste component" + (ToolKitClipboard.ContainsMultipleControlDescriptors() ? "s" : ""));
            pasteTarget.Paste(controlDescriptors);
            pasteTarget.EndAggregatingChangeOperations();
            // Called only after the aggregated operation has ended, with the target's graph node
            // and the pasted descriptors.
            PasteAdapter.FinishPasteOperation(pasteTarget.GraphNode, controlDescriptors);
        }

        public void Delete(object parameter)
        {
            // Same grouping as Cut but without the copy step. The primary selection's parent owns
            // the aggregated operation.
            var containerDesigner = _selectionService.PrimarySelectionDesigner.ParentDesigner;
            containerDesigner.BeginAggregatingChangeOperations("Delete component" + (_selectionService.CurrentSelectedDesigners.Count() > 1 ? "s" : ""));
            DeleteSelections();
            containerDesigner.EndAggregatingChangeOperations();
        }

        public void SelectAll(object parameter)
        {
            // For example, when a non-container control is selected, this selects every control in
            // its parent container.
            GetPasteTarget().SelectAll();
        }

        private void DeleteSelections()
        {
            // Each distinct parent deletes its own current selection once.
            foreach (var containerDesigner in GetSelectionParentDesigners())
            {
                containerDesigner.DeleteCurrentSelection();
            }
        }

        /// <summary>
        /// Collects distinct parents in order of first appearance, using List.Contains. For
        /// example, topmost designers A and B in container P and C in container Q give [P, Q].
        /// </summary>
        private IContainerDesigner[] GetSelectionParentDesigners()
        {
            var containerDesigners = new System.Collections.Generic.List<IContainerDesigner>();
            foreach (var designer in GetTopmostSelectedDesigners())
            {
                IContainerDesigner containerDesigner = designer.ParentDesigner;
                if (!containerDesigners.Contains(containerDesigner))
                    containerDesigners.Add(containerDesigner);
            }
            return containerDesigners.ToArray();
        }

        /// <summary>
        /// Drops any selected designer that has a selected ancestor. For example, with panel X and
        /// button Y inside X both selected, only X is kept.
        /// </summary>
        private System.Collections.Generic.List<Designer> GetTopmostSelectedDesigners()
        {
            var selectedDesigners = new System.Collections.Generic.List<Designer>();

            foreach (var selectedDesigner in _selectionService.CurrentSelectedDesigners)
            {
                if (!IsParentTreeSelected(selectedDesigner, _selectionService.CurrentSelectedDesigners))
                    selectedDesigners.Add(selectedDesigner);
            }

            return selectedDesigners;
        }

        /// <summary>
        /// Walks the ParentDesigner chain upward, comparing by reference, until an ancestor matches
        /// or the chain ends at null. Each parent is cast to Designer for the next step.
        /// </summary>
        private bool IsParentTreeSelected(Designer designer, Designer[] selectedDesigners)
        {
            if (designer.ParentDesigner == null)
                return false;
            if (Array.Exists(selectedDesigners, selectedDesigner => (object) selectedDesigner == designer.ParentDesigner))
                return true;
            return IsParentTreeSelected((Designer) designer.ParentDesigner, selectedDesigners);
        }

        /// <summary>
        /// With no primary selection the default designer is used. A non-container primary
        /// selection yields its parent, which may be null. A container primary selection is used
        /// itself.
        /// </summary>
        private IContainerDesigner GetPasteTarget()
        {
            if (_selectionService.PrimarySelection == null)
                return _defaultPasteDesigner;
            if (!(_selectionService.PrimarySelectionDesigner is IContainerDesigner))
                return _selectionService.PrimarySelectionDesigner.ParentDesigner;
            return (IContainerDesigner) _selectionService.PrimarySelectionDesigner;
        }
    }
}
