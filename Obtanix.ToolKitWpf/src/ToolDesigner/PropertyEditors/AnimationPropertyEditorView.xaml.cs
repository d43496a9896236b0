/*
 * Code-behind for the animation picker window. On closing, it disposes the AnimationViewer found
 * in each list item's container and detaches its own closing handler. It also focuses the list
 * when the list is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Utility;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for AnimationPropertyEditorView.xaml
    /// </summary>
    public partial class AnimationPropertyEditorView
    {
        #region Constructors

        public AnimationPropertyEditorView()
        {
            InitializeComponent();
            Closing += AnimationPropertyEditorView_Closing;
        }

        private void AnimationPropertyEditorView_Closing(object sender, CancelEventArgs e)
        {
            foreach (var item in _animationsListBox.Items)
            {
                // Each item's generated ListBoxItem is looked up so that the viewer inside its
                // visual tree can be found and disposed.
                var animationViewer = _animationsListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                var av = animationViewer.FindVisualChild<AnimationViewer>();
                if (av != null)
                    av.Dispose();
            }
            // Detaching here keeps a repeated Closing event from disposing the viewers twice.
            Closing -= AnimationPropertyEditorView_Closing;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Clicking the list gives it keyboard focus.
        /// </summary>
        private void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ListView)sender).Focus();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
