using System;
using System.Windows;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Base for the chart's Y axes; the defaults are a hidden axis that matches no plot, has no
    /// drag modifier and has no range to restore.
    /// </summary>
    public class BaseVerticalAxisViewModel : NumericAxisViewModel, IDisposable
    {
        public BaseVerticalAxisViewModel()
        {
            // Shared id until a subclass sets its own, such as the plot's parameter name.
            Id = "DefaultAxisId";
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Gets the specific <see cref="SciChart.Charting.ChartModifiers.YAxisDragModifier"/> for this <see cref="AxisBaseViewModel"/>
        /// </summary>
        public virtual YAxisDragModifier DragModifier => null;

        public virtual void Dispose()
        {
        }

        public virtual bool IsForPlot(Plot plot)
        {
            return false;
        }

        public virtual void RestoreVisibleRangeToDefaults()
        {
        }

        /// <summary>
        /// Raised with the old and new modifier so listeners can detach from the first and attach
        /// to the second.
        /// </summary>
        public event Action<YAxisDragModifier, YAxisDragModifier> DragModifierChanged;

        /// <summary>
        /// Invokes the <see cref="BaseVerticalAxisViewModel.DragModifierChanged"/> event
        /// </summary>
        /// <param name="oldDragModifier">The old drag modifier</param>
        /// <param name="newDragModifier">The new drag modifier</param>
        protected void SignalDragModifierChanged(YAxisDragModifier oldDragModifier, YAxisDragModifier newDragModifier)
        {
            DragModifierChanged?.Invoke(oldDragModifier, newDragModifier);
        }
    }
}
