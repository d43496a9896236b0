/*
 * Code-behind for a slider user control. It exposes SliderValue and TickValue as dependency
 * properties, registered without defaults so both start at 0.0. It raises ValueCommitted when its
 * close button's click handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.Controls;
using System;

namespace Obtanix.ToolKitWpf.Tool {
    /// <summary>
    /// Interaction logic for SliderView.xaml
    /// </summary>
    public partial class SliderView : UserControl {
        #region Constructor

        public SliderView() {
            InitializeComponent();
        }
        #endregion

        #region Properties

        public double SliderValue {
            get { return (double)GetValue( SliderValueProperty ); }
            set { SetValue( SliderValueProperty, value ); }
        }

        public double TickValue {
            get { return (double)GetValue( TickValueProperty ); }
            set { SetValue( TickValueProperty, value ); }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Raises ValueCommitted with EventArgs.Empty; listeners read the committed value from
        /// SliderValue.
        /// </summary>
        private void SignalValueCommitted() {
            if (ValueCommitted != null) {
                ValueCommitted( this, EventArgs.Empty );
            }
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty SliderValueProperty = DependencyProperty.Register( "SliderValue", typeof( double ), typeof( SliderView ) );

        public static readonly DependencyProperty TickValueProperty = DependencyProperty.Register( "TickValue", typeof( double ), typeof( SliderView ) );

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised only through the close button handler, not on each change of SliderValue.
        /// </summary>
        public event EventHandler ValueCommitted;

        private void _closeButton_Click( object sender, RoutedEventArgs e ) {
            SignalValueCommitted();
        }

        #endregion
    }
}
