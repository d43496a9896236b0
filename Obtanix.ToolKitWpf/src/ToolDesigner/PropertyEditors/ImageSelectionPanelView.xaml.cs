/*
 * Code-behind for the image selection panel; its base type and content come from the XAML part of
 * this partial class, and the constructor only loads them.
 */
using System.Windows;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for ImageSelectionPanelView.xaml
    /// </summary>
    public partial class ImageSelectionPanelView
    {
        #region constructors

        public ImageSelectionPanelView()
        {
            InitializeComponent();
        }

        #endregion constructors
    }
}
