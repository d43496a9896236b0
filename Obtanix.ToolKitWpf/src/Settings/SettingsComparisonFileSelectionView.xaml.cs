/*
 * Code-behind for a dialog window whose OK handler accepts the user's choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    public partial class SettingsComparisonFileSelectionView : CustomWindow
    {
        public SettingsComparisonFileSelectionView()
        {
            InitializeComponent();
        }

        private void OkClick(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that ShowDialog
            // call then returns true.
            this.DialogResult = true;
        }
    }
}
