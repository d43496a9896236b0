using System.Windows;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// Visual state manager utility class providing an attached property that moves
    /// an element to the named visual state whenever the property changes.
    /// </summary>
    public class VisualStateManagerExtensions
    {
        #region Visual State Values Registering in to attached properties methods

        /// <summary>
        /// Attached property holding the name of the visual state the element should go to.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.RegisterAttached("VisualState", typeof(string), typeof(VisualStateManagerExtensions),
                new UIPropertyMetadata(null, VisualStateChanged));

        /// <summary>
        /// Null is ignored, so clearing the property leaves the element in its current state.
        /// Setting the same name again raises no change.
        /// </summary>
        internal static void VisualStateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null)
            {
                // The target must be a FrameworkElement. GoToElementState uses groups defined on
                // the element itself, not in its template, and true plays transitions.
                VisualStateManager.GoToElementState((FrameworkElement)target, args.NewValue.ToString(), true);
            }
        }
        #endregion

        #region 'Getter' And 'Setter' Methods Px
        /// <summary>
        /// Attached Property's getter method for Attached Property named instance 'VisualStateProperty'.
        /// </summary>
        /// <param name="depObject">Dependency object to read the value from.</param>
        /// <returns>The visual state name stored on the object.</returns>
        public static string GetVisualState(DependencyObject depObject)
        {
            return (string)depObject.GetValue(VisualStateProperty);
        }
        /// <summary>
        /// Attached Property's setter method for Attached Property named instance 'VisualStateProperty'.
        /// </summary>
        /// <param name="depObject">Dependency object to set the value on.</param>
        /// <param name="value">Attached Property's  visual state need to  set on to target elements </param>
        public static void SetVisualState(DependencyObject depObject, string value)
        {
            depObject.SetValue(VisualStateProperty, value);
        }
        #endregion
    }
}
