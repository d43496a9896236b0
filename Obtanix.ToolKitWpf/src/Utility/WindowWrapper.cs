using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using API = System.Windows.Forms;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// Wrappers a WPF window into a form that is usable by C# property grid and its editors, 
    /// and the SuperGrid's GridOptions class.
    /// </summary>
    public class WindowWrapper : API.IWin32Window
    {
        /// <summary>
        /// Initializes an instance of this class with an object of type Window.
        /// </summary>
        /// <param name="window"></param>
        public WindowWrapper(Window window)
        {
            // To get the handle to the window, the interop helper has special properties
            // to take care of the details for us.
            Handle = new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// Returns the underlying window handle.
        /// </summary>
        /// Implementation of IWin32Window.
        public IntPtr Handle { get; private set; }
    }

    // Helpers class that encapsulates some WPF-related extensions for walking the visual tree
    static class WpfExtensions
    {
        // Lazily yields the visual children of the given type, optionally descending into all levels
        public static System.Collections.Generic.IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj, bool recursive = true)
            where T : DependencyObject
        {
            // Null input gives an empty sequence. Being an iterator, nothing runs until it is
            // enumerated.
            if (depObj != null)
            {
                // The child count is read again on each pass, so tree changes made during
                // enumeration are seen.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // Pre-order: a matching child comes before its own descendants.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }
                    // Recursion also descends through matching children, so nested matches are
                    // returned as well.
                    if (recursive)
                    {
                        foreach (T childOfChild in FindVisualChildren<T>(child, true))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }

        // Returns the first visual descendant of the given type, or null if there is none
        public static childItem FindVisualChild<childItem>(this DependencyObject obj)
            where childItem : DependencyObject
        {
            // Always recursive. Lazy enumeration stops the walk at the first match in depth-first
            // order.
            foreach (childItem child in obj.FindVisualChildren<childItem>())
            {
                return child;
            }
            return null;
        }
    }
}
