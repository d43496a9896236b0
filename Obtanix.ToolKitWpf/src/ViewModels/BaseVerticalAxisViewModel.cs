/*
 * A base Y-axis view model that gives derived axes neutral defaults. It starts with the id
 * DefaultAxisId and collapsed visibility, returns no drag modifier, matches no plot, and has empty
 * Dispose and visible-range restore methods. Derived axes override these members and call
 * SignalDragModifierChanged to raise DragModifierChanged with the old and new modifier.
 */
using System;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// This base class is intended to be used for all Y axes.
    /// </summary>
    public class BaseVerticalAxisViewModel : NumericAxisViewModel, IDisposable
    {
        #region Construction

        public BaseVerticalAxisViewModel()
            : base()
        {
            Id = "DefaultAxisId";
            Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Events

        public event Action<YAxisDragModifier/*oldDragModifier*/, YAxisDragModifier/*newDragModifier*/> DragModifierChanged;

        #endregion

        #region IDisposable

        public virtual void Dispose()
        {
        }

        #endregion

        #region Properties

        public virtual YAxisDragModifier DragModifier
        {
            get { return null; }
        }

        #endregion

        #region Methods

        public virtual bool IsForPlot(Plot plot)
        {
            return false;
        }

        public virtual void RestoreVisibleRangeToDefaults()
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The null-conditional invoke means a change signalled with no subscribers is a no-op.
        /// </summary>
        protected void SignalDragModifierChanged(YAxisDragModifier oldDragModifier, YAxisDragModifier newDragModifier)
        {
            DragModifierChanged?.Invoke(oldDragModifier, newDragModifier);
        }

        #endregion
    }
}
