// Stand-in for Microsoft.Xaml.Behaviors.Interaction (library not served): the attached
// Interaction.Triggers collection that 009's Wizard/FileSelectionView.xaml fills with an EventTrigger.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggerCollectionProperty =
            DependencyProperty.RegisterAttached("TriggerCollection", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Returns the triggers of <paramref name="obj"/>, creating the collection the first time; every
        /// trigger added to it is attached to <paramref name="obj"/>.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggerCollectionProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggerCollectionProperty, triggers);
            }
            return triggers;
        }
    }
}
