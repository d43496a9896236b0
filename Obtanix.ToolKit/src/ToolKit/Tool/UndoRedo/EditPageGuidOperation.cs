/*
 * Undoes and redoes a navigation button's page assignment for one view: it sets the descriptor's
 * mapping entry for that view to the old or the new page Guid. Entries for other views are not
 * touched.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class EditPageGuidOperation : IChangeOperation
    {
        private readonly NavigationButtonDescriptor _descriptor;
        private readonly BaseView _view;
        private readonly Guid _oldValue;
        private readonly Guid _newValue;

        public EditPageGuidOperation(NavigationButtonDescriptor descriptor, BaseView view, Guid oldValue, Guid newValue)
        {
            _descriptor = descriptor;
            _view = view;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public void Redo()
        {
            _descriptor.ViewToPageGuidMappings[_view] = _newValue;
        }

        public void Undo()
        {
            _descriptor.ViewToPageGuidMappings[_view] = _oldValue;
        }

        public override string ToString()
        {
            return "Change Page";
        }
    }
}
