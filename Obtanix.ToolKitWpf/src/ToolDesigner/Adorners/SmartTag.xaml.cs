/*
 * Code-behind for a user control whose content is defined entirely in its XAML; the constructor
 * only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.Controls;
using ActiproSoftware.Windows.Controls.PropertyGrid.Editors;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    public partial class SmartTag : UserControl
    {
        /// <summary>
        /// Initializes a new instance of SmartTag.
        /// </summary>
        public SmartTag()
        {
            InitializeComponent();
        }
    }
}
