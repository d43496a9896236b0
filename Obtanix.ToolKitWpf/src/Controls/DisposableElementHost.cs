using System.Windows;
using System.Windows.Forms.Integration;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// On dispose, this ElementHost detaches its child's SizeChanged handler and clears Child and
    /// Parent.
    /// </summary>
    public class DisposableElementHost : System.Windows.Forms.Integration.ElementHost
    {
        protected override void Dispose(bool disposing)
        {
            if (Child is FrameworkElement childFrameworkElement)
            {
                // The SizeChanged event subscription defined in ElementHost is private, 
                // but its handler is internal.  The created delegate still points to a private 
                // method, but should allow us to unsubscribe when disposing.
                SizeChangedEventHandler sizeChangedEventHandler = (SizeChangedEventHandler)System.Delegate.CreateDelegate(typeof(SizeChangedEventHandler), 
                    this, "childFrameworkElement_SizeChanged");
                childFrameworkElement.SizeChanged -= sizeChangedEventHandler;
            }
            // Child is cleared before base disposal.
            Child = null;
            base.Dispose (disposing);
            Parent = null;
        }
    }
}
