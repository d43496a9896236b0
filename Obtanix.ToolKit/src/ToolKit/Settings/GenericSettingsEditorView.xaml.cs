using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit.Settings
{
    public partial class GenericSettingsEditorView
    {
        public GenericSettingsEditorView()
        {
            InitializeComponent();
        }

        private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) // When textbox tooltips are displayed, 
                                                                                               // the ValidationRule is not running, but
                                                                                               // focus gets moved through it since they're now in a new ViewBox.
                                                                                               // As a fix, makeing this window not lose focus until it's 
                                                                                               // validated allows the validation rule to pop up correctly.
        {
            // Marking the focus event handled while the hosted panel is invalid keeps focus from
            // moving to the menu, toolbar, tree or text box, so the invalid input stays in front
            // of the user.
            e.Handled = !ValidateChildren();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled while the hosted panel fails validation, so the window cannot
            // close with invalid input.
            e.Cancel = !ValidateChildren();
        }

        private bool ValidateChildren()
        {
            // When the host holds no SettingsEditorPanel there is nothing to validate, so focus
            // changes and closing are always allowed.
            var settingsEditorPanel = _winFormsHost.Child as SettingsEditorPanel;
            return settingsEditorPanel == null || settingsEditorPanel.ValidateChildren();
        }
    }
}
