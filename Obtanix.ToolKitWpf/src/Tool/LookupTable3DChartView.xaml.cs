/*
 * Hosts a 3D lookup-table chart whose camera pitch and yaw are bound. When a mouse button or key
 * is released over the surface, it writes the camera's pending angles back to their binding
 * sources. Selection reports the single node held in Tag.
 */
using SciChart.Charting3D;
using SciChart.Charting3D.RenderableSeries;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting3D.Modifiers;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class LookupTable3DChartView : UserControl, IRunModeSelectable, IDisposable
    {
        public LookupTable3DChartView()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            // Drops all subscribers so the event no longer references them.
            SelectedNodesChanged = null;
        }

        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            // The event args are ignored; whatever object Tag holds is cast to Node and returned
            // as the only element.
            return new[] {(Node) Tag};
        }

        public event Action<IEnumerable<Node>> SelectedNodesChanged;

        private void SciChart3DSurface_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var bindingExpression = _camera.GetBindingExpression(Camera3D.OrbitalPitchProperty);

            // IsDirty is true only when the camera's value has changed since the source last
            // received it, so unchanged angles are not written.
            if (bindingExpression.IsDirty)
            {
                bindingExpression.UpdateSource();
            }

            bindingExpression = _camera.GetBindingExpression(Camera3D.OrbitalYawProperty);

            if (bindingExpression.IsDirty)
            {
                bindingExpression.UpdateSource();
            }
        }

        private void SciChart3DSurface_KeyUp(object sender, KeyEventArgs e)
        {
            // Same flush as on mouse up, covering camera moves made from the keyboard.
            var bindingExpression = _camera.GetBindingExpression(Camera3D.OrbitalPitchProperty);

            if (bindingExpression.IsDirty)
            {
                bindingExpression.UpdateSource();
            }

            bindingExpression = _camera.GetBindingExpression(Camera3D.OrbitalYawProperty);

            if (bindingExpression.IsDirty)
            {
                bindingExpression.UpdateSource();
            }
        }

    }
}
