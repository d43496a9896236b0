/*
 * A date/time row view whose value column has a fixed width of 170. Through IValuePositioner it
 * reports the left edge it would prefer and accepts the edge it is given, so its value column
 * lines up with other rows. On every resize it raises ValueAlignmentRequested so the owner can
 * work out the alignment again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class DateTimeView : UserControl, IParameterGroupRowView, IValuePositioner
    {
        private const double DefaultValueWidth = 170;

        #region Constructor

        public DateTimeView()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Interface

        public event Action ValueAlignmentRequested;

        #endregion

        #region IValuePositioner Support

        /// <summary>
        /// The leading column is clamped at zero. A negative edge shrinks the value column by the
        /// overshoot instead: -50 gives 0 and 120, and -200 gives 0 and 0.
        /// </summary>
        public int ValueComponentLeftEdge
        {
            set
            {
                int gridValue = Math.Max(0, value);
                _rootGrid.ColumnDefinitions[0].Width = new GridLength(gridValue);
                var valueWidth = DefaultValueWidth;
                if (value < 0)
                {
                    valueWidth = Math.Max(0, DefaultValueWidth + value);
                }
                _valueGrid.ColumnDefinitions[0].Width = new GridLength(valueWidth);
            }
        }

        /// <summary>
        /// The left edge that would place a 170-wide value column against the right side, rounded
        /// up. For example, an ActualWidth of 300 with margins of 5 and 5 gives 120.
        /// </summary>
        public int PreferredValueComponentLeftEdge
        {
            get
            {
                return (int)Math.Ceiling((this.ActualWidth -
                                          DefaultValueWidth -
                                          _valueGrid.Margin.Right -
                                          _valueGrid.Margin.Left));
            }
        }

        public GridLength DefaultValueColumnWidth
        {
            get { return new GridLength(DefaultValueWidth); }
        }

        /// <summary>
        /// Removes the bindings on width, height and canvas position, so these values can then be
        /// set directly.
        /// </summary>
        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }

        #endregion

        #region Event Handlers

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ValueAlignmentRequested?.Invoke();
        }

        #endregion
    }
}
