using System.ComponentModel.Design;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// The commands of design mode for the main window: undo and redo, cut, copy, paste and
    /// delete, moving and resizing with the keyboard, bringing forward and sending back, and
    /// aligning. The keyboard bindings (editing and moving) are taken off the window while a text
    /// of the designer is edited, so the keys reach the text box.
    /// </summary>
    public class DesignCommandsAdapter : BaseCommandsAdapter
    {
        private readonly UndoRedo _undoRedo;
        private readonly CutCopyPaste _cutCopyPaste;
        private readonly MoveResize _moveResize;
        private readonly ZIndexer _zIndexer;
        private readonly ComponentAligner _componentAligner;

        /// <param name="window">The window the designer is in.</param>
        /// <param name="selectionService">The selection of the designer.</param>
        /// <param name="pageDesigner">The designer of the page: where pasted controls go when no container is selected.</param>
        /// <param name="pagesViewModel">The pages whose change history is undone and redone.</param>
        /// <param name="designEnvironment">The design environment the commands belong to.</param>
        /// <param name="serviceContainer">The application's services.</param>
        /// <param name="userInteraction">Tells the user when an undo or redo fails.</param>
        public DesignCommandsAdapter(Window window, SelectionService selectionService, PageDesigner pageDesigner, PagesViewModel pagesViewModel,
            DesignEnvironment designEnvironment, IServiceContainer serviceContainer, IUserInteraction userInteraction)
            : base(window)
        {
            _undoRedo = new UndoRedo(window, pagesViewModel, userInteraction);
            _cutCopyPaste = new CutCopyPaste(window, selectionService, pageDesigner);
            _moveResize = new MoveResize(window, selectionService);
            _zIndexer = new ZIndexer(window, selectionService);
            _componentAligner = new ComponentAligner(window, selectionService);
            AddCommandBindings();
        }

        internal override void AddCommandBindings()
        {
            _undoRedo.AddCommandBindings();
            _zIndexer.AddCommandBindings();
            _componentAligner.AddCommandBindings();
            AddKeyboardCommandBindings();
        }

        internal override void RemoveCommandBindings()
        {
            _undoRedo.RemoveCommandBindings();
            _zIndexer.RemoveCommandBindings();
            _componentAligner.RemoveCommandBindings();
            RemoveKeyboardCommandBindings();
        }

        public void AddKeyboardCommandBindings()
        {
            _cutCopyPaste.AddCommandBindings();
            _moveResize.AddCommandBindings();
        }

        public void RemoveKeyboardCommandBindings()
        {
            _cutCopyPaste.RemoveCommandBindings();
            _moveResize.RemoveCommandBindings();
        }

        public override void Dispose()
        {
            base.Dispose();
            _undoRedo.Dispose();
            _cutCopyPaste.Dispose();
            _moveResize.Dispose();
            _zIndexer.Dispose();
            _componentAligner.Dispose();
        }
    }
}
