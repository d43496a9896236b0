using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// This control allows a panel to be inserted into any dialog box.  Any element as part of this control will
    /// appear above whatever panel is inserted.
    /// </summary>
    public partial class EmbeddedDialogPanel : UserControl
    {
        /// <summary>
        /// The template's ContentPresenter shows this value. There is no default, so null shows
        /// nothing. It takes either an element or data rendered by a template.
        /// </summary>
        public static readonly DependencyProperty PanelContentProperty = DependencyProperty.Register(
            "PanelContent", typeof(object), typeof(EmbeddedDialogPanel));

        public EmbeddedDialogPanel()
        {
            InitializeComponent();
        }

        public object PanelContent
        {
            get { return GetValue(PanelContentProperty); }
            set { SetValue(PanelContentProperty, value); }
        }
    }
}
