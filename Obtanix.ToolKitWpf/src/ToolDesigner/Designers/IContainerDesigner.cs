/*
 * Extends a designer with operations over the designers it contains: finding a child's designer,
 * copying and pasting control descriptors, changing z-order, selecting and deleting, and grouping
 * change operations.
 */
using System;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    public interface IContainerDesigner : IDesigner
    {
        IContainerDesigner ParentDesigner { get; }

        /// <summary>
        /// Delivers its result through the callback rather than a return value, unlike the
        /// FrameworkElement overload below.
        /// </summary>
        void GetDesignerFor(IControlDescriptor controlDescriptor, Action<Designer> designerCallback);

        Designer GetDesignerFor(FrameworkElement element);

        IControlDescriptor[] Copy();

        bool CanPaste(IControlDescriptor[] descriptors);

        void Paste(IControlDescriptor[] descriptors);

        void SendBackward();

        void BringForward();

        void BringToFront();

        void SendToBack();

        void SelectAll();

        void DeleteCurrentSelection();

        void SetPrimarySelection();

        /// <summary>
        /// Opens a named group that EndAggregatingChangeOperations closes; AddChangeOperation
        /// records single operations.
        /// </summary>
        void BeginAggregatingChangeOperations(string aggregateName);

        void EndAggregatingChangeOperations();

        void AddChangeOperation(IChangeOperation changeOperation);
    }
}
