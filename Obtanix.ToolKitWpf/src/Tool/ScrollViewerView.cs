/*
 * A scroll viewer whose Dispose clears its own bindings and those of its content, then releases
 * the content's data context and disposes the content itself when it is disposable.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class ScrollViewerView : ScrollViewer, System.IDisposable
    {
        private bool _isDisposed = false;

        public ScrollViewerView()
        {
        }

        public virtual void Dispose()
        {
            // The flag turns every Dispose call after the first into a no-op.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            BindingOperations.ClearAllBindings(this);

            // Content that is not a FrameworkElement is left untouched.
            if (this.Content is FrameworkElement contentFrameworkElement)
            {
                BindingOperations.ClearAllBindings(contentFrameworkElement);
                WpfPresentationFactoryBase.DisposeDataContext(contentFrameworkElement);

                if (contentFrameworkElement is System.IDisposable dContent)
                {
                    dContent.Dispose();
                }
            }
        }
    }
}
