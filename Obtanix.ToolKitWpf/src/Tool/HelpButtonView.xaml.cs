using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A help button on a page: pressing it opens the help of the button (its text, and its link).
    /// </summary>
    public partial class HelpButtonView
    {
        /// <summary>
        /// The button's border: a thin line when the descriptor asks for one, else none.
        /// </summary>
        public static readonly IValueConverter BorderConverter = new ShowBorderToThicknessConverter();

        public HelpButtonView()
        {
            InitializeComponent();
        }

        private HelpButtonViewModel ViewModel => DataContext as HelpButtonViewModel;

        private void _helpButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel != null && viewModel.CanShowHelp())
            {
                viewModel.ShowHelp();
            }
        }

        private void _helpLink_Click(object sender, RoutedEventArgs e)
        {
            var helpViewModel = ViewModel?.HelpInformationDescriptorViewModel;
            if (helpViewModel != null && helpViewModel.CanExecuteLink())
            {
                helpViewModel.ExecuteLink();
            }
        }

        private sealed class ShowBorderToThicknessConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is bool showBorder && showBorder ? new Thickness(1) : new Thickness(0);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Thickness thickness && thickness.Left > 0;
            }
        }
    }
}
