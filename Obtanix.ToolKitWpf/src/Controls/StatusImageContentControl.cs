/*
 * Shows a 16 by 16 status icon chosen by an Image dependency property and reports a UI Automation
 * id that names the icon shown. Setting Image runs a change callback that builds an Image element
 * from a DrawingImage resource, makes it the content, and then invalidates the automation peer.
 * The peer is created once in the constructor and returned on every request. When asked for its
 * automation id, the peer first writes an id matching the current icon onto its owner.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    public class StatusImageContentControl : ContentControl
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(StatusImage), typeof(StatusImageContentControl),
                                        new PropertyMetadata(SetProperImage));

        /// <summary>
        /// Kept in a field so the change callback can invalidate the same peer that
        /// OnCreateAutomationPeer returns.
        /// </summary>
        private readonly StatusImageContentControlAutomationPeer _automationPeer;

        public  StatusImageContentControl()
        {
            this._automationPeer = new StatusImageContentControlAutomationPeer(this);
            // Fixes the icon size and removes the control from focus and tab order, so it is only
            // an indicator.
            this.Width = 16;
            this.Height = 16;
            this.Focusable = false;
            this.IsTabStop = false;
        }

        public StatusImage Image
        {
            get
            {
                return (StatusImage)GetValue(ImageProperty);
            }
            set
            {
                SetValue(ImageProperty, value);
            }
        }

        /// <summary>
        /// A StatusImage value with no case here, or a value that is null or not a StatusImage,
        /// clears the content so no icon shows.
        /// </summary>
        private static void SetProperImage(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var statusImageControl = d as StatusImageContentControl;

            var newValue = e.NewValue;
            if (newValue is StatusImage)
            {
                switch ((StatusImage)newValue)
                {
                    case StatusImage.Error:
                        // FindResource searches upward from this control to the application
                        // resources and throws if the key is absent; the resource must be a
                        // DrawingImage for the cast to succeed.
                        statusImageControl.Content = new Image() { Source = (System.Windows.Media.DrawingImage)statusImageControl.FindResource("ErrorStatusXAML") };
                        break;
                    case StatusImage.Lock:
                        statusImageControl.Content = new Image() { Source = (System.Windows.Media.DrawingImage)statusImageControl.FindResource("LockStatusXAML") };
                        break;
                    case StatusImage.Disconnect:
                        statusImageControl.Content = new Image() { Source = (System.Windows.Media.DrawingImage)statusImageControl.FindResource("DisconnectStatusXAML") };
                        break;
                    default:
                        statusImageControl.Content = null;
                        break;
                }
            }
            else
            {
                statusImageControl.Content = null;
            }

            // Invalidating the peer makes automation clients re-read its properties, including the
            // id computed below.
            statusImageControl._automationPeer?.InvalidatePeer();
        }

        protected  override AutomationPeer OnCreateAutomationPeer()
        {
            return this._automationPeer;
        }
    }

    internal class StatusImageContentControlAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly StatusImageContentControl _owner;

        public  StatusImageContentControlAutomationPeer(StatusImageContentControl owner)
            : base(owner)
        {
            this._owner = owner;
        }

        protected  override string GetAutomationIdCore()
        {
            // Writes the AutomationId attached property on the owner before the base call reads it
            // back, so the returned id follows the current icon; for example, Lock gives
            // "_lockImage".
            switch (_owner.Image)
            {
                case StatusImage.Error:
                    System.Windows.Automation.AutomationProperties.SetAutomationId(this._owner, "_errorImage");
                    break;
                case StatusImage.Lock:
                    System.Windows.Automation.AutomationProperties.SetAutomationId(this._owner, "_lockImage");
                    break;
                case StatusImage.Disconnect:
                    System.Windows.Automation.AutomationProperties.SetAutomationId(this._owner, "_disconnectImage");
                    break;
                default:
                    System.Windows.Automation.AutomationProperties.SetAutomationId(this._owner, "_noImage");
                    break;
            }

            return base.GetAutomationIdCore();
        }
    }
}
