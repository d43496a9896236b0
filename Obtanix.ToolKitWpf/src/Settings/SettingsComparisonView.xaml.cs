using System;
using System.ComponentModel;
using System.Windows;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for SettingsComparisonView.xaml: the window keeps its position, shows the
    /// two values of a difference with its view model's templates, and lets go of the view model
    /// (its files and their watchers) once closed.
    /// </summary>
    public partial class SettingsComparisonView : CustomWindow
    {
        public SettingsComparisonView()
        {
            InitializeComponent();
            WindowPositioner.Singleton.SetWindowPosition(this, WpfApplicationProperties.SettingsComparisonWindowPosition, WindowStartupLocation.CenterOwner);
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is SettingsComparisonViewModel comparison)
            {
                _value1Column.CellTemplateSelector = comparison.Value1DataTemplateSelector;
                _value2Column.CellTemplateSelector = comparison.Value2DataTemplateSelector;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            WindowPositioner.Singleton.SaveWindowPosition(this, WpfApplicationProperties.SettingsComparisonWindowPosition);
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            (DataContext as IDisposable)?.Dispose();
            base.OnClosed(e);
        }
    }
}
