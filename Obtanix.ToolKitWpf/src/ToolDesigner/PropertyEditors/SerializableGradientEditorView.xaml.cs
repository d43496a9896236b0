/*
 * A gradient editor whose drop-down previews changes on the selected nodes while the user picks a
 * gradient. Opening the drop-down focuses the text box, starts a preview on each selected node and
 * seeds the preset picker with the current brush. A flag set on opening records that no gradient
 * has been chosen yet. Choosing a gradient clears the flag and ends the preview as kept. If the
 * drop-down closes while the flag is still set, the preview is ended as cancelled. The popup is
 * right-aligned under the control by a custom placement callback.
 */
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.ToolGraph;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for SerializableGradientEditorView.xaml
    /// </summary>
    public partial class SerializableGradientEditorView : UserControl
    {
        public SerializableGradientEditorView()
        {
            InitializeComponent();

            _popup.CustomPopupPlacementCallback = PlacePopup;
        }

        public static DependencyProperty PrimaryColorProperty =
            DependencyProperty.Register("PrimaryColor", typeof(Color), typeof(SerializableGradientEditorView));

        public Color PrimaryColor
        {
            get { return (Color)GetValue(PrimaryColorProperty); }
            set { SetValue(PrimaryColorProperty, value); }
        }

        public static DependencyProperty SecondaryColorProperty =
            DependencyProperty.Register("SecondaryColor", typeof(Color), typeof(SerializableGradientEditorView));

        public Color SecondaryColor
        {
            get { return (Color)GetValue(SecondaryColorProperty); }
            set { SetValue(SecondaryColorProperty, value); }
        }

        public static readonly DependencyProperty SelectedNodesProperty =
            DependencyProperty.Register("SelectedNodes", typeof(IEnumerable<Node>), typeof(SerializableGradientEditorView));

        public IEnumerable<Node> SelectedNodes
        {
            get { return (IEnumerable<Node>)GetValue(SelectedNodesProperty); }
            set { SetValue(SelectedNodesProperty, value); }
        }

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            "IsDropDownOpen", typeof(bool), typeof(SerializableGradientEditorView), new UIPropertyMetadata(false, OnIsDropDownOpenChanged));

        /// <summary>
        /// True from opening until a gradient is chosen, and read when the drop-down closes to
        /// decide between keeping and cancelling the preview.
        /// </summary>
        private bool _closedByLostFocus = false;

        /// <summary>
        /// The default brush is created once at registration, so instances share it until
        /// CurrentGradient is set.
        /// </summary>
        public static DependencyProperty CurrentGradientProperty =
            DependencyProperty.Register("CurrentGradient", typeof(Brush), typeof(SerializableGradientEditorView), new PropertyMetadata(new LinearGradientBrush()));

        public Brush CurrentGradient
        {
            get { return (Brush)GetValue(CurrentGradientProperty); }
            set { SetValue(CurrentGradientProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Opening sets the flag. Closing with the flag still set, meaning no gradient was chosen,
        /// ends the preview with isCanceling true.
        /// </summary>
        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SerializableGradientEditorView @this = d as SerializableGradientEditorView;
            if ((bool)e.NewValue)
                @this._closedByLostFocus = true;
            else if (@this._closedByLostFocus)
                @this.NotifyPreviewingPropertyChanged(false, true);
        }

        /// <summary>
        /// Only one placement is offered, with the popup's right edge aligned to the target's right
        /// edge and its top at the target's bottom. For example, a 200 by 20 target with a 300-wide
        /// popup gives the point (-100, 20).
        /// </summary>
        public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] placements = new CustomPopupPlacement[1];
            placements[0].Point = new Point(targetSize.Width - popupSize.Width, targetSize.Height);
            placements[0].PrimaryAxis = PopupPrimaryAxis.Horizontal;
            return placements;
        }

        private void _openPopupButton_Click(object sender, RoutedEventArgs e)
        {
            _textBox.Focus();

            // The drop-down opens before the preview starts, so the flag is already set if the
            // popup closes without a selection.
            IsDropDownOpen = true;

            NotifyPreviewingPropertyChanged(true);

            presetGradientPicker.InitializeSelectedGradient(CurrentGradient);
        }

        private void OnValueCommitted()
        {
            IsDropDownOpen = false;
        }

        /// <summary>
        /// Updates the shown brush without ending the preview, unlike OnGradientSelected.
        /// </summary>
        private void OnCurrentGradientChanged(Brush brush)
        {
            if (brush != null)
                CurrentGradient = brush;
        }

        private void OnGradientSelected(Brush brush)
        {
            // The flag is cleared first so that the drop-down closing later does not cancel the
            // preview being ended here as kept.
            _closedByLostFocus = false;

            NotifyPreviewingPropertyChanged(false);

            if (brush != null)
                CurrentGradient = brush;
        }

        /// <summary>
        /// With no selected nodes this does nothing. Otherwise each node starts a preview, or ends
        /// it as cancelled or kept according to isCanceling.
        /// </summary>
        private void NotifyPreviewingPropertyChanged(bool previewing, bool isCanceling = false)
        {
            if (SelectedNodes == null)
                return;

            foreach (Node node in SelectedNodes)
            {
                if (previewing)
                    node.StartPreviewPropertyChanged();
                else
                    node.EndPreviewPropertyChanged(isCanceling);
            }
        }
    }
}
