/*
 * Displays a numeric parameter row whose identifier and value column widths are held in the
 * IdentifierWidth and ValueWidth dependency properties. ValueWidth tracks the view model's
 * ValueWidth through a PropertyChanged subscription made when the data context changes. As an
 * IValuePositioner, the control reports where its value would ideally start and accepts an imposed
 * left edge, resizing both columns to match. Size changes of the units text, or its hiding, raise
 * ValueAlignmentRequested. Dispose clears the size and location bindings and the event's
 * subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class NumericViewControl : IParameterGroupRowView, IValuePositioner, IDisposable
    {
        public static readonly DependencyProperty ValueWidthProperty = DependencyProperty.Register("ValueWidth", typeof(GridLength), typeof(NumericViewControl));
        /// <summary>
        /// The identifier column starts as one star, taking the remaining space until a left edge
        /// is set.
        /// </summary>
        public static readonly DependencyProperty IdentifierWidthProperty = DependencyProperty.Register("IdentifierWidth", typeof(GridLength), typeof(NumericViewControl), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public NumericViewControl()
        {
            InitializeComponent();
            DataContextChanged += NumericView_DataContextChanged;
        }

        public void Dispose()
        {
            ClearSizeLocationBindings();
            ValueAlignmentRequested = null;
        }

        #region Private Properties
        private NumericViewViewModel NumericViewViewModel
        {
            get { return DataContext as NumericViewViewModel; }
        }
        #endregion

        #region Public Properties

        public GridLength ValueWidth
        {
            get { return (GridLength)GetValue(ValueWidthProperty); }
            set { SetValue(ValueWidthProperty, value); }
        }
        #endregion

        #region IValuePositioner
        public int ValueComponentLeftEdge
        {

            set
            {
                // For example, with a view-model ValueWidth of 80, an edge of 120 gives an
                // identifier of 120 and a value area of 80. An edge of -30 gives 0 and max(0, 80 -
                // 30) = 50, and an edge of -100 gives 0 and 0.
                var identifierWidth = Math.Max(0, value);
                // Setting a fixed edge replaces the star default with a pixel width.
                IdentifierWidth = new GridLength(identifierWidth);

                // The view model is dereferenced without a check, so a NumericViewViewModel data
                // context is required here.
                var valueAreaWidth = NumericViewViewModel.ValueWidth;

                if (value < 0)
                {
                    valueAreaWidth = Math.Max(0, NumericViewViewModel.ValueWidth + value);
                }

                ValueWidth = new GridLength(valueAreaWidth);
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            get
            {
                // This subtracts the view model's width, not the possibly shrunk ValueWidth
                // property. For example, width 300, value 80, units 20, units left margin 4 and
                // grid margins 2 and 2 give 300 - 80 - 20 - 4 - 2 - 2 = 192. Math.Ceiling rounds
                // fractional layout sizes up.
                return (int)Math.Ceiling(this.ActualWidth - NumericViewViewModel.ValueWidth - _unitsTextBlock.ActualWidth - _unitsTextBlock.Margin.Left - _valueGrid.Margin.Right - _valueGrid.Margin.Left);
            }
        }

        public GridLength IdentifierWidth
        {
            get { return (GridLength)GetValue(IdentifierWidthProperty); }
            set { SetValue(IdentifierWidthProperty, value); }
        }
        #endregion

        public void ClearSizeLocationBindings()
        {
            // ClearBinding also removes the local value, so each of these four properties falls
            // back to its style or default value.
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }

        private void _unitsTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any size change of the units text, including a change in its content, asks the
            // positioner to realign.
            ValueAlignmentRequested?.Invoke();
        }

        private void _unitsTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only hiding raises the request here; becoming visible is not handled by this method.
            if (!(bool)e.NewValue)
                ValueAlignmentRequested?.Invoke();
        }

        private void NumericView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is System.ComponentModel.INotifyPropertyChanged newViewModel))
            {
                ((System.ComponentModel.INotifyPropertyChanged)e.OldValue).PropertyChanged -= VmPropertyChanged;
            }
            else
            {
                // The width is copied at once, because PropertyChanged reports only later changes.
                ValueWidth = new GridLength(NumericViewViewModel.ValueWidth);
                // Removing before adding keeps a single subscription when the same view model is
                // assigned again.
                newViewModel.PropertyChanged -= VmPropertyChanged;
                newViewModel.PropertyChanged += VmPropertyChanged;
            }
        }

        private void VmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only ValueWidth is acted on; every other property name is ignored.
                case nameof(NumericViewViewModel.ValueWidth):
                    ValueWidth = new GridLength(NumericViewViewModel.ValueWidth);
                    break;
            }
        }

        /// <summary>
        /// Raised by the units text block handlers above, and cleared by Dispose.
        /// </summary>
        public event Action ValueAlignmentRequested;
    }
}
