/*
 * Overlays a small sharing icon on a designer element that stands for a tool graph node. The icon
 * is chosen on every render from the node's IsShared flag, so a change only shows after a redraw.
 * The adorner lets mouse input pass through, is clipped to the adorned element, and its automation
 * peer gives it a fixed ID.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using Obtanix.ToolKit.ToolGraph;
using System.Windows.Automation;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    // https://docs.microsoft.com/en-us/archive/msdn-magazine/2007/december/wpf-s-rich-adorners
    // https://docs.microsoft.com/en-us/archive/msdn-magazine/2007/july/data-points-so-many-adorners-so-little-time-adorner-keyboard-input-change-tracking-and-more
    public class SharingAdorner : Adorner
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of SharingAdorner.
        /// </summary>
        public SharingAdorner(FrameworkElement adornedElement, IToolGraphNode graphNode) : base (adornedElement)
        {
            // Hit tests pass through the icon to the adorned element beneath it.
            IsHitTestVisible = false;

            IsClipEnabled    = true;
            
            _graphNode       = graphNode;

        }
        #endregion


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SharingAdornerAutomationPeer(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Looks up one of two application-wide resources by key: a shared node gets the
            // sharing icon, any other node the parent-sharing icon; the resource must be a
            // DrawingImage.
            DrawingImage image = (DrawingImage)Application.Current.Resources[_graphNode.IsShared ? "SharingXAML" : "ParentSharingXAML"];
            
            // A fixed 12x12 square inset 1 unit from the top-left corner, in the adorned element's
            // coordinates.
            drawingContext.DrawImage(image, new Rect(1, 1, 12, 12));

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// The graph node being adorned.
        /// </summary>
        private readonly IToolGraphNode _graphNode;
    }


    internal class SharingAdornerAutomationPeer: FrameworkElementAutomationPeer
    {
        private const string AutomationId = "SharingAdorner";
        public SharingAdornerAutomationPeer(SharingAdorner owner)
            : base(owner)
        {
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }
    }
}
