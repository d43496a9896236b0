/*
 * A view for configuring settings columns; as an IDisposable, its Dispose passes disposal on to
 * the column configuration tree view.
 */
using System;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class SettingsColumnsConfigurationView : IDisposable
    {
        public SettingsColumnsConfigurationView()
        {
            InitializeComponent ();
        }

        public void Dispose ()
        {
            _columnsConfigurationTreeView.Dispose ();
        }
    }
}
