using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.Settings.Resolution;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Selects the <see cref="DataTemplate"/> for a value-difference row:
    /// composite multi-column rows get <see cref="_compositeValueTemplate"/>,
    /// everything else gets <see cref="_basicValueTemplate"/>.
    /// </summary>
    internal class ValueDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _basicValueTemplate;
        private readonly DataTemplate _compositeValueTemplate;

        public ValueDataTemplateSelector(DataTemplate basicValueTemplate, DataTemplate compositeValueTemplate)
        {
            _basicValueTemplate     = basicValueTemplate;
            _compositeValueTemplate = compositeValueTemplate;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Rows that are not value differences get no template from this selector, so the
            // control falls back to its default display.
            if (!(item is ValueDifferenceViewModel))
                return null;

            // The composite check must come after the base check because a composite row is also a
            // value difference.
            return item is CompositeValueDifferenceViewModel ? _compositeValueTemplate : _basicValueTemplate;
        }
    }
}
