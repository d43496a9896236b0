/*
 * Draws a dashed outline over a FrameworkElement while its node is in the run-mode selection
 * service's selected set, and writes clicks and element-reported selection changes back into that
 * service. The adorner adds itself to the element's adorner layer on Loaded. It refreshes that
 * layer whenever the service raises SelectionChanged, and in OnRender it asks the service whether
 * its node is selected. Mouse-up and SelectedNodesChanged from elements implementing
 * IRunModeSelectable both rewrite the service's selection. Dispose must be called to detach the
 * handlers the constructor attached and to take the adorner out of its layer.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    public class RunModeSelectionAdorner : Adorner, IDisposable
    {
        private const string ThicknessResourceKey = "OutlineAdornerThickness";
        private const string ColorResourceKey = "OutlineAdornerColor";
        private const string DashStyleResourceKey = "OutlineAdornerDashStyle";

        private ToolKit.Interfaces.IRunModeSelectionService _selectionService;
        private FrameworkElement _element;
        private ToolKit.ToolGraph.Node _node;
        private Color _color;
        private DashStyle _dashStyle;
        private double _thickness;
        /// <summary>
        /// Set only after layer.Add succeeds, so later Loaded events do not add the adorner a
        /// second time.
        /// </summary>
        private bool _addedToAdornerLayer;

        public RunModeSelectionAdorner(FrameworkElement adornedElement, ToolKit.ToolGraph.Node node, ToolKit.Interfaces.IRunModeSelectionService selectionService)
            : base(adornedElement)
        {
            _element = adornedElement;
            _element.Loaded += _element_Loaded;
            _element.MouseUp += _element_MouseUp;

            if (_element is IRunModeSelectable selectable)
            {
                selectable.SelectedNodesChanged += SelectableNode_SelectedNodesChanged;
            }

            _node = node;
            // FindResource throws when a key cannot be found, and each cast throws for a resource
            // of another type, so all three outline resources must be reachable from the adorner.
            _color = (Color)FindResource(ColorResourceKey);
            _thickness = (double)FindResource(ThicknessResourceKey);
            _dashStyle = (DashStyle)FindResource(DashStyleResourceKey);

            _selectionService = selectionService;
            _selectionService.SelectionChanged += _selectionService_SelectionChanged;

            // Keeps the adorner out of hit testing, so clicks over the outline reach the adorned
            // element and its MouseUp handler.
            IsHitTestVisible = false;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _element.Loaded -= _element_Loaded;
            _element.MouseUp -= _element_MouseUp;

            if (_element is IRunModeSelectable selectable)
            {
                selectable.SelectedNodesChanged -= SelectableNode_SelectedNodesChanged;
            }

            _selectionService.SelectionChanged -= _selectionService_SelectionChanged;

            // If no layer is found, the handlers are still detached and only the removal is
            // skipped.
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(_element);
            if (layer is null)
            {
                return;
            }

            layer.Remove(this);
        }

        /// <inheritdoc />
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RunModeSelectionAdornerAutomationPeer(this);
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            // An unselected node draws nothing, so a refresh after deselection makes the outline
            // vanish.
            if (_selectionService.SelectedNodes.Contains(_node))
            {
                Pen pen = new Pen(new SolidColorBrush(_color), _thickness)
                {
                    DashStyle = _dashStyle,
                };

                // we want to draw the rectangle so that the stroke is 'inside' the element being adorned
                double inflationSize = pen.Thickness / 2;
                // With a pen thickness of 2, inflationSize is 1, and a 100 by 50 element gives a
                // rect from (-1, -1) to (101, 51).
                Rect rect = new Rect(AdornedElement.RenderSize);
                rect.Inflate(inflationSize, inflationSize);

                // because we're drawing 'inside' the element, and the OpenGH control is over top, the thickness can get clipped, we can fix this
                // by setting guidelines around our rectangle
                GuidelineSet guidelineSet = new GuidelineSet();
                guidelineSet.GuidelinesX.Add(rect.Left + inflationSize);
                guidelineSet.GuidelinesX.Add(rect.Right + inflationSize);
                guidelineSet.GuidelinesY.Add(rect.Top + inflationSize);
                guidelineSet.GuidelinesY.Add(rect.Bottom + inflationSize);
                // The guideline set covers only the drawing between this push and the Pop below,
                // so it affects just this rectangle.
                drawingContext.PushGuidelineSet(guidelineSet);

                drawingContext.DrawRectangle(Brushes.Transparent, pen, rect);
                drawingContext.Pop();
            }

            base.OnRender(drawingContext);
        }

        private void _element_Loaded(object sender, RoutedEventArgs e)
        {
            if (_addedToAdornerLayer)
            {
                return;
            }

            // The layer can be missing when Loaded fires, and the flag then stays false so that a
            // later Loaded tries again.
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(_element);
            if (layer is null)
            {
                return;
            }

            layer.Add(this);
            _addedToAdornerLayer = true;
        }

        private void _selectionService_SelectionChanged(ToolKit.ToolGraph.Node[] obj)
        {
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(_element);
            if (layer is null)
            {
                return;
            }

            // Update redraws the adorners in the layer, so OnRender runs again and reads the
            // current selection.
            layer.Update();
        }

        private void _element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_element is IRunModeSelectable selectable)
            {
                IEnumerable<ToolKit.ToolGraph.Node> nodes = selectable.GetSelectedNodes(e);

                // let ctrl or command key add to any existing selection. Otherwise, clear any existing selection.
                if (!((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && nodes.Count() > 0))
                {
                    _selectionService.ClearAllSelections();
                }

                foreach (ToolKit.ToolGraph.Node node in nodes)
                {
                    _selectionService.AddSelection(node);
                }
            }
        }

        private void SelectableNode_SelectedNodesChanged(IEnumerable<ToolKit.ToolGraph.Node> selectedNodes)
        {
            // The element's list replaces the service's selection outright, and an empty list
            // leaves nothing selected.
            _selectionService.ClearAllSelections();
            foreach (ToolKit.ToolGraph.Node node in selectedNodes)
            {
                _selectionService.AddSelection(node);
            }
        }
    }
}
