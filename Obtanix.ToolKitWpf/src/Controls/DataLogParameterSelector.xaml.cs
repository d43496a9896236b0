/*
 * Code-behind for a user control that exposes a parameter list view model, a parameter tree view
 * model and a view-mode flag as dependency properties, so a parent view can bind them from XAML.
 * Dispose passes disposal on to the tree view element named in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obtanix.ToolDesigner;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for DataLogParameterSelector.xaml
    /// </summary>
    public partial class DataLogParameterSelector : UserControl
    {
        public DataLogParameterSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The class does not declare IDisposable, so neither WPF nor a using block calls this; the
        /// owner has to call it when the selector is discarded.
        /// </summary>
        public void Dispose()
        {
            _parametersTreeView.Dispose();
        }

        public SearchableParameterListViewModel ParameterListViewModel
        {
            get => (SearchableParameterListViewModel)GetValue(ParameterListViewModelProperty);
            set => SetValue(ParameterListViewModelProperty, value);
        }
        public static readonly DependencyProperty ParameterListViewModelProperty =
            DependencyProperty.Register("ParameterListViewModel", typeof(SearchableParameterListViewModel),
                typeof(DataLogParameterSelector), new PropertyMetadata(null));

        public SearchableParameterTreeViewModel ParameterTreeViewModel
        {
            get => (SearchableParameterTreeViewModel)GetValue(ParameterTreeViewModelProperty);
            set => SetValue(ParameterTreeViewModelProperty, value);
        }
        public static readonly DependencyProperty ParameterTreeViewModelProperty =
            DependencyProperty.Register("ParameterTreeViewModel", typeof(SearchableParameterTreeViewModel),
                typeof(DataLogParameterSelector),new PropertyMetadata(null));

        public bool ShowAsTreeView
        {
            get => (bool)GetValue(ShowAsTreeViewProperty);
            set => SetValue(ShowAsTreeViewProperty, value);
        }
        /// <summary>
        /// Defaults to false; both view model properties default to null until they are set or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty ShowAsTreeViewProperty =
            DependencyProperty.Register("ShowAsTreeView", typeof(bool), typeof(DataLogParameterSelector),
                new PropertyMetadata(false));
    }
}
