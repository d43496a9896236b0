/*
 * Displays a string with chosen stretches highlighted by rebuilding the inline runs of a TextBlock
 * found in the control template whenever the text, the regex matches or the foreground changes.
 * Every change path funnels into SetText, which does nothing until OnApplyTemplate has located the
 * template part. Applying the template then renders whatever Text and HighlightedText hold at that
 * moment. The matches split the text into plain and highlighted runs, and highlighted runs take
 * the highlight brushes. The automation peer wraps the inner TextBlock and reports an automation
 * id taken from this control.
 */
namespace Obtanix.ToolKitWpf.Controls
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// The template must contain a TextBlock with this name; without it nothing is rendered and no
    /// automation peer is created.
    /// </summary>
    [TemplatePart(Name = HighlightTextBlockName, Type = typeof(TextBlock))]
    public class HighlightingTextBlock : Control
    {
        /// <summary>
        /// Shared brushes used only as metadata defaults for the two highlight brush properties.
        /// </summary>
        private static readonly Brush DefaultHighlightBackground = new SolidColorBrush(Colors.Yellow);
        private static readonly Brush DefaultHighlightForeground = new SolidColorBrush(Colors.Black);

        public static readonly DependencyProperty TextProperty = TextBlock.TextProperty.AddOwner(
            typeof(HighlightingTextBlock), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        /// <summary>
        /// These TextBlock properties are added to this control with their own defaults; nothing in
        /// this class reads them.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = TextBlock.TextWrappingProperty.AddOwner(
            typeof(HighlightingTextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty TextTrimmingProperty = TextBlock.TextTrimmingProperty.AddOwner(
            typeof(HighlightingTextBlock), new PropertyMetadata(TextTrimming.None));

        public static readonly DependencyProperty TextAlignmentProperty = TextBlock.TextAlignmentProperty.AddOwner(
            typeof(HighlightingTextBlock), new FrameworkPropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty TextDecorationsProperty = TextBlock.TextDecorationsProperty.AddOwner(
            typeof(HighlightingTextBlock), new PropertyMetadata(null, null));

        /// <summary>
        /// Holds regex matches against Text; each match's Index and Length mark a highlighted
        /// stretch, so the matches must come from the same string that Text holds.
        /// </summary>
        public static readonly DependencyProperty HighlightedTextProperty = DependencyProperty.Register(
            "HighlightedText", typeof(MatchCollection), typeof(HighlightingTextBlock),
            new FrameworkPropertyMetadata(null, OnHighlightedTextChanged));

        public static readonly DependencyProperty HighlightedTextBackgroundProperty = DependencyProperty.Register(
            "HighlightedTextBackground", typeof(Brush), typeof(HighlightingTextBlock),
            new FrameworkPropertyMetadata(DefaultHighlightBackground));
        public static readonly DependencyProperty HighlightedTextForegroundProperty = DependencyProperty.Register(
            "HighlightedTextForeground", typeof(Brush), typeof(HighlightingTextBlock),
            new FrameworkPropertyMetadata(DefaultHighlightForeground));

        private const string HighlightTextBlockName = "PART_HighlightTextBlock";

        /// <summary>
        /// Stays null until OnApplyTemplate finds the named part, and SetText returns early while
        /// it is null.
        /// </summary>
        private TextBlock _highlightTextBlock;

        static HighlightingTextBlock()
        {
            // Points the default style lookup at this type so the theme style and template for it
            // are used.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(HighlightingTextBlock), new FrameworkPropertyMetadata(typeof(HighlightingTextBlock)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Passes null for the matches, so a new Text is drawn without highlighting until
        /// HighlightedText, Foreground or the template changes and SetText reruns with the stored
        /// matches.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightingTextBlock)d).SetText(e.NewValue as string, null);
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public MatchCollection HighlightedText
        {
            get { return (MatchCollection)GetValue(HighlightedTextProperty); }
            set { SetValue(HighlightedTextProperty, value); }
        }

        private static void OnHighlightedTextChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var hltb = source as HighlightingTextBlock;
            if (hltb != null)
            {
                hltb.SetText(hltb.Text, (MatchCollection)e.NewValue);
            }
        }

        public Brush HighlightedTextBackground
        {
            get { return (Brush)GetValue(HighlightedTextBackgroundProperty); }
            set { SetValue(HighlightedTextBackgroundProperty, value); }
        }

        public Brush HighlightedTextForeground
        {
            get { return (Brush)GetValue(HighlightedTextForegroundProperty); }
            set { SetValue(HighlightedTextForegroundProperty, value); }
        }

        /// <summary>
        /// Clears and refills the runs from scratch on every call. Example: text "abcabc" with
        /// matches for "b" at 1 and 4 gives runs "a", highlighted "b", "ca", highlighted "b", "c";
        /// lastHighlightEnd goes 0, 2, 5 and the tail is Substring(5, 1).
        /// </summary>
        private void SetText(string mainText, MatchCollection highlightTextValues)
        {
            if (_highlightTextBlock == null)
            {
                return;
            }

            _highlightTextBlock.Inlines.Clear();

            // no highlight text supplied, so add all text
            if ((highlightTextValues == null) || (highlightTextValues.Count == 0))
            {
                _highlightTextBlock.Inlines.Add(new Run(mainText));
                return;
            }

            // Matches must be in ascending, non-overlapping order; a match starting before
            // lastHighlightEnd gives a negative length and Substring throws.
            var lastHighlightEnd = 0;
            foreach (Match highlightTextValue in highlightTextValues)
            {
                var normalText = mainText.Substring(lastHighlightEnd, highlightTextValue.Index - lastHighlightEnd);
                var highlightText = mainText.Substring(highlightTextValue.Index, highlightTextValue.Length);

                // Empty runs are skipped, as when a match starts at 0 or two matches touch.
                if (normalText.Length > 0)
                {
                    _highlightTextBlock.Inlines.Add(new Run(normalText));
                }

                if (highlightText.Length > 0)
                {
                    // A disabled control draws highlighted text in its normal foreground while
                    // keeping the highlight background.
                    _highlightTextBlock.Inlines.Add(new Run(highlightText)
                    {
                        Background = HighlightedTextBackground,
                        Foreground = IsEnabled ? HighlightedTextForeground : Foreground
                    });
                }

                lastHighlightEnd = highlightTextValue.Index + highlightTextValue.Length;
            }

            var restOfMainText = mainText.Substring(lastHighlightEnd, mainText.Length - lastHighlightEnd);
            if (restOfMainText.Length > 0)
            {
                _highlightTextBlock.Inlines.Add(new Run(restOfMainText));
            }
        }
        /// <summary>
        /// Foreground feeds the colour of highlighted runs when disabled, so a change to it
        /// rebuilds all runs.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ForegroundProperty)
            {
                SetText(Text, HighlightedText);
            }
        }

        public override void OnApplyTemplate()
        {
            _highlightTextBlock = GetTemplateChild(HighlightTextBlockName) as TextBlock;

            if (_highlightTextBlock == null)
            {
                return;
            }

            // The first point at which stored Text and matches can be drawn, since earlier SetText
            // calls returned without effect.
            SetText(Text, HighlightedText);
        }

        /// <summary>
        /// Returns null before the template part is found; otherwise the peer wraps the inner
        /// TextBlock, using this control's AutomationId if one is set and its Name otherwise.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (_highlightTextBlock == null)
            {
                return null;
            }

            var automationId = string.IsNullOrEmpty(AutomationProperties.GetAutomationId(this)) ? Name : AutomationProperties.GetAutomationId(this);

            return new HighlightingTextBlockAutomationPeer(_highlightTextBlock, automationId);
        }
    }
}
