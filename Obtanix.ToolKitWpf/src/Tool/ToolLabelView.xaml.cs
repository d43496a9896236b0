/*
 * Keeps one text block in step with a tool label's view model. When the data context changes, the
 * view moves its PropertyChanged subscription from the old view model to the new one and applies
 * font, alignment, rotation and text layout in full. After that, each change notification
 * reapplies only the group it touches. The apply methods handle a missing view model by falling
 * back to defaults or cleared values, and notifications raised off the UI thread are re-posted to
 * the dispatcher first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A label of the page: its text as the label's view model gives it, in the label's font,
    /// aligned, rotated, trimmed and wrapped as the label says; it follows the designer's edits.
    /// </summary>
    public partial class ToolLabelView : UserControl
    {
        /// <summary>
        /// The view model currently subscribed to, or null when the data context is not a
        /// ToolLabelViewModel; kept so the handler can be removed when the context changes.
        /// </summary>
        private ToolLabelViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolLabelView"/> class.
        /// </summary>
        public ToolLabelView()
        {
            InitializeComponent();
            // Subscribed in the constructor, so the first data context set, from XAML or from
            // code, already triggers the full apply.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the previous view model first stops a replaced label model from
            // driving this view and from keeping it referenced through the event.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            }
            _viewModel = DataContext as ToolLabelViewModel;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModelPropertyChanged;
            }
            // Applied even when the new context is not a label view model, so the text block
            // returns to cleared font values, left-top alignment, no rotation, no wrapping and no
            // trimming.
            ApplyFont();
            ApplyAlignment();
            ApplyRotation();
            ApplyTextLayout();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised on another thread; the call is re-posted to the UI
            // thread with the same arguments and returns at once, because the text block may only
            // be touched there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ViewModelPropertyChanged(sender, e)));
                return;
            }
            switch (e.PropertyName)
            {
                case nameof(ToolLabelViewModel.Font):
                    ApplyFont();
                    break;
                case nameof(ToolLabelViewModel.TextAlign):
                    ApplyAlignment();
                    break;
                case nameof(ToolLabelViewModel.RotationAngle):
                    ApplyRotation();
                    break;
                case nameof(ToolLabelViewModel.TextTrimming):
                case nameof(ToolLabelViewModel.WrapText):
                    ApplyTextLayout();
                    break;
                // A null or empty property name signals that any property may have changed, so all
                // four groups are reapplied; property names not listed are ignored.
                case null:
                case "":
                    ApplyFont();
                    ApplyAlignment();
                    ApplyRotation();
                    ApplyTextLayout();
                    break;
            }
        }

        private void ApplyFont()
        {
            var font = _viewModel?.Font;
            // Without a font, every font value set here is cleared, so the text block falls back
            // to what it inherits or what its style sets.
            if (font == null)
            {
                _textBlock.ClearValue(FontFamilyProperty);
                _textBlock.ClearValue(FontWeightProperty);
                _textBlock.ClearValue(FontStyleProperty);
                _textBlock.ClearValue(Obtanix.ToolKitWpf.Controls.HighlightingTextBlock.TextDecorationsProperty);
                return;
            }
            // An empty family name clears the family rather than building a FontFamily from it.
            if (!string.IsNullOrEmpty(font.FontFamily))
            {
                _textBlock.FontFamily = new FontFamily(font.FontFamily);
            }
            else
            {
                _textBlock.ClearValue(FontFamilyProperty);
            }
            _textBlock.FontWeight = font.Bold ? FontWeights.Bold : FontWeights.Normal;
            _textBlock.FontStyle = font.Italic ? FontStyles.Italic : FontStyles.Normal;
            var decorations = new TextDecorationCollection();
            if (font.Underline)
            {
                decorations.Add(System.Windows.TextDecorations.Underline);
            }
            if (font.Strikethrough)
            {
                decorations.Add(System.Windows.TextDecorations.Strikethrough);
            }
            // A new collection is built on every call, holding underline, strikethrough, both or
            // neither, and is frozen so it can no longer change.
            decorations.Freeze();
            _textBlock.TextDecorations = decorations;
        }

        private void ApplyAlignment()
        {
            // With no view model, the text sits at the left and top.
            var alignment = _viewModel?.TextAlign ?? new SerializableContentAlignment(SerializableContentAlignment.HorizontalAlignment.Left, SerializableContentAlignment.VerticalAlignment.Top);
            // Both HorizontalAlignment and TextAlignment are set, so the block sits at the chosen
            // edge of the label and its lines align the same way when they wrap.
            switch (alignment.Horizontal)
            {
                case SerializableContentAlignment.HorizontalAlignment.Center:
                    _textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                    _textBlock.TextAlignment = TextAlignment.Center;
                    break;
                case SerializableContentAlignment.HorizontalAlignment.Right:
                    _textBlock.HorizontalAlignment = HorizontalAlignment.Right;
                    _textBlock.TextAlignment = TextAlignment.Right;
                    break;
                default:
                    _textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                    _textBlock.TextAlignment = TextAlignment.Left;
                    break;
            }
            // Middle maps to WPF's Center; any other vertical value falls to Top.
            switch (alignment.Vertical)
            {
                case SerializableContentAlignment.VerticalAlignment.Middle:
                    _textBlock.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case SerializableContentAlignment.VerticalAlignment.Bottom:
                    _textBlock.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default:
                    _textBlock.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }
        }

        /// <summary>
        /// The label turns about its centre, clockwise for a positive angle.
        /// </summary>
        private void ApplyRotation()
        {
            var angle = _viewModel?.RotationAngle ?? 0;
            // An angle of 0 uses the shared identity transform instead of a rotation; 45 gives a
            // RotateTransform of 45 degrees.
            _textBlock.RenderTransform = angle == 0 ? Transform.Identity : new RotateTransform(angle);
        }

        private void ApplyTextLayout()
        {
            // Wrapping needs both a view model and WrapText set; otherwise the text stays on one
            // line.
            _textBlock.TextWrapping = _viewModel != null && _viewModel.WrapText ? TextWrapping.Wrap : TextWrapping.NoWrap;
            switch (_viewModel?.TextTrimming ?? ToolLabelDescriptor.StringTrimming.None)
            {
                // WPF has no path ellipsis, so EllipsisPath is shown with a character ellipsis,
                // the same as EllipsisCharacter.
                case ToolLabelDescriptor.StringTrimming.EllipsisCharacter:
                case ToolLabelDescriptor.StringTrimming.EllipsisPath:
                    _textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    break;
                case ToolLabelDescriptor.StringTrimming.EllipsisWord:
                    _textBlock.TextTrimming = TextTrimming.WordEllipsis;
                    break;
                default:
                    // Plain character or word trimming cuts the text at the label's edge, which the
                    // label's clip does.
                    _textBlock.TextTrimming = TextTrimming.None;
                    break;
            }
        }
    }
}
