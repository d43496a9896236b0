/*
 * Extends the disposable WinForms host for WPF content so that a hosted WPF Control takes its
 * background from the host's BackColor, reapplied whenever BackColor or Child changes. It also
 * lets the Return key be withheld from the hosted content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Controls
{
    public class ElementHost : DisposableElementHost
    {
        public ElementHost()
        {
            ChildChanged += _childChanged;
            BackColorChanged += _backColorChanged;
            HandleEnterKeyPress = true;
        }

        public ElementHost(UIElement child) : this()
        {
            Child = child;
        }

        public ElementHost(FrameworkElement view, object model) : this(view)
        {
            view.DataContext = model;
        }

        /// <summary>
        /// Set to true by the constructor; when it is false, ProcessCmdKey reports Return as
        /// processed and stops there.
        /// </summary>
        public bool HandleEnterKeyPress { private get; set; }

        private void _backColorChanged(object sender, EventArgs e)
        {
            SetChildBackgroundColor();
        }

        private void _childChanged(object sender, ChildChangedEventArgs e)
        {
            SetChildBackgroundColor();
        }

        private void SetChildBackgroundColor()
        {
            if (Child is Control control)
            {
                // Only the red, green and blue channels are copied, and Color.FromRgb makes the
                // brush fully opaque.
                SolidColorBrush backColor = new SolidColorBrush(Color.FromRgb(BackColor.R, BackColor.G, BackColor.B));
                control.Background = backColor;
            }
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            if (!HandleEnterKeyPress && keyData == System.Windows.Forms.Keys.Return)
            {
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
