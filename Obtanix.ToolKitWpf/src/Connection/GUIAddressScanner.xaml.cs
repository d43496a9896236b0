/*
 * Code-behind for a user control whose only added member is an Orientation dependency property.
 * The XAML can use that property to lay out the network and device panels either side by side or
 * one above the other. The constructor does nothing beyond loading the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Dialogs;
using Obtanix.ToolKitWpf.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Obtanix.ToolKit.WpfUtility;
using UserControl = System.Windows.Controls.UserControl;
using Control = System.Windows.Controls.Control;
using Keyboard = System.Windows.Input.Keyboard;

using GongSolutions.Wpf.DragDrop;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for NetworkSelectionView.xaml
    /// </summary>
    public partial class NetworkSelectionView : System.Windows.Controls.UserControl
    {
        #region constants 

        /// <summary>
        /// The property is registered without metadata, so Orientation defaults to the enum type's
        /// default value, and no change callback runs when it is set.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = 
            DependencyProperty.Register("Orientation", typeof(Obtanix.ToolKit.WpfUtility.SplitContainerOrientation), typeof(NetworkSelectionView));

        #endregion

        /// <summary>
        /// use this to specify if the network and device panels appear side by side vertically or one above other horizontally
        /// </summary>
        public Obtanix.ToolKit.WpfUtility.SplitContainerOrientation Orientation
        {
            get
            {
                return (Obtanix.ToolKit.WpfUtility.SplitContainerOrientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public NetworkSelectionView()
        {
            InitializeComponent();
        }
    }
}
