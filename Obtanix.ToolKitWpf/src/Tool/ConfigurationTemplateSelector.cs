/*
 * Picks the data template for each item a ContentPresenter shows. TrendChartConfiguration items
 * get the resource keyed ConfigurationDataTemplate, and every other item, null included, gets
 * SeparatorDataTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.Tool
{
    public class ConfigurationTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ContentPresenter presenter = (ContentPresenter) container;
            
            if (item is TrendChartConfiguration)
            {
                return (DataTemplate)presenter.FindResource("ConfigurationDataTemplate");
            }
            
            return (DataTemplate)presenter.FindResource("SeparatorDataTemplate");
        }
    }
}
