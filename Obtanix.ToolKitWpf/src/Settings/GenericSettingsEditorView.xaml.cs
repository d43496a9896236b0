using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The window of the generic settings editor (GenericSettingsEditorViewModel): the settings
    /// by their name spaces on the left, the editors of the selected name space on the right. The
    /// window closes only once the editor lets it (its changes saved or given up).
    /// </summary>
    public partial class GenericSettingsEditorView : CustomWindow, IWindowView
    {
        public GenericSettingsEditorView()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (DataContext is BaseSettingsEditorViewModel editor)
            {
                e.Cancel = !editor.Close();
            }
        }

        void IWindowView.Show()
        {
            Show();
        }

        bool? IWindowView.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
