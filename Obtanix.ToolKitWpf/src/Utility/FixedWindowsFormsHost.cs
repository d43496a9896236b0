/*
 * Hosts a Windows Forms control in WPF and rescales it when the monitor DPI changes. Setting or
 * binding WinFormPanel replaces the hosted Child. When the host window is built, a
 * FixedNativeWindow is attached to the parent handle. The DpiChanged handler is attached once the
 * host is initialized or loaded and detached on unload. On each DPI change, the handler scales the
 * child's size, then its font, then walks its descendants.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Obtanix.ToolKitWpf.Utility
{
    public class FixedWindowsFormsHost : WindowsFormsHost, System.IServiceProvider
    {
        // Using a DependencyProperty to take advantage of the build-in binding capabilities of WPF
        public static readonly DependencyProperty WinFormPanelProperty = DependencyProperty.Register(
            "WinFormPanel", typeof(Panel), typeof(FixedWindowsFormsHost), new PropertyMetadata(new PropertyChangedCallback(WinFormPanelChanged)));

        /// <summary>
        /// Created in BuildWindowCore and kept so the handle stays assigned for the host's
        /// lifetime.
        /// </summary>
        private FixedNativeWindow _listener;

        public FixedWindowsFormsHost ()
        {
            this.Initialized += new EventHandler(FixedWindowsFormsHost_Initialized);
            this.Unloaded += new RoutedEventHandler (FixedWindowsFormsHost_Unloaded);
            this.Loaded += new RoutedEventHandler (FixedWindowsFormsHost_Loaded);
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var result = base.BuildWindowCore(hwndParent);
            // The base window is built first, and the listener is then attached to the parent
            // handle passed in, not to the returned child handle.
            _listener = new FixedNativeWindow(this);
            _listener.AssignHandle(hwndParent.Handle);
            return result;
        }

        public System.Windows.Forms.Control WinFormPanel
        {
            get { return (System.Windows.Forms.Control)this.GetValue(WinFormPanelProperty); }
            set { this.SetValue(WinFormPanelProperty, value); }
        }

        /// <summary>
        /// Copies the new property value into Child, so binding a different control swaps what the
        /// host displays.
        /// </summary>
        private static void WinFormPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FixedWindowsFormsHost).Child = (d as FixedWindowsFormsHost).WinFormPanel;
        }

        /// <summary>
        /// Forwards the request to the WPF parent when it is a service provider; otherwise returns
        /// null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (this.Parent is System.IServiceProvider)
                return (this.Parent as System.IServiceProvider).GetService(serviceType);
            else
                return null;
        }

        // This attempts to scale all the fonts in the inherited winform contro
        // based on the current system font scaling in the OS
        private void FixedWindowsFormsHost_Initialized(object sender, EventArgs e)
        {
            this.DpiChanged += new System.Windows.DpiChangedEventHandler(FixedWindowsFormsHost_DpiChanged);
        }

        private void FixedWindowsFormsHost_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding leaves exactly one subscription even though Initialized
            // already added one, so each DPI change scales only once.
            this.DpiChanged -= new System.Windows.DpiChangedEventHandler(FixedWindowsFormsHost_DpiChanged);
            this.DpiChanged += new System.Windows.DpiChangedEventHandler(FixedWindowsFormsHost_DpiChanged);
        }

        private void FixedWindowsFormsHost_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DpiChanged -= new System.Windows.DpiChangedEventHandler(FixedWindowsFormsHost_DpiChanged);
        }

        private void FixedWindowsFormsHost_DpiChanged(object sender, System.Windows.DpiChangedEventArgs e)
        {
            // Ratio of new to old DPI: moving from 1.0 to 1.5 pixels per dip gives 1.5, so a
            // 9-point font becomes 13.5.
            var scaleFactor = (float)(e.NewDpi.PixelsPerDip / e.OldDpi.PixelsPerDip);
            Child.Scale(new System.Drawing.SizeF(scaleFactor, scaleFactor));
            ScaleFont(Child, scaleFactor);
            ScaleFontRecursively(Child, scaleFactor);
        }

        private void ScaleFont(Control control, float scaleFactor)
        {
            control.Font = new System.Drawing.Font(control.Font.FontFamily, control.Font.Size * scaleFactor, control.Font.Style);
        }

        private void ScaleFontRecursively(Control parentControl, float scaleFactor)
        {
            var originalFont = parentControl.Font;
            foreach (Control control in parentControl.Controls)
            {
                // A child whose Font matches its parent's inherits the already-scaled parent font,
                // so scaling it again would apply the factor twice.
                if (control.Font != originalFont)
                {
                    ScaleFont(control, scaleFactor);
                }
                ScaleFontRecursively(control, scaleFactor);
            }
        }
    }
}
