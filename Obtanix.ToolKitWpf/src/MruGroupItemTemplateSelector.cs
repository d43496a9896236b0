/*
 * Chooses a ribbon data template for each MRU group item from its runtime type: tool-file menus
 * and settings-file menus get their own templates, any other non-null item gets the data-log
 * template, and null gets none.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Mru;

namespace Obtanix.ToolKitWpf
{
    internal class MruGroupItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                var mruMenuVm = item as MruMenuViewModel<ToolFileMruItem>;
                if (mruMenuVm != null)
                {
                    return RibbonStylesDictionary["GroupedToolMruListItemTemplate"] as DataTemplate;
                }

                var logMruMenuVm = item as MruMenuViewModel<SettingsFileMruItem>;
                if (logMruMenuVm != null)
                {
                    return RibbonStylesDictionary["GroupedSettingsMruListItemTemplate"] as DataTemplate;
                }

                // Fallback for every non-null item not matched above, whatever its type.
                return RibbonStylesDictionary["GroupedDataLogMruListItemTemplate"] as DataTemplate;
            }

            return null;
        }

        private ResourceDictionary RibbonStylesDictionary
        {
            get
            {
                // A new dictionary is built and loaded from the XAML resource on each property
                // access; nothing is cached between calls.
                return new ResourceDictionary
                {
                    Source = new Uri("/ToolKitWin;component/Resources/RibbonStyles.xaml", System.UriKind.Relative)
                };
            }
        }
    }
}
