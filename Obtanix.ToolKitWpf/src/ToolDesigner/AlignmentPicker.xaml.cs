/*
 * Shows a three-by-three grid of alignment buttons and keeps two alignment values: the committed
 * SelectedAlignment and the hovered CurrentAlignment. A button's text parameter, such as
 * "CenterLeft", is parsed into a SerializableContentAlignment. Running SelectAlignmentCommand
 * stores it as SelectedAlignment, derives the separate WPF horizontal and vertical properties from
 * it and raises AlignmentSelected. Whenever SelectedAlignment changes, by command or by binding, a
 * callback clears IsDefault on all nine buttons and sets it on the one that matches, so the grid
 * marks the current choice. Hovering a button only updates CurrentAlignment, and clicking one also
 * raises NotifyAlignmentSelected with no value.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Obtanix.ToolKit.Alignment;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Interaction logic for AlignmentPicker.xaml
    /// </summary>
    public partial class AlignmentPicker
    {
        /// <summary> A command used to update the alignment of the picker. </summary>
        public static RoutedUICommand SelectAlignmentCommand = new RoutedUICommand("SelectAlignmentCommand", "SelectAlignmentCommand", typeof(AlignmentPicker));

        /// <summary> Defines the <see cref="SelectedVerticalAlignment"/> property. </summary>
        public static DependencyProperty SelectedVerticalAlignmentProperty = DependencyProperty.Register("SelectedVerticalAlignment", typeof(VerticalAlignment), typeof(AlignmentPicker),
            new PropertyMetadata(VerticalAlignment.Top));

        /// <summary> Defines the <see cref="SelectedHorizontalAlignment"/> property. </summary>
        public static DependencyProperty SelectedHorizontalAlignmentProperty = DependencyProperty.Register("SelectedHorizontalAlignment", typeof(HorizontalAlignment), typeof(AlignmentPicker),
            new PropertyMetadata(HorizontalAlignment.Left));

        /// <summary> Defines the <see cref="SelectedAlignment"/> property. </summary>
        public static DependencyProperty SelectedAlignmentProperty = DependencyProperty.Register("SelectedAlignment", typeof(SerializableContentAlignment), typeof(AlignmentPicker),
            new PropertyMetadata(new SerializableContentAlignment(), SelectedAlignmentChanged));

        /// <summary> Defines the <see cref="CurrentAlignment"/> property. </summary>
        public static DependencyProperty CurrentAlignmentProperty = DependencyProperty.Register("CurrentAlignment", typeof(SerializableContentAlignment), typeof(AlignmentPicker),
            new PropertyMetadata(new SerializableContentAlignment()));
        
        /// <summary> Occurs when [alignment selected]. </summary>
        public event Action<SerializableContentAlignment> AlignmentSelected;

        /// <summary> Occurs when [notify alignment selected]. </summary>
        public event Action NotifyAlignmentSelected;

        /// <summary> Initializes a new instance of the <see cref="AlignmentPicker" /> class. </summary>
        public AlignmentPicker()
        {
            InitializeComponent();

            // The binding sits on the picker itself, so the routed command raised by a button
            // inside it bubbles up to SelectAlignmentCommandExecute.
            CommandBindings.Add(new CommandBinding(SelectAlignmentCommand, SelectAlignmentCommandExecute));
        }

        /// <summary> Gets the vertical alignment selected. </summary>
        public VerticalAlignment SelectedVerticalAlignment
        {
            get => (VerticalAlignment)GetValue(SelectedVerticalAlignmentProperty);
            set => SetValue(SelectedVerticalAlignmentProperty, value);
        }

        /// <summary> Gets the horizontal alignment selected. </summary>
        public HorizontalAlignment SelectedHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(SelectedHorizontalAlignmentProperty);
            set => SetValue(SelectedHorizontalAlignmentProperty, value);
        }

        /// <summary> Gets the <see cref="SerializableContentAlignment"/> of the currently selected alignment. </summary>
        public SerializableContentAlignment SelectedAlignment
        {
            get => (SerializableContentAlignment)GetValue(SelectedAlignmentProperty);
            set => SetValue(SelectedAlignmentProperty, value);
        }
        /// <summary> Gets the <see cref="SerializableContentAlignment"/> of the Current alignment. </summary>
        public SerializableContentAlignment CurrentAlignment
        {
            get => (SerializableContentAlignment)GetValue(CurrentAlignmentProperty);
            set => SetValue(CurrentAlignmentProperty, value);
        }

        /// <summary>
        /// Property-changed callback for SelectedAlignment; WPF does not call it for the registered
        /// default value, so no button is marked until SelectedAlignment is first set.
        /// </summary>
        private static void SelectedAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AlignmentPicker picker = d as AlignmentPicker;
            // Clearing first keeps at most one button marked; if the new value is null or not a
            // SerializableContentAlignment, every button stays cleared.
            ClearDefaults(picker);
            if (e.NewValue is SerializableContentAlignment alignment)
            {
                HorizontalAlignment horizontalAlignment = Converters.SerializableContentAlignmentConverter.ConvertToHorizontalAlignmentWpf(alignment);
                VerticalAlignment verticalAlignment = Converters.SerializableContentAlignmentConverter.ConvertToVerticalAlignmentWpf(alignment);

                // Only Top, Center and Bottom combined with Left, Center and Right are matched,
                // and any other combination leaves no button marked; for example Bottom with
                // Center marks only _bottomCenterButton.
                if (verticalAlignment == VerticalAlignment.Top)
                {
                    if (horizontalAlignment == HorizontalAlignment.Left)
                    {
                        picker._topLeftButton.IsDefault = true;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Center)
                    {
                        picker._topCenterButton.IsDefault = true;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Right)
                    {
                        picker._topRightButton.IsDefault = true;
                    }
                }
                else if (verticalAlignment == VerticalAlignment.Center)
                {
                    if (horizontalAlignment == HorizontalAlignment.Left)
                    {
                        picker._centerLeftButton.IsDefault = true;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Center)
                    {
                        picker._centerCenterButton.IsDefault = true;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Right)
                    {
                        picker._centerRightButton.IsDefault = true;
                    }
                }
                else if (verticalAlignment == VerticalAlignment.Bottom)
                {
                    if (horizontalAlignment == HorizontalAlignment.Left)
                    {
                        picker._bottomLeftButton.IsDefault = true;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Center)
                    {
                        picker._bottomCenterButton.IsDefault = true;
                    }
                    if (horizontalAlignment == HorizontalAlignment.Right)
                    {
                        picker._bottomRightButton.IsDefault = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the IsDefault mark on all nine buttons so that SelectedAlignmentChanged can then
        /// mark exactly the new one.
        /// </summary>
        private static void ClearDefaults(AlignmentPicker picker)
        {
            picker._topLeftButton.IsDefault = false;
            picker._topCenterButton.IsDefault = false;
            picker._topRightButton.IsDefault = false;

            picker._centerLeftButton.IsDefault = false;
            picker._centerCenterButton.IsDefault = false;
            picker._centerRightButton.IsDefault = false;

            picker._bottomLeftButton.IsDefault = false;
            picker._bottomCenterButton.IsDefault = false;
            picker._bottomRightButton.IsDefault = false;
        }

        private void SelectAlignmentCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be non-null and its text must name an alignment; setting
            // SelectedAlignment here also runs SelectedAlignmentChanged, which moves the button
            // mark.
            SelectedAlignment = CreateSerializableContentAlignment(e.Parameter.ToString());
            // Both WPF properties are derived from the value just stored, so all three selection
            // properties agree before AlignmentSelected is raised.
            SelectedHorizontalAlignment = Converters.SerializableContentAlignmentConverter.ConvertToHorizontalAlignmentWpf(SelectedAlignment);
            SelectedVerticalAlignment = Converters.SerializableContentAlignmentConverter.ConvertToVerticalAlignmentWpf(SelectedAlignment);
            // Subscribers receive the newly stored SelectedAlignment; with no subscribers nothing
            // is raised.
            AlignmentSelected?.Invoke(SelectedAlignment);
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only Button senders are handled, and the hovered alignment is read from the same
            // CommandParameter the command receives, so hover and click parse identical text.
            if(!(sender is System.Windows.Controls.Button button))
            {
                return;
            }
            // Only CurrentAlignment changes here, so hovering previews an alignment without
            // altering SelectedAlignment or raising any event.
            CurrentAlignment = CreateSerializableContentAlignment(button.CommandParameter.ToString());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Carries no alignment; it only signals that a picker button was clicked, separately
            // from AlignmentSelected.
            NotifyAlignmentSelected?.Invoke();
        }

        /// <summary>
        /// Turns a button's text parameter into a SerializableContentAlignment by way of
        /// System.Drawing.ContentAlignment names; for example "CenterRight" becomes "MiddleRight",
        /// parses to MiddleRight and returns Right with Middle.
        /// </summary>
        private SerializableContentAlignment CreateSerializableContentAlignment(string contentAlignmentString)
        {
            string temp = contentAlignmentString;
            System.Drawing.ContentAlignment contentAlignment = System.Drawing.ContentAlignment.MiddleLeft;

            // ContentAlignment calls its middle row "Middle", so a leading "Center" of six
            // characters, matched case-sensitively, is swapped for it: "CenterCenter" becomes
            // "MiddleCenter", while "TopCenter" stays as is because only the prefix is replaced.
            if (temp.StartsWith("Center"))
            {
                temp = "Middle" + temp.Substring(6, temp.Length - 6);
            }

            // Enum.Parse ignores case but throws ArgumentException for text that names no member;
            // it also accepts numeric text, which can yield a value none of the cases below match.
            contentAlignment = (System.Drawing.ContentAlignment)Enum.Parse(typeof(System.Drawing.ContentAlignment), temp, true);
            switch (contentAlignment)
            {
                case System.Drawing.ContentAlignment.BottomCenter:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Center, SerializableContentAlignment.VerticalAlignment.Bottom);
                case System.Drawing.ContentAlignment.BottomLeft:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Left, SerializableContentAlignment.VerticalAlignment.Bottom);
                case System.Drawing.ContentAlignment.BottomRight:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Right, SerializableContentAlignment.VerticalAlignment.Bottom);
                case System.Drawing.ContentAlignment.MiddleCenter:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Center, SerializableContentAlignment.VerticalAlignment.Middle);
                case System.Drawing.ContentAlignment.MiddleLeft:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Left, SerializableContentAlignment.VerticalAlignment.Middle);
                case System.Drawing.ContentAlignment.MiddleRight:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Right, SerializableContentAlignment.VerticalAlignment.Middle);
                case System.Drawing.ContentAlignment.TopCenter:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Center, SerializableContentAlignment.VerticalAlignment.Top);
                case System.Drawing.ContentAlignment.TopLeft:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Left, SerializableContentAlignment.VerticalAlignment.Top);
                case System.Drawing.ContentAlignment.TopRight:
                // TopRight and every unlisted value, such as a numeric string that parsed to no
                // named member, both map to Right with Top.
                default:
                    return new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Right, SerializableContentAlignment.VerticalAlignment.Top);
            }
        }
    }
}
