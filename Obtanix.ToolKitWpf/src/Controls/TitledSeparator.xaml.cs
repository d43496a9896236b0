/*
 * Code-behind for a separator that shows a title. It exposes Title and HighlightedTitleText as
 * bindable dependency properties with no change callbacks and null defaults.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for TitledSeparator.xaml
    /// </summary>
    public partial class TitledSeparator : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(TitledSeparator));

        /// <summary>
        /// Holds a regex MatchCollection, not a string. The control only stores it; whatever binds
        /// to it decides how the matches are used.
        /// </summary>
        public static readonly DependencyProperty HighlightedTitleTextProperty = DependencyProperty.Register(nameof(HighlightedTitleText), typeof(MatchCollection), typeof(TitledSeparator));

        public TitledSeparator()
        {
            InitializeComponent();
        }

        #region Properties

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public MatchCollection HighlightedTitleText
        {
            get => (MatchCollection)GetValue(HighlightedTitleTextProperty);
            set => SetValue(HighlightedTitleTextProperty, value);
        }

        #endregion
    }
}
