/*
 * Hosts the visual children built from control descriptors, letting callers add, insert at an
 * index or remove them and observe each change through events; the view is disposable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    public interface IContainerView : IDisposable
    {
        event Action<FrameworkElement> VisualChildAdded;

        event Action<FrameworkElement> VisualChildRemoved;

        IEnumerable<FrameworkElement> ChildElements { get; }

        void AddVisualChild(IControlDescriptor descriptor);

        void InsertVisualChild(IControlDescriptor controlDescriptor, int index);

        void RemoveVisualChild(IControlDescriptor descriptor);
    }
}
