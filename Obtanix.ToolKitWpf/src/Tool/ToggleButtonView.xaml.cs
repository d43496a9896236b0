/*
 * Supplies the code-behind for a toggle-button view whose Dispose looks through the toggle
 * button's visual children for an AnimationViewer and disposes it if one is found.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls.Primitives;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Utility;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for ToggleButtonView.xaml
    /// </summary>
    public partial class ToggleButtonView : IDisposable
    {
        #region Constructors

        public ToggleButtonView()
        {
            InitializeComponent();
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            // The null check covers the case where no AnimationViewer is found under
            // _toggleButton.
            AnimationViewer animation = _toggleButton.FindVisualChild<AnimationViewer>();

            if (animation != null)
            {
                animation.Dispose();
            }
        }

        #endregion
    }
}
