/*
 * Code-behind for a parameter list control that turns a row double click into a bubbling routed
 * event that parent elements can handle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for SearchableParameterListView.xaml
    /// </summary>
    public partial class SearchableParameterListView : UserControl
    {
        public event RoutedEventHandler DataGridDoubleClicked
        {
            add => AddHandler(DataGridDoubleClickedEvent, value);
            remove => RemoveHandler(DataGridDoubleClickedEvent, value);
        }
        
        public static readonly RoutedEvent DataGridDoubleClickedEvent =
            EventManager.RegisterRoutedEvent("DataGridDoubleClicked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SearchableParameterListView));

        public SearchableParameterListView()
        {
            InitializeComponent();
        }


        private void RowMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // RaiseEvent sets this control as the source; the arguments carry no row or item, so
            // handlers must read the selection themselves, for example from the list view model.
            RaiseEvent(new RoutedEventArgs { RoutedEvent = DataGridDoubleClickedEvent });
        }
    }

}
