/*
 * Code-behind for the fingerprint view in the security section; its constructor only loads the
 * markup.
 */
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Views.Security
{
    public partial class FingerPrintView
    {
        public FingerPrintView()
        {
            InitializeComponent();
        }
    }
}
