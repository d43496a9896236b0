/*
 * Declares the bindable properties of a user control whose visual tree is built by
 * InitializeComponent. The class holds no logic beyond storing values in dependency properties,
 * with defaults of a 16 by 16 image, a 12 point font and horizontal orientation.
 */
namespace Obtanix.ToolKitWpf.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;

    public partial class ImageHyperlinkLabel : UserControl
    {
        /// <summary>
        /// No default metadata, so the link text and image source start as null.
        /// </summary>
        public static readonly DependencyProperty LinkTextProperty =
            DependencyProperty.Register("LinkText", typeof(string), typeof(ImageHyperlinkLabel));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageHyperlinkLabel));

        public static readonly DependencyProperty ImageSizeProperty =
            DependencyProperty.Register("ImageSize", typeof(Size), typeof(ImageHyperlinkLabel), new FrameworkPropertyMetadata(new Size(16, 16)));

        /// <summary>
        /// Registers a FontSize separate from the inherited Control.FontSize; code that sets
        /// FontSize through an ImageHyperlinkLabel reference writes this one, whose default is 12.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(ImageHyperlinkLabel), new FrameworkPropertyMetadata(12.0));

        /// <summary>
        /// No default; stays null until a command is assigned.
        /// </summary>
        public static readonly DependencyProperty ComponentCommandProperty =
            DependencyProperty.Register("ComponentCommand", typeof(ICommand), typeof(ImageHyperlinkLabel));

        /// <summary>
        /// No default given, so orientation starts at Horizontal, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty ComponentOrientationProperty =
            DependencyProperty.Register("ComponentOrientation", typeof(Orientation), typeof(ImageHyperlinkLabel));

        public ImageHyperlinkLabel()
        {
            InitializeComponent();
        }

        public string LinkText
        {
            get { return (string)this.GetValue(LinkTextProperty); }
            set { this.SetValue(LinkTextProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        public Size ImageSize
        {
            get { return (Size)this.GetValue(ImageSizeProperty); }
            set { this.SetValue(ImageSizeProperty, value); }
        }

        public double FontSize
        {
            get { return (double)this.GetValue(FontSizeProperty); }
            set { this.SetValue(FontSizeProperty, value); }
        }

        public ICommand ComponentCommand
        {
            get { return (ICommand)this.GetValue(ComponentCommandProperty); }
            set { this.SetValue(ComponentCommandProperty, value); }
        }

        public Orientation ComponentOrientation
        {
            get { return (Orientation)this.GetValue(ComponentOrientationProperty); }
            set { this.SetValue(ComponentOrientationProperty, value); }
        }
    }
}
